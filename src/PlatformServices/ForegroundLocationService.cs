using Android.App;
using Android.Content;
using Android.Gms.Location;
using AndroidX.Core.App;
using AlsaNix.Droid.BroadcaseReceivers;
using AlsaNix.Droid.PlatformImplementations;
using System.Linq;

namespace AlsaNix.Droid.PlatformServices
{
    /// <summary>
    /// Runs in the foreground with its notification and has the fused provider send location
    /// updates to LocationChangedReceiver while it runs.
    /// </summary>
    [Service]
    public class ForegroundLocationService : Service
    {
        const int NotificationId = 1000;
        FusedLocationProviderClient _fusedLocationProviderClient;
        PendingIntent _pi;

        protected override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var notification = new NotificationCompat.Builder(this, AndroidNotificationManager.channelId)
                .SetContentTitle("Ixdavo")
                .SetContentText("Sharing your location")
                .SetSmallIcon(Resource.Mipmap.ic_launcher)
                .Build();
            StartForeground(NotificationId, notification);

            var receiverIntent = new Intent(this, typeof(LocationChangedReceiver));
            receiverIntent.SetAction(LocationChangedReceiver.Action);
            // Request code 1 keeps this pending intent apart from the background one (code 0).
            _pi = PendingIntent.GetBroadcast(this, 1, receiverIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);
            _fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(this);
            _fusedLocationProviderClient.RequestLocationUpdatesAsync(new LocationRequest().SetPriority(LocationRequest.PriorityHighAccuracy).SetInterval(10000), _pi);
            return StartCommandResult.Sticky;
        }

        protected override void OnDestroy()
        {
            _fusedLocationProviderClient?.RemoveLocationUpdates(_pi);
            base.OnDestroy();
        }
    }

    public static class ServiceHelper
    {
        /// <summary>
        /// Whether a service whose class name ends with the given name is running.
        /// </summary>
        public static bool IsServiceRunning(string name)
        {
            var manager = (ActivityManager)Application.Context.GetSystemService(Context.ActivityService);
            return manager.GetRunningServices(int.MaxValue).Any(s => s.Service.ClassName.EndsWith(name));
        }
    }
}
