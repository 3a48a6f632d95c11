/*
 * Starts and stops two kinds of location tracking on Android. Background tracking asks the fused
 * location provider to send low-power updates as broadcasts to LocationChangedReceiver. It uses
 * one PendingIntent, built in the constructor and reused later to remove those updates. Foreground
 * tracking starts or stops ForegroundLocationService, and skips the call when the service helper
 * already reports the wanted state.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Location;
using AndroidX.Core.Content;
using AlsaNix.Droid.BroadcaseReceivers;
using AlsaNix.Droid.PlatformServices;
using AlsaNix.Services.LocationServices;

using System;
using System.Threading.Tasks;

namespace AlsaNix.Droid.PlatformImplementations
{
    public class AndroidLocationTracking : IPlatformLocationTracking
    {
        private readonly Context _context;
        private readonly FusedLocationProviderClient _fusedLocationProviderClient;
        private readonly LocationRequest _locationRequest;
        private readonly PendingIntent _pi;

        public AndroidLocationTracking()
        {
            _context = Android.App.Application.Context;
            _fusedLocationProviderClient = Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(_context);
            // Intervals are in milliseconds: updates come about every 20 minutes and never faster
            // than every 10. A displacement of 0 means updates are not filtered by distance moved.
            _locationRequest = new LocationRequest()
                                .SetPriority(LocationRequest.PriorityLowPower)
                                .SetInterval(1200000)
                                .SetSmallestDisplacement(0.0f)
                                .SetFastestInterval(600000);
            var intent = new Intent(_context, typeof(LocationChangedReceiver));
            // IncludeStoppedPackages lets the broadcast reach the receiver even while the app is
            // in the stopped state.
            intent.AddFlags(ActivityFlags.IncludeStoppedPackages);
            intent.AddFlags(ActivityFlags.NewTask);
            intent.SetAction(LocationChangedReceiver.Action);
            // The same request code and intent are built each time, so this PendingIntent matches
            // the one passed to RequestLocationUpdates and can later remove it. Mutable, so the
            // fused provider can add the location result.
            _pi = PendingIntent.GetBroadcast(_context, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);
        }

        public async Task<bool> StartBackgroundTrackingAsync()
        {
            // From Android 10 (Q) onward, updates in the background need the separate background
            // permission; before that, fine location is enough. Nothing is requested here, so the
            // permission must already be granted or false is returned.
            var permission = Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.Q
                ? Android.Manifest.Permission.AccessFineLocation
                : Android.Manifest.Permission.AccessBackgroundLocation;
            var hasLocationPermission = ContextCompat.CheckSelfPermission(_context, permission);
            if (hasLocationPermission != Permission.Granted)
            {
                return false;
            }
            else
            {
                await _fusedLocationProviderClient.RequestLocationUpdatesAsync(_locationRequest, _pi);
                return true;
            }
        }

        public async Task<bool> StartForegroundTrackingAsync()
        {
            try
            {
                // The service is looked up by this name string. If it is already running, true is
                // returned without starting it again.
                if (!ServiceHelper.IsServiceRunning("ForegroundLocationService"))
                {
                    var serviceToStart = new Intent(_context, typeof(ForegroundLocationService));
                    serviceToStart.AddFlags(ActivityFlags.NewTask);
                    _context.StartForegroundService(serviceToStart);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        public bool StopBackgroundTracking()
        {
            try
            {
                // Uses the same _pi as the start call. The result is the returned task's
                // IsSuccessful flag, and any exception gives false.
                var completed = _fusedLocationProviderClient.RemoveLocationUpdates(_pi);
                return completed.IsSuccessful;
            }
            catch (Exception)
            {
                return false;
            }

        }

        public bool StopForegroundTracking()
        {
            if (ServiceHelper.IsServiceRunning("ForegroundLocationService"))
            {
                var serviceToStop = new Intent(_context, typeof(ForegroundLocationService));
                _context.StopService(serviceToStop);
            }
            // Returns true whether or not a service was running.
            return true;
        }
    }
}
