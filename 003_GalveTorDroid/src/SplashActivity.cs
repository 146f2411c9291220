/*
 * Launcher entry activity that does no work of its own and hands straight off to MainActivity,
 * forwarding any extras it was started with; NoHistory keeps it off the back stack.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;


namespace GalveTor.Droid
{
    [Activity(Theme = "@style/MyTheme.Splash",
            NoHistory = true,
            ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
            Name = "com.getgalvetor.galvetor",
            Exported = true,
            Icon = "@mipmap/ic_launcher",
            RoundIcon = "@mipmap/ic_round_launcher",
            MainLauncher = true)]
    public class SplashActivity : AppCompatActivity
    {
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The hand-off runs in OnResume, so MainActivity is started again whenever this
            // activity resumes.
            var mainIntent = new Intent(this, typeof(MainActivity));
            // Extras are copied only when present, so data given to the launcher intent reaches
            // MainActivity.
            if (Intent.Extras != null)
                mainIntent.PutExtras(Intent.Extras);
            StartActivity(mainIntent);
        }
    }
}
