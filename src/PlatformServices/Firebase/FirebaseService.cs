using Android.Content;
using Android.Gms.Common;
using AndroidX.Core.App;

namespace AlsaNix.Droid.PlatformServices.Firebase
{
    /// <summary>
    /// Reads once whether this device can take notifications, and sets Firebase up.
    /// </summary>
    public class FirebaseService
    {
        private readonly Context _context;

        public FirebaseService(Context context)
        {
            _context = context;
            // Without Play services there is no notification status; with it, notifications are
            // allowed when the user has not turned them off.
            var hasNotificationStatus = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context) == ConnectionResult.Success;
            Status = (hasNotificationStatus, hasNotificationStatus && NotificationManagerCompat.From(context).AreNotificationsEnabled());
        }

        public (bool hasNotificationStatus, bool isNotificationAllowed) Status { get; }

        /// <summary>
        /// Firebase then issues this device's token to MyFirebaseMessagingService.OnNewToken.
        /// </summary>
        public void Init()
        {
            global::Firebase.FirebaseApp.InitializeApp(_context);
        }
    }
}
