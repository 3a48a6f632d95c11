/*
 * Lets shared code check the battery-optimization state and open the Android settings screens for
 * battery optimization and for this app's details.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using AlsaNix.Services;
using Microsoft.AppCenter.Crashes;

namespace AlsaNix.Droid.PlatformImplementations
{
    public class AndroidPlatformSettings : IPlatformSettings
    {
        public bool CanStartSettings()
        {
            return true;
        }

        public bool CheckIsEnableBatteryOptimizations()
        {
            try
            {
                var powerManager = (PowerManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.PowerService);
                // Returns true when the named package is exempt from battery optimization; the
                // package name is fixed here, not read from the context. If the check throws, the
                // error is reported to App Center and true is returned.
                return powerManager.IsIgnoringBatteryOptimizations("com.IxriLia.app");
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
                return true;
            }
        }

        public bool StartBatterySettings()
        {
            Intent intent = new Intent();
            intent.SetAction(Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
            // An activity started from the application context rather than from an activity needs
            // NewTask.
            intent.AddFlags(ActivityFlags.NewTask);

            Android.App.Application.Context.StartActivity(intent);
            return true;
        }

        public bool StartLocationSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Uri.Parse("package:" + Android.App.Application.Context.PackageName));
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
            return true;
        }

    }
}
