/*
 * Hosts the Xamarin.Forms app on Android and prepares everything it needs at startup. OnCreate
 * configures fonts and toolbar layouts, binds platform services into the shared Ninject kernel
 * once per process, initialises the libraries, builds the app from resolved services and then
 * hands the launching intent to AndroidIntentHelper. Progress spinners and toasts arrive as hub
 * events from any thread. They are parked in one shared pending slot guarded by a semaphore, and a
 * 250 ms timer plus an immediate attempt replay them on the UI thread until they succeed.
 * Permission results, back presses, app-close and review requests are also routed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidHUD;
using Firebase;
using FFImageLoading.Config;
using FFImageLoading.Forms.Platform;
using FFImageLoading;
using Ninject;
using Plugin.CrossShovePlugin;
using Plugin.Permissions;
using PubSub;
using GalveTor.Services;
using Xamarin.Android.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Com.Google.Android.Play.Core.Review;
using Com.Google.Android.Play.Core.Tasks;

namespace GalveTor.Droid
{
    /// <summary>
    /// Lets http and https links to the listed hosts whose path starts with /search/ open this
    /// activity, and AutoVerify asks Android to verify those hosts as app links.
    /// </summary>
    [IntentFilter(new[] { Intent.ActionView },
    Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
    DataSchemes = new[] { "http", "https" },
    DataHosts = new[] { "motorapp.example", "uat.motorapp.example", "www.motorapp.example" },
    DataPathPrefix = "/search/",
    AutoVerify = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        // Process-wide Ninject kernel, read from NinjectKernel in OnCreate and used to resolve
        // every service passed to the app.
        IKernel kernel;
        // This is the Type object for MainActivity, not an instance; static methods use it as
        // their log source and as the lock for InitialiseDependencyInjection.
        static object _this = typeof(MainActivity);

        public readonly Hub hub = Hub.Default;
        // Static, so it survives the activity being recreated within the same process; while it is
        // true, OnCreate skips binding, hub subscriptions and the exception hook.
        public static bool IsKernelBindingsDone = false;

        //Progress handling variables
        static SemaphoreSlim progressSemaphore = new SemaphoreSlim(1, 1);
        // Holds only the most recent progress event, and null means nothing is waiting; it is read
        // and written only while progressSemaphore is held.
        static ProgressEvent pendingProgressEvent = null;
        // Kept in a field so the timer started in OnCreate stays referenced for as long as the
        // activity exists.
        System.Threading.Timer progressTimer;

        // Runs when the already-running activity is reopened by a new intent, such as a tapped
        // notification or link, and uses the same handler that OnCreate applies to the launch
        // intent.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Logger.Log(this, "OnNewIntent received - delegating to AndroidIntentHelper");
            Droid.Services.AndroidIntentHelper.HandleIntentReceived(intent);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            bool ret = false;
            try
            {
                ret = base.OnPrepareOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                // If the base call throws, ret stays false, and Android then does not show the
                // menu.
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_CANT_PREPARE_OPTIONS_MENU, this, ex);
            }
            return ret;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Logger.Log(this, "OnRequestPermissionsResult invoked");
            // On OS major version 13 and above, any storage read or write permission in the
            // request is reported as granted, whatever the system returned, before the results are
            // passed on.
            if (DeviceInfo.Version.Major >= 13)
            {
                if (permissions.Where(p => p.Equals(Manifest.Permission.WriteExternalStorage)).Any() || permissions.Where(p => p.Equals(Manifest.Permission.ReadExternalStorage)).Any())
                {
                    Logger.Log(this, "OnRequestPermissionsResult Xamarin.Essentials.DeviceInfo.Version.Major >= 13");
                    // Array.IndexOf returns -1 when the permission is absent, so only entries
                    // actually in the request are overwritten.
                    var permissionIndex = Array.IndexOf(permissions, Manifest.Permission.WriteExternalStorage);
                    var permissionIndex2 = Array.IndexOf(permissions, Manifest.Permission.ReadExternalStorage);
                    if (permissionIndex != -1 && permissionIndex < permissions.Length)
                    {
                        grantResults[permissionIndex] = Permission.Granted;
                    }
                    if (permissionIndex2 != -1 && permissionIndex2 < permissions.Length)
                    {
                        grantResults[permissionIndex2] = Permission.Granted;
                    }
                }
            }
            // Request code 1000 belongs to the notification permission prompt, and the push
            // plugin's waiting task is completed with the grant results.
            if (requestCode == 1000)
            {
                Logger.Log(this, "Received Android 13 permission result");
                ShovePluginImplementation.Android13NotificationPermissionTaskCompletion?.SetResult(grantResults);
            }
            // Both libraries get the possibly altered results, so their pending permission
            // requests complete with storage shown as granted.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Logger.Log(this, "OnRequestPermissionsResult done");
        }

        // Pins font scale to 1 so the user's system text-size setting is ignored. With Density
        // 2.75, ScaledDensity becomes 1 × 2.75 = 2.75, making sp units the same size as dp.
        void InitFontScale()
        {
            DisplayMetrics metrics = new DisplayMetrics();
            Android.Content.Res.Configuration config = Resources.Configuration;
            config.FontScale = 1;
            //determine the dimensions
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                WindowManager.DefaultDisplay.GetRealMetrics(metrics);
            else
                WindowManager.DefaultDisplay.GetMetrics(metrics);
            //reset scaled density
            metrics.ScaledDensity = config.FontScale * metrics.Density;
            //create the configuration for display
            BaseContext.ApplicationContext.CreateConfigurationContext(config);
            // Copies the recomputed metrics into the base context's resources so later layout uses
            // the fixed scaled density.
            BaseContext.Resources.DisplayMetrics.SetTo(metrics);
        }

        // Only an AggregateException whose inner exception is an ObjectDisposedException for
        // "MobileAuthenticatedStream" is marked handled; any other exception is left to the
        // default crash handling.
        void HandleUnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            if (e.Exception is AggregateException ae && ae.InnerException is ObjectDisposedException ode && "MobileAuthenticatedStream" == ode.ObjectName)
            {
                e.Handled = true;
                // The predicate returns true for every inner exception, so Handle marks all of
                // them handled and rethrows nothing.
                ae.Handle((ex) =>
                {
                    Logger.Log(typeof(SimpleService), $"Android MainActivity HandleUnhandledExceptionRaiser - Swallowed MobilAuthenticatedStream exception");
                    return true;
                });
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            //Set global styling such as navigation/toolbar and ensure that these are consistent throughout the app (all pages/subpages will inherit by default)
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.toolbar;
            // Both layouts must be assigned before base.OnCreate so the Forms activity inflates
            // them.
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.tabs;

            // Runs before base.OnCreate so the fixed font scale is in place before any view is
            // created.
            InitFontScale();
            base.OnCreate(savedInstanceState);

            this.kernel = NinjectKernel.Instance.kernel;

            // The hub subscriptions and the exception hook sit inside this guard, so a recreated
            // activity does not add a second set of handlers.
            if (!IsKernelBindingsDone)
            {
                AndroidEnvironment.UnhandledExceptionRaiser += HandleUnhandledExceptionRaiser;
                InitialiseDependencyInjection();
                AnalyticsManager.InitAppCenter(kernel.Get<ILocalStorageService>());

                // Progress, app-close and review-request events published anywhere in the shared
                // code reach the handlers below.
                hub.Subscribe<ProgressEvent>(this, HandleProgessEvent);
                hub.Subscribe<AppCloseEvent>(this, HandleAppCloseEvent);
                hub.Subscribe<RequestReviewEvent>(this, HandleRequestReviewEvent);
            }

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            var context = Xamarin.Essentials.Platform.AppContext;
            var activity = Xamarin.Essentials.Platform.CurrentActivity;

            Rg.Plugins.Popup.Popup.Init(this);

            Xamarin.Forms.Forms.SetFlags("Brush_Experimental", "SwipeView_Experimental");
            // The experimental flags have to be set before Forms.Init to take effect.
            Forms.Init(this, savedInstanceState);

            Logger.Log(this, "OnCreate DeepLink - Initialising Firebase");
            FirebaseApp.InitializeApp(this);

            Logger.Log(this, "OnCreate DeepLink - Initialising AndroidAppLinks");
            // App-link indexing is initialised only after Firebase and Forms are ready.
            Xamarin.Forms.Platform.Android.AppLinks.AndroidAppLinks.Init(this);

            Logger.Log(this, "OnCreate DeepLink - Initialised");

            var featureService = kernel.Get<IFeatureService>();
            InitialiseFFImageLoading();
            Logger.Log(this, "OnCreate pre LoadApplication");

            // Every service comes from the kernel, so this must follow
            // InitialiseDependencyInjection; Ninject cannot resolve the interface types without
            // their bindings.
            LoadApplication(new GalveTorApp(kernel.Get<ILocalStorageService>(),
                                                featureService,
                                                kernel.Get<ISimpleLocalNotificationService>(),
                                                AppInfo.BuildString.ToString(),
                                                kernel.Get<AuthService>(),
                                                kernel.Get<BackupService>(), 
                                                kernel.Get<SimpleService>()));

            Logger.Log(this, "OnCreate delegating to AndroidIntentHelper");
            // Done after LoadApplication so the app already exists when a launching notification
            // or link intent is handled.
            Droid.Services.AndroidIntentHelper.HandleIntentReceived(this.Intent);
            Logger.Log(this, "OnCreate completed");


            //Create timer to handle ui changes originating from non-ui threads as per https://forums.xamarin.com/discussion/24026/open-and-closing-of-android-popup-asynchronously-freezes-app
            Logger.Log(this, "OnCreate started progress timer");
            // Polls every 250 ms, starting after 250 ms, and retries any progress event that could
            // not be shown because the app was hidden, had no page yet, or the UI call failed.
            progressTimer = new System.Threading.Timer((ct) => ProcessAnyPendingProgressEvent("TimerEvent"),
                                                                "TimerEvent",
                                                                TimeSpan.FromMilliseconds(250),         // Due time
                                                                TimeSpan.FromMilliseconds(250));        // Interval

        }

        // Sets up cached image loading: files are cached on disk in "vsimagecache" under the
        // personal folder for 90 days, and downloads use an HttpClient on AndroidClientHandler,
        // which goes through the native Android network stack.
        private static void InitialiseFFImageLoading()
        {
            var path = System.IO.Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                        "vsimagecache");

            Logger.Log(_this, "MainActivity InitialiseFFImageLoading");
            CachedImageRenderer.Init(true);
            CachedImageRenderer.InitImageViewHandler();

            // Setting Logger to null together with the verbose flags off keeps the image library's
            // log output quiet.
            var config = new Configuration
            {
                VerboseLogging = false,
                VerbosePerformanceLogging = false,
                VerboseMemoryCacheLogging = false,
                VerboseLoadingCancelledLogging = false,
                Logger = null,
                HttpClient = new System.Net.Http.HttpClient(new AndroidClientHandler()),
                DiskCachePath = path,
                DiskCacheDuration = TimeSpan.FromDays(90)
            };

            ImageService.Instance.Initialize(config);
        }

        //Android app is called multiple times and needs this to know whether or not it should rebind kernel
        public static void InitialiseDependencyInjection()
        {
            // Public and static, so it can be called before any activity exists; the lock together
            // with the flag means concurrent or repeated calls bind the platform services only
            // once.
            var kernel = NinjectKernel.Instance.kernel;
            lock (_this)
            {
                if (!IsKernelBindingsDone)
                {
                    Logger.Log(_this, "InitialiseDependencyInjection invoked registered common dependencies and now registering additional platform specific classes");
                    kernel.Bind<ILocalStorageService>().To<LocalStorageServiceAndroid>().InSingletonScope();
                    kernel.Bind<IFeatureService>().To<FeatureService>().InSingletonScope();
                    kernel.Bind<IObjectFactory>().To<Droid.Services.ObjectFactoryAndroid>().InSingletonScope();
                    kernel.Bind<ISimpleLocalNotificationService>().To<SimpleNotificationServiceAndroid>().InSingletonScope();
                    kernel.Bind<AuthService>().To<AuthService>().InSingletonScope();
                    kernel.Bind<BackupService>().To<BackupService>().InSingletonScope();
                    kernel.Bind<FirstTimeToXTracker>().To<FirstTimeToXTracker>().InSingletonScope();
                }
                else
                {
                    Logger.Log(_this, "InitialiseDependencyInjection invoked but skipped - detected already set up");
                }
  
                //init shove
                try
                {
                    // The delegate reads the current activity each time it is called, so the push
                    // plugin always gets whichever activity is in front rather than the one that
                    // existed at setup.
                    CrossShovePlugin.OptionalPlatformContextDelegate getCurrentContext = () =>
                    {
                        var currentActivity = Xamarin.Essentials.Platform.CurrentActivity;
                        return currentActivity;
                    };
                    Logger.Log(_this, "InitialiseDependencyInjection - initialising shove");
                    PushManager.InitialiseShove(getCurrentContext);
                }
                catch (Exception ex)
                {
                    // A push setup failure is reported without aborting, so the bindings and the
                    // flag below still take effect.
                    AnalyticsManager.HandleException(Constants.EXCEPTION_SHOVE, _this, ex);
                } 

                // Set even when push setup threw, and on every call, so a later call still binds
                // nothing.
                IsKernelBindingsDone = true;
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intentData)
        {
            IntentLogger.Log("OnActivityResult invoked requestCode:" + requestCode + " resultCode:" + resultCode, intentData);
            base.OnActivityResult(requestCode, resultCode, intentData);
        }

        #region progress
        // Replaces any event that has not been shown yet, so only the latest spinner or toast
        // request is kept, then tries to show it at once instead of waiting for the next tick.
        async void HandleProgessEvent(ProgressEvent progressEvent)
        {
            await progressSemaphore.WaitAsync();
            try
            {
                pendingProgressEvent = progressEvent;
            }
            finally
            {
                progressSemaphore.Release();
            }
            await ProcessAnyPendingProgressEvent("Forced");
        }

        // Shared by the timer and the forced path. The semaphore is held across the UI-thread
        // round trip, so a tick and a forced call never apply two events at the same time.
        async Task<bool> ProcessAnyPendingProgressEvent(object state)
        {
            bool success = true;
            await progressSemaphore.WaitAsync();
            try
            {
                if (pendingProgressEvent != null)
                {
                    var appVisible = GalveTorApp.IsAppVisible;
                    var pageSet = GalveTorApp.IsAppPageSet;
                    // While the app is hidden or has no page set, the event stays pending and the
                    // next tick tries again.
                    if (!pageSet || !appVisible)
                    {
                        Logger.Log(this, $"ProgressTimer waiting - appVisible:{appVisible} pageSet:{pageSet}");
                    }
                    else
                    {
                        Logger.Log(this, $"ProgressTimer attempting to display legend:'{pendingProgressEvent?.legend}' eventType:{pendingProgressEvent?.progressEvent}");
                        success = await HandleProgressEventFromTimerTick(pendingProgressEvent);
                        // The slot is cleared only on success; a failed toast or spinner call
                        // leaves the event pending for the next tick.
                        if (success)
                        {
                            pendingProgressEvent = null;
                        }
                    }
                }
            }
            catch (Exception ex) //won't get called unless exception happens in here somewhere
            {
                // Because the slot is not cleared here, an event that throws is retried on the
                // next tick.
                Logger.Log(this, $"ProgressTimer unable to display/dismiss spinner reason:'{ex.Message}' - will retry event:{pendingProgressEvent}");
            }
            finally
            {
                progressSemaphore.Release();
            }
            return success;
        }

        // Runs the UI work on the main thread and gives back a task that completes with whether it
        // succeeded.
        Task<bool> HandleProgressEventFromTimerTick(ProgressEvent obj)
        {
            // With RunContinuationsAsynchronously, the caller's awaiting code does not run inline
            // on the UI thread when SetResult is called.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(() =>
            {
                var success = true;
                // Toasts are shown on the application context, while spinners need the current
                // activity.
                if (ProgressEvent.ProgressEventEnum.displayToast.Equals(obj.progressEvent))
                {
                    try
                    {
                        Android.Widget.Toast.MakeText(global::Android.App.Application.Context, obj.legend, Android.Widget.ToastLength.Short).Show();
                    }
                    catch (Exception e)
                    {
                        AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_ERROR_DISPLAYING_TOAST, this, e);
                        success = false;
                    }
                }
                else
                {
                    try
                    {
                        if (ProgressEvent.ProgressEventEnum.displaySpinner.Equals(obj.progressEvent))
                        {
                            AndHUD.Shared.Show(Xamarin.Essentials.Platform.CurrentActivity, obj.legend, -1, AndroidHUD.MaskType.Black);
                        } 
                        else if (ProgressEvent.ProgressEventEnum.displayInsuranceSpinner.Equals(obj.progressEvent))
                        {
                            // The insurance spinner also keeps the screen on, and only its
                            // matching dismiss clears the flag again.
                            Xamarin.Essentials.Platform.CurrentActivity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                            AndHUD.Shared.Show(Xamarin.Essentials.Platform.CurrentActivity, obj.legend, -1, AndroidHUD.MaskType.Black);
                        }
                        else if (ProgressEvent.ProgressEventEnum.dismissInsuranceSpinner.Equals(obj.progressEvent))
                        {
                            Xamarin.Essentials.Platform.CurrentActivity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                            AndHUD.Shared.Dismiss(Xamarin.Essentials.Platform.CurrentActivity);
                        }
                        else if (ProgressEvent.ProgressEventEnum.dismissSpinner.Equals(obj.progressEvent))
                        {
                            AndHUD.Shared.Dismiss(Xamarin.Essentials.Platform.CurrentActivity);
                        }
                        else
                        {
                            // An unknown event type keeps success true, so it is logged and then
                            // cleared rather than retried.
                            Logger.Log(_this, $"ProgressTimer timerTick unrecognised progress event:'{obj}'");
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log(_this, $"ProgressTimer timerTick Unable to complete progress event:'{obj}' reason:{e.Message}");
                        AnalyticsManager.HandleException(Constants.EXCEPTION_ERROR_DISPLAYING_PROGRESS_SPINNER, this, e, new Dictionary<string, string> { { "msg", e.Message }, { "type", obj.progressEvent.ToString() } });
                        success = false;
                    }
                }
                Logger.Log(this, $"ProgressTimer timerTick finished for legend:'{pendingProgressEvent?.legend}' eventType:{pendingProgressEvent?.progressEvent}");
                tcs.SetResult(success);
            });

            return tcs.Task;
        }

        void HandleAppCloseEvent(AppCloseEvent obj)
        {
            // Ends the process immediately, so no further activity lifecycle callbacks run.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
        #endregion

        #region " Rate App "
        //Handle back pressed in Rg.Plugins.Popup component https://github.com/rotorgames/Rg.Plugins.Popup#sendbackpressed
        public override void OnBackPressed()
        {
            // An open popup gets the back press first; base.OnBackPressed runs only when no popup
            // takes it.
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }

        void HandleRequestReviewEvent(RequestReviewEvent obj)
        {
            // The in-app review flow runs only on API level 21 and above, and its result goes to a
            // listener that is given the review manager.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                var reviewManager = ReviewManagerFactory.Create(Xamarin.Essentials.Platform.CurrentActivity);
                var flow = reviewManager.RequestReviewFlow();
                flow.AddOnCompleteListener(new OnCompleteListener(reviewManager));
            };
        }
        #endregion
    }
}
