/*
 * Android launcher activity that hosts the MAUI app; the listed configuration changes are handled
 * in place instead of recreating the activity.
 */
using Android.App;
using Android.Content.PM;

namespace AldeRo;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
}
