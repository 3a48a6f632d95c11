// Stand-ins for packages that are not served here: Xamarin.Essentials (its Android flavour),
// FFImageLoading, FunctionZero.MvvmZero, Microsoft.AppCenter and PubnubApi (over an in-memory
// PubNub network).
using Android.App;
using Android.OS;
using Newtonsoft.Json;
using StandIn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle) { }
        /// <summary>
        /// Grant results are ignored here; Xamarin.Essentials uses them to finish its pending
        /// permission requests.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Course { get; set; }
        public double? Accuracy { get; set; }
    }

    public static class Battery
    {
        public static double ChargeLevel => Phone.BatteryPercent / 100.0;
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer) { }
        public static void InitImageViewHandler() { }
    }
}

namespace FunctionZero.MvvmZero
{
    public interface IPageServiceZero
    {
        T MakeViewModel<T>() where T : class;
    }

    public class PageServiceZero : IPageServiceZero
    {
        private readonly Func<Type, object> _typeFactory;
        public PageServiceZero(Func<Type, object> typeFactory) => _typeFactory = typeFactory;
        public T MakeViewModel<T>() where T : class => (T)_typeFactory(typeof(T));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// Prints the message instead of sending an error report to App Center.
        /// </summary>
        public static void TrackError(Exception exception) => Phone.Print($"appcenter error: {exception.Message}");
    }
}

namespace PubnubApi
{
    public enum PNPushType { APNS, GCM }

    public class PNConfiguration
    {
        public string UserId { get; set; }
    }

    public class PNMessageResult<T>
    {
        public T Message { get; internal set; }
        public string Channel { get; internal set; }
        public string Publisher { get; internal set; }
    }

    public class SubscribeCallbackExt
    {
        internal readonly Action<Pubnub, PNMessageResult<object>> OnMessage;
        public SubscribeCallbackExt(Action<Pubnub, PNMessageResult<object>> messageCallback) => OnMessage = messageCallback;
    }

    /// <summary>
    /// The in-memory PubNub network: who listens on which channel and which devices are
    /// registered for push on it.
    /// </summary>
    public static class PubnubNetwork
    {
        public static readonly List<(string Channel, Pubnub Client)> Subscriptions = new List<(string, Pubnub)>();
        public static readonly HashSet<(string Channel, PNPushType Type, string Device)> PushDevices = new HashSet<(string, PNPushType, string)>();
    }

    public class Pubnub
    {
        private readonly List<SubscribeCallbackExt> _listeners = new List<SubscribeCallbackExt>();

        public Pubnub(PNConfiguration configuration) => Configuration = configuration;
        public PNConfiguration Configuration { get; }

        public void AddListener(SubscribeCallbackExt listener) => _listeners.Add(listener);
        /// <summary>
        /// Subscribing, push registration and publishing take effect in memory when Execute or
        /// ExecuteAsync runs; nothing goes to the PubNub service, and ExecuteAsync has finished by
        /// the time it returns.
        /// </summary>
        public Operation Subscribe<T>() => new Operation(op => op.ChannelList.ToList().ForEach(c => PubnubNetwork.Subscriptions.Add((c, this))));
        public Operation AddPushNotificationsOnChannels() => new Operation(op => op.ChannelList.ToList().ForEach(c => PubnubNetwork.PushDevices.Add((c, op.PushKind, op.DeviceToken))));
        public Operation RemovePushNotificationsFromChannels() => new Operation(op => op.ChannelList.ToList().ForEach(c => PubnubNetwork.PushDevices.Remove((c, op.PushKind, op.DeviceToken))));

        /// <summary>
        /// The message travels as JSON, as on the wire, to every listener on the channel.
        /// </summary>
        public Operation Publish() => new Operation(op =>
        {
            // Every matching listener runs on the publisher's thread before Execute returns,
            // unlike PubNub, which delivers messages later through each subscriber's own
            // connection.
            var json = JsonConvert.SerializeObject(op.Payload);
            foreach (var (channel, client) in PubnubNetwork.Subscriptions.Where(s => op.ChannelList.Contains(s.Channel)).ToList())
            {
                client._listeners.ForEach(l => l.OnMessage(client, new PNMessageResult<object> { Message = JsonConvert.DeserializeObject(json), Channel = channel, Publisher = Configuration.UserId }));
            }
        });

        public class Operation
        {
            private readonly Action<Operation> _execute;
            internal Operation(Action<Operation> execute) => _execute = execute;
            internal string[] ChannelList { get; private set; } = Array.Empty<string>();
            internal PNPushType PushKind { get; private set; }
            internal string DeviceToken { get; private set; }
            internal object Payload { get; private set; }

            public Operation Channels(string[] channels) { ChannelList = channels; return this; }
            public Operation Channel(string channel) => Channels(new[] { channel });
            public Operation PushType(PNPushType type) { PushKind = type; return this; }
            public Operation DeviceId(string device) { DeviceToken = device; return this; }
            public Operation Message(object message) { Payload = message; return this; }
            public void Execute() => _execute(this);

            public Task ExecuteAsync()
            {
                _execute(this);
                return Task.CompletedTask;
            }
        }
    }
}
