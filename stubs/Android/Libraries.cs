// Stand-in for AndroidX.AppCompat.App, Firebase, AndHUD (AndroidHUD), Play Core review + tasks and
// Xamarin.Android.Net.AndroidClientHandler: the members the Android head calls.
using System;
using System.Net.Http;
using Android.App;
using Android.Content;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity { }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        /// <summary>No google-services configuration is bundled with this build, so no Firebase app is made (as on a device without it).</summary>
        public static FirebaseApp InitializeApp(Context context) => null;
    }
}

namespace AndroidHUD
{
    public enum MaskType { None = 1, Clear = 2, Black = 3 }

    /// <summary>The progress overlay: the host shows its status on the screen while it is up.</summary>
    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        public bool IsShowing { get; private set; }
        public string Status { get; private set; }

        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black)
        {
            Status = status;
            IsShowing = true;
        }

        public void Dismiss(Context context = null)
        {
            IsShowing = false;
            Status = null;
        }
    }
}

namespace Com.Google.Android.Play.Core.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    public abstract class Task : Java.Lang.Object
    {
        public abstract bool IsSuccessful { get; }
        public abstract Java.Lang.Object Result { get; }
        public abstract Java.Lang.Exception Exception { get; }
        public abstract Task AddOnCompleteListener(IOnCompleteListener listener);
    }

    /// <summary>A task that is already complete: listeners are called on the main loop.</summary>
    internal sealed class CompletedTask : Task
    {
        readonly Java.Lang.Object result;
        readonly Java.Lang.Exception exception;
        public CompletedTask(Java.Lang.Object result, Java.Lang.Exception exception) { this.result = result; this.exception = exception; }
        public override bool IsSuccessful => exception == null;
        public override Java.Lang.Object Result => result;
        public override Java.Lang.Exception Exception => exception;
        public override Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            var looper = global::Android.OS.Looper.MainLooper;
            if (looper != null) looper.Post(() => listener.OnComplete(this)); else listener.OnComplete(this);
            return this;
        }
    }
}

namespace Com.Google.Android.Play.Core.Review
{
    using Com.Google.Android.Play.Core.Tasks;

    public class ReviewInfo : Java.Lang.Object { }

    public interface IReviewManager
    {
        Task RequestReviewFlow();
        Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo);
    }

    public static class ReviewManagerFactory
    {
        public static IReviewManager Create(Context context) => new ReviewManager();

        /// <summary>The in-app review sheet: the request succeeds; launching it prints the sheet (the user closes it at once).</summary>
        sealed class ReviewManager : IReviewManager
        {
            public Task RequestReviewFlow() => new CompletedTask(new ReviewInfo(), null);
            public Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo)
            {
                Console.WriteLine("[android] in-app review sheet shown");
                return new CompletedTask(null, null);
            }
        }
    }
}

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler { }
}

namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }
}
