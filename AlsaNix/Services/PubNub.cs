/*
 * Connects the app to PubNub. On construction, PubNubManager subscribes to the configured channel
 * and hands every incoming message to the platform payload factory. The resulting message goes to
 * INotificationManager.ReceiveNotification. The manager also keeps a single push registration:
 * each new device token replaces the previous one on the same channel.
 */
using AlsaNix.Models.Notification;
using AlsaNix.Services.Logging;
using AlsaNix.Services.Notifications;
using PubnubApi;
using System.Threading.Tasks;

namespace AlsaNix.Services.PubNub
{
    /// <summary>
    /// PushType picks the push service and Id is the device token registered with it.
    /// </summary>
    public record PushNotificationData(PNPushType PushType, string Id);

    public interface IPubnubPayloadFactory
    {
        ISanitisedMessage Create<T>(PNMessageResult<T> message);
    }

    /// <summary>
    /// Listens on the app's channel, handing each message to the notification manager, and keeps
    /// this device's push token registered on that channel.
    /// </summary>
    public class PubNubManager
    {
        /// <summary>
        /// Every device subscribes with this same fixed user id.
        /// </summary>
        private readonly Pubnub _pubnub = new Pubnub(new PNConfiguration { UserId = "AlsaNix" });
        /// <summary>
        /// The channel is read once at construction, so AppSettings.PubNubChannel must be set
        /// before the manager is first resolved.
        /// </summary>
        private readonly string[] _channels = { AppSettings.PubNubChannel };
        private readonly ISimpleLogger _logger;
        private PushNotificationData _registered;

        public PubNubManager(IPubnubPayloadFactory payloadFactory, INotificationManager notificationManager, ISimpleLogger logger)
        {
            _logger = logger;
            _pubnub.AddListener(new SubscribeCallbackExt((pubnub, message) =>
            {
                // The factory's result is used without a null check, so it must return a message
                // for every payload it is given.
                var sanitisedMessage = payloadFactory.Create(message);
                notificationManager.ReceiveNotification(sanitisedMessage.Title, sanitisedMessage.Message, sanitisedMessage);
            }));
            // Listening starts as soon as the container first builds the manager, for example when
            // App is resolved.
            _pubnub.Subscribe<object>().Channels(_channels).Execute();
        }

        /// <summary>
        /// Replaces the registered token, so pushes go to the newest one only.
        /// </summary>
        public async Task UpdatePushNotificationId(PushNotificationData data)
        {
            // On the first call nothing is registered yet, so only the add runs.
            if (_registered != null)
            {
                await _pubnub.RemovePushNotificationsFromChannels().PushType(_registered.PushType).Channels(_channels).DeviceId(_registered.Id).ExecuteAsync();
            }
            await _pubnub.AddPushNotificationsOnChannels().PushType(data.PushType).Channels(_channels).DeviceId(data.Id).ExecuteAsync();
            // Recorded only after the add completes. If either call throws, _registered keeps the
            // older token, and the next call tries to remove that one again.
            _registered = data;
            _logger.Log($"push token registered on {_channels[0]}", nameof(PubNubManager));
        }
    }
}
