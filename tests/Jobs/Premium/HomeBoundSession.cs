using System;
using System.Reflection;
using GalveTor.Tests.Kit;

namespace GalveTor.Tests.Jobs.Premium
{
    // An AppSession that starts without the previous session's server reply and presses back to the home
    // page before it ends: the app keeps pages, the start-up reply and cookies in statics, which outlive one
    // session in a test run (a cached start-up reply leaves the new server without a session for this install).
    internal sealed class HomeBoundSession : IDisposable
    {
        public AppSession App { get; }

        public HomeBoundSession()
        {
            foreach (var name in new[] { "httpCache", "lastStartupResponse", "lastAuthCookie", "lastBaseServiceUrl" })
                typeof(SimpleService).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
            App = new AppSession();
        }

        public string Do(string command) => App.Do(command);
        public string Screen => App.Screen;

        public void Dispose()
        {
            for (int i = 0; i < 8 && !App.Screen.StartsWith("=== HomePage"); i++) App.Do("back");
            App.Dispose();
        }
    }
}
