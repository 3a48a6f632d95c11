using Android.App;
using Android.Util;
using AlsaNix.Models.Notification;
using AlsaNix.Services.Logging;
using AlsaNix.Services.Notifications;
using AlsaNix.Services.PubNub;
using Firebase.Messaging;
using PubnubApi;
using System;

namespace AlsaNix.Droid.PlatformServices.Firebase
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMessagingService";
        // Runs on the Firebase service thread, possibly with no activity alive; every exception is
        // logged, not thrown, so a bad payload never crashes the service.
        public override void OnMessageReceived(RemoteMessage remoteMessage)
        {
            try
            {
                var logger = MainActivity.GetAndroidContainer().GetInstance<ISimpleLogger>();
                logger.Log("OnMessageReceived", TAG);
                var notification = remoteMessage.GetNotification();
                Log.Debug(TAG, "Got Notification");
                logger.Log($"Title:\"{notification?.Title}\",Body:\"{notification?.Body}\"", TAG);

                // The data map is normalised here so the notification manager sees the same shape
                // as messages arriving over PubNub.
                ISanitisedMessage sanitisedMessage = new PlatformModels.AndroidSanitisedNotification(remoteMessage.Data);
                logger.Log($"remoteMessage.Data:\"{sanitisedMessage.AsJson}\"", TAG);
                // Any payload whose JSON contains this marker also triggers the test notification
                // path before normal handling.
                if (sanitisedMessage.AsJson.Contains("HammerCat"))
                {
                    MainActivity.TestNotification("HammerCat", sanitisedMessage.AsJson);
                }
                // Title and body are null for data-only messages; the manager then falls back to
                // the fields inside the data map.
                MainActivity.GetAndroidContainer().GetInstance<INotificationManager>().ReceiveNotification(notification?.Title, notification?.Body, sanitisedMessage);
                logger.Log("/OnMessageReceived", TAG);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogPriority.Error, TAG, $"OnMessageReceived failed: {ex.Message}");
            }
        }

        // Called if InstanceID token is updated. This may occur if the security of
        // the previous token had been compromised. Note that this is called when the InstanceID token
        // is initially generated so this is where you would retrieve the token.
        public override async void OnNewToken(string newToken)
        {
            base.OnNewToken(newToken);
            Log.Debug(TAG, "Refreshed token");
            var pubNubManager = MainActivity.GetAndroidContainer().GetInstance<PubNubManager>();
            // Registers the new token with PubNub as a GCM push target so pushes keep reaching
            // this device.
            await pubNubManager.UpdatePushNotificationId(new PushNotificationData(PNPushType.GCM, newToken));
        }
    }
}
