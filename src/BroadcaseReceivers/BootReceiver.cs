/*
 * Resolves services from the Android container, asks the authentication client whether the
 * signed-in user is a driver, and only then checks the location permission for this OS level
 * before starting platform background tracking. Every step runs inside one try/catch/finally, so
 * the pending broadcast result is finished on each path, whether tracking started, was skipped or
 * failed.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;

using AndroidX.Core.Content;

using AlsaNix.Services.Comms;
using AlsaNix.Services.Comms.Authentication;
using AlsaNix.Services.Logging;
using AlsaNix.Services.LocationServices;

using Xamarin.Forms;

namespace AlsaNix.Droid.BroadcaseReceivers
{
    /// <summary>
    /// https://developer.android.com/training/location/receive-location-updates
    /// </summary>
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
    [BroadcastReceiver(Enabled = true)]
    public class BootReceiver : BroadcastReceiver
    {
        private static readonly string TAG = typeof(BootReceiver).FullName;

        // After boot, restarts background location tracking, but only for a signed-in driver who
        // has granted the needed location permission. GoAsync keeps the broadcast, and so the
        // process, alive until this ends; a failure is logged, not thrown.
        public async override void OnReceive(Context context, Intent intent)
        {
            // GoAsync must be called before the first await, because OnReceive returns to the
            // system at that await and the broadcast would otherwise count as finished while work
            // is still running.
            var pendingResult = GoAsync();
            // The logger is resolved outside the try so that the catch block can still use it.
            var container = MainActivity.GetAndroidContainer();
            var logger = container.GetInstance<ISimpleLogger>();
            try
            {
                var authSvc = container.GetInstance<AuthenticationServiceClient>();

                logger.Log($"BootReceiver OnReceive. OS build version {Build.VERSION.SdkInt}", "BootReceiver", LogLevel.Info);
         
                // Nothing after this call runs until the driver check completes, so a slow or
                // failing check delays or skips tracking for this boot.
                bool isDriver = await authSvc.GetIsDriverAsync();

                if (isDriver)
                {
                    string location_permission;
                    string permission_description;
                    // Below Android 10 (Q), fine location is enough for background use; from Q on,
                    // background access is a separate permission, and that is the one checked.
                    if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
                    {
                        location_permission = Android.Manifest.Permission.AccessFineLocation;
                        permission_description = "Please go to the settings for Ixdavo and enable location permissions so we can send you work invites";
                    }
                    else
                    {
                        location_permission = Android.Manifest.Permission.AccessBackgroundLocation;
                        permission_description = "Please go to the settings for Ixdavo and enable all-the-time location permissions so we can send you work invites";
                    }

                    // Only this one permission is checked, so on Q and later fine location alone
                    // does not pass this test.
                    var result = ContextCompat.CheckSelfPermission(context, location_permission);

                    if (result == Android.Content.PM.Permission.Granted)
                    {
                        var tracker = container.GetInstance<IPlatformLocationTracking>();
                        await tracker.StartBackgroundTrackingAsync();

                        logger.Log($"BootReceiver set up background tracking" , "BootReceiver", LogLevel.Debug);
                    }
                    else
                    {
                        logger.Log($"BootReceiver background tracking permission denied", "BootReceiver", LogLevel.Info);
                    }
                }
                else
                {
                    logger.Log($"BootReceiver no driver signed in as driver so no location tracking", "BootReceiver", LogLevel.Debug);
                }
            }
            catch (Exception ex)
            {
                logger.Log($"BootReceiver failed: {ex.Message}", "BootReceiver", LogLevel.Error);
            }
            finally
            {
                // Must run on every path; without it the broadcast stays pending until the system
                // gives up on it.
                pendingResult.Finish();
            }
        }
    }
}
