/*
 * Serves as the app's launcher entry, showing the splash theme while the process starts, then
 * passing control straight to MainActivity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace RalteLix.Droid
{
    /// <summary>
    /// NoHistory keeps this activity off the back stack, so pressing Back in MainActivity does not
    /// return to the splash.
    /// </summary>
    [Activity(Label = "ralteLix",
             Icon = "@mipmap/icon",
             MainLauncher = true,
             Theme = "@style/SplashTheme",
             ScreenOrientation = ScreenOrientation.Portrait,
             NoHistory = true,
             ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SplashActivity : Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Immediately start the MainActivity
            StartActivity(new Android.Content.Intent(Android.App.Application.Context, typeof(MainActivity)));
        }
    }
}
