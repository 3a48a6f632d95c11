/*
 * Shows local notifications on Android and routes incoming push messages either to an in-app event
 * or to a system notification. The constructor gets the system NotificationManager and registers
 * the urgent channel that notifications are posted to. ScheduleNotification numbers each
 * notification and puts the title, the message and the data marked local into an intent that
 * reopens MainActivity. ReceiveNotification raises NotificationReceived while MainActivity has an
 * instance; otherwise it posts a notification whose data is marked magic.
 */
using AndroidX.Core.App;
using AlsaNix.Droid.PlatformModels;
using AlsaNix.Models.Notification;
using AlsaNix.Services.Notifications;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlsaNix.Droid.PlatformImplementations
{
    public class AndroidNotificationManager : INotificationManager
    {
        public event EventHandler<NotificationEventArgs> NotificationReceived;
        /// <summary>
        /// Both channel methods create a channel under this id, and every notification built here
        /// is posted to it.
        /// </summary>
        public const string channelId = "TEST_CHANNEL_ID";
        const string channelName = "Default";
        const string channelDescription = "The default channel for notifications.";
        const int pendingIntentId = 0;

        public const string TitleKey = "title";
        public const string MessageKey = "message";
        public const string DataKey = "data";

        Android.App.NotificationManager _manager;
        /// <summary>
        /// Starts at -1, so the first notification gets id 0. Each call increments it and uses it
        /// as both the notification id and the PendingIntent request code.
        /// </summary>
        int messageId = -1;

        public AndroidNotificationManager()
        {
            _manager = (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);
            CreateUrgentNotificationChannel();
        }

        public int ScheduleNotification(string title, string message, ISanitisedMessage sanitisedMessage)
        {
            messageId++;

            var intent = new Android.Content.Intent(Android.App.Application.Context, typeof(MainActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);

            if (sanitisedMessage is not null)
            {
                // The cast assumes the Android message type. Its Data is read-only, so it is
                // copied into a new dictionary before the flag is added.
                var androidMessage = (AndroidSanitisedNotification)sanitisedMessage;
                var localData = new Dictionary<string, string>(androidMessage.Data);
                // Lowercase "local" is the key the parser reads, so the rebuilt message is Local.
                if (!localData.ContainsKey("local"))
                {
                    localData.Add("local", "true");
                }
                // A "local" entry that is already present, such as "false", is left as it was. The
                // extra's JSON comes from this rebuilt message, not from the original.
                var localMessage = new AndroidSanitisedNotification(localData);
                intent.PutExtra(DataKey, localMessage.AsJson);
            }

            // Each notification has its own request code, so its OneShot intent keeps its own
            // extras and is not consumed by tapping another; UpdateCurrent gives these extras to
            // one left with the same code by an earlier run. Immutable, as Android 12 asks.
            var pendingIntent = Android.App.PendingIntent.GetActivity(Android.App.Application.Context, messageId, intent, Android.App.PendingIntentFlags.OneShot | Android.App.PendingIntentFlags.UpdateCurrent | Android.App.PendingIntentFlags.Immutable);


            // On Android 8 and later, the channel's settings govern sound, vibration and
            // importance, and these builder values apply only on older versions. Auto-cancel
            // removes the notification once it is tapped.
            NotificationCompat.Builder builder = new NotificationCompat.Builder(Android.App.Application.Context, channelId)
                            .SetContentIntent(pendingIntent)
                            .SetContentTitle(title)
                            .SetContentText(message)
                            .SetLargeIcon(Android.Graphics.BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Mipmap.ic_launcher))
                            .SetSmallIcon(Resource.Mipmap.ic_launcher)
                            .SetDefaults((int)Android.App.NotificationDefaults.Sound | (int)Android.App.NotificationDefaults.Vibrate)
                            .SetPriority((int)Android.App.NotificationPriority.Max)
                            .SetCategory(Android.App.Notification.CategoryAlarm)
                            .SetSound(Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification))
                            .SetAutoCancel(true);

            var notification = builder.Build();
            _manager.Notify(messageId, notification);

            return messageId;
        }

        public void ReceiveNotification(string title, string message, ISanitisedMessage sanitisedMessage)
        {
            // A data-only push has no notification title or body; the data map's are used.
            var args = new NotificationEventArgs(title ?? sanitisedMessage?.Title, message ?? sanitisedMessage?.Message, sanitisedMessage);
            // With no MainActivity instance, the message becomes a system notification instead of
            // an event. If the message text, from the argument or from the data, is null or empty,
            // nothing is shown and no event is raised.
            if (MainActivity.TheActivity is null)
            {
                // The copy gains "magic"="true", and ScheduleNotification then adds "local", so
                // the posted data parses with both Magic and Local true. Neither flag enters
                // HashCode, so the hash stays that of the incoming message.
                var data = new Dictionary<string, string>(((AndroidSanitisedNotification)sanitisedMessage).Data) { { "magic", "true" } };

                var magicMessage = new AndroidSanitisedNotification(data);
                var notificationTitle = title ?? sanitisedMessage.Title ?? "Ixdavo";
                var notificationMessage = message ?? sanitisedMessage.Message;
                if (!string.IsNullOrEmpty(notificationMessage))
                {
                    ScheduleNotification(notificationTitle, notificationMessage, magicMessage);
                }
            }
            else
            {
                NotificationReceived?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Registers a default-importance channel under the shared id on Android 8 (API 26) and
        /// later. On earlier versions channels do not exist and nothing happens.
        /// </summary>
        void CreateNotificationChannel()
        {
            if (Android.OS.Build.VersionCodes.O <= Android.OS.Build.VERSION.SdkInt)
            {
                var resources = Android.App.Application.Context.Resources;
                Android.Net.Uri soundUri = new Android.Net.Uri.Builder()
                        .Scheme(Android.Content.ContentResolver.SchemeAndroidResource)
                        .Authority($"{resources.GetResourcePackageName(Resource.Raw.notification_sound)}")
                        .AppendPath($"{resources.GetResourceTypeName(Resource.Raw.notification_sound)}")
                        .Build();

                var channelNameJava = new Java.Lang.String(channelName);
                var channel = new Android.App.NotificationChannel(channelId, channelNameJava, Android.App.NotificationImportance.Default)
                {
                    Description = channelDescription
                };
                var attributes = new Android.Media.AudioAttributes.Builder();

                _manager.CreateNotificationChannel(channel);
            }
        }
        /// <summary>
        /// Registers the channel at max importance, shown in full on the lock screen, with the
        /// default notification sound and a custom vibration. On versions before Android 8 this is
        /// skipped.
        /// </summary>
        void CreateUrgentNotificationChannel()
        {
            if (Android.OS.Build.VersionCodes.O <= Android.OS.Build.VERSION.SdkInt)
            {
                var channelNameJava = new Java.Lang.String("Urgent");
                var channel = new Android.App.NotificationChannel(channelId, channelNameJava, Android.App.NotificationImportance.Max)
                {
                    Description = "The Urgent channel"
                };
                // Configure Notification Channel
                var vibrationPattern = new List<long>();

                // Yields 510, 460, and so on down to 60: ten durations in milliseconds. Android
                // reads the array as alternating off and on times, so the first entry is the delay
                // before the first buzz.
                for (int i = 510; i > 50; i -= 50)

                {

                    vibrationPattern.Add(i);

                }

                channel.EnableVibration(true);

                channel.SetVibrationPattern(vibrationPattern.ToArray());
                channel.LockscreenVisibility = Android.App.NotificationVisibility.Public;

                var attributes = new Android.Media.AudioAttributes.Builder()
                       .SetContentType(Android.Media.AudioContentType.Sonification)
                       .SetUsage(Android.Media.AudioUsageKind.Notification)
                       .Build();

                channel.SetSound(Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification), attributes);

                _manager.CreateNotificationChannel(channel);
            }
        }
    }
}
