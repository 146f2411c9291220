/*
 * Logs the app's own creation and termination and every activity lifecycle event through Logger.
 * OnCreate registers this object as the activity lifecycle listener and OnTerminate removes it, so
 * the On* callbacks fire only between those two calls. Debuggable = false is written into the
 * manifest.
 */
using System;
using Android.App;
using Android.Runtime;

using GalveTor.Services;

namespace GalveTor.Droid
{
    [Application(Debuggable = false)]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// The Android runtime uses this handle constructor to wrap the Java-side application
        /// instance in this managed object; it only logs.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {
            Logger.Log(this, "ctor invoked");
        }


        public override void OnCreate()
        {
            Logger.Log(this, "OnCreate invoked");

            base.OnCreate();

            // Because this object registers itself, each activity's lifecycle transitions anywhere
            // in the app reach the callbacks below.
            this.RegisterActivityLifecycleCallbacks(this);

            Logger.Log(this, "OnCreate done");
        }

        public override void OnTerminate()
        {
            Logger.Log(this, "OnTerminate invoked");

            base.OnTerminate();

            // Undoes the registration made in OnCreate.
            this.UnregisterActivityLifecycleCallbacks(this);

            Logger.Log(this, "OnTerminate done");
        }

        /// <summary>
        /// Each callback ignores its activity and bundle arguments and only writes a log line.
        /// </summary>
        public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState)
        {
            Logger.Log(this, "OnActivityCreated invoked");
        }

        public void OnActivityDestroyed(Activity activity)
        {
            Logger.Log(this, "OnActivityDestroyed invoked");
        }

        public void OnActivityPaused(Activity activity)
        {
            Logger.Log(this, "OnActivityPaused invoked");
        }

        public void OnActivityResumed(Activity activity)
        {
            Logger.Log(this, "OnActivityResumed invoked");
        }

        public void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState)
        {
            Logger.Log(this, "OnActivitySaveInstanceState invoked");
        }

        public void OnActivityStarted(Activity activity)
        {
            Logger.Log(this, "OnActivityStarted invoked");
        }

        public void OnActivityStopped(Activity activity)
        {
            Logger.Log(this, "OnActivityStopped invoked");
        }
    }
}
