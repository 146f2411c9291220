using GalveTor.Tests.Kit;

namespace GalveTor.Tests.Jobs.Home
{
    // Starts the program as a new process would find it. The app keeps its pages, flags and garage in statics
    // that outlive a session inside the test process (a session started after another would open on the old
    // navigation stack), so those are put back to their first values before the kit's AppSession starts.
    internal static class HomeSession
    {
        public static AppSession Start(params string[] extraArgs)
        {
            Reset();
            return new AppSession(extraArgs);
        }

        public static void Reset() => AppSession.ResetAppStatics();
    }
}
