// Stand-in for Google Play services (location, maps, availability), Firebase Messaging and the
// AndroidX compat classes the app calls. Location updates, tokens and pushes come from Phone.
using Android.App;
using Android.Content;
using Android.Graphics;
using StandIn;
using System;
using System.Collections.Generic;
using AView = Android.Views.View;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0, ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Only Success or ServiceMissing comes back here, chosen by Phone.PlayServices; Play
        /// services can report other states, such as an update being required.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => Phone.PlayServices ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
    }
}

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        public bool IsSuccessful { get; internal set; }
    }
}

namespace Android.Gms.Location
{
    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100, PriorityLowPower = 104;
        /// <summary>
        /// These setters keep nothing, unlike Play services, which stores the priority, intervals
        /// and displacement on the request.
        /// </summary>
        public LocationRequest SetPriority(int priority) => this;
        public LocationRequest SetInterval(long millis) => this;
        public LocationRequest SetFastestInterval(long millis) => this;
        public LocationRequest SetSmallestDisplacement(float meters) => this;
    }

    /// <summary>
    /// Requests are kept by the phone per pending intent; a fix is sent to each of them.
    /// </summary>
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        /// <summary>
        /// The request argument is ignored; only the pending intent is kept.
        /// </summary>
        public System.Threading.Tasks.Task RequestLocationUpdatesAsync(LocationRequest request, PendingIntent callbackIntent)
        {
            if (!Phone.PlayServices)
            {
                return System.Threading.Tasks.Task.FromException(new InvalidOperationException("Google Play services are missing"));
            }
            Phone.LocationUpdates.Add(callbackIntent);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public Tasks.Task RemoveLocationUpdates(PendingIntent callbackIntent) => new Tasks.Task { IsSuccessful = Phone.LocationUpdates.Remove(callbackIntent) };
    }

    public class LocationResult : Java.Lang.Object
    {
        internal const string Extra = "com.google.android.gms.location.EXTRA_LOCATION_RESULT";
        internal LocationResult(IList<Android.Locations.Location> locations) => Locations = locations;
        public IList<Android.Locations.Location> Locations { get; }
        public Android.Locations.Location LastLocation => Locations.Count == 0 ? null : Locations[^1];
        public static LocationResult ExtractResult(Intent intent) => intent.Values.GetValueOrDefault(Extra) as LocationResult;
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Latitude is clamped to [-90, 90] and longitude wrapped into [-180, 180).
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = Math.Clamp(latitude, -90, 90);
            Longitude = longitude >= -180 && longitude < 180 ? longitude : ((longitude - 180) % 360 + 360) % 360 - 180;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Bitmap bitmap) => Bitmap = bitmap;
        public Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor(image);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public float Rotation { get; private set; }
        public BitmapDescriptor Icon { get; private set; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetRotation(float rotation) { Rotation = rotation; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
        /// <summary>
        /// The anchor is dropped here; Play services stores it on the marker options.
        /// </summary>
        public MarkerOptions Anchor(float u, float v) => this;
    }

    public class Marker : Java.Lang.Object
    {
        private readonly GoogleMap _map;
        internal Marker(GoogleMap map, MarkerOptions options) { _map = map; Options = options; }
        public MarkerOptions Options { get; }
        public LatLng Position => Options.Position;
        public void Remove() => _map.Markers.Remove(this);
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public class MapView : AView
    {
        public MapView(Context context) : base(context) { }
        public GoogleMap Map { get; internal set; }
    }

    public class GoogleMap : Java.Lang.Object
    {
        public interface IInfoWindowAdapter
        {
            AView GetInfoContents(Marker marker);
            AView GetInfoWindow(Marker marker);
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) => Marker = marker;
            public Marker Marker { get; }
        }

        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public List<Marker> Markers { get; } = new List<Marker>();
        public IInfoWindowAdapter InfoWindowAdapter { get; private set; }
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => InfoWindowAdapter = adapter;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            Markers.Add(marker);
            return marker;
        }

        /// <summary>
        /// What a tap on a marker's info window does.
        /// </summary>
        public void ClickInfoWindow(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        /// <summary>
        /// The first set-up on a phone issues its FCM token.
        /// </summary>
        public static FirebaseApp InitializeApp(Context context)
        {
            if (Phone.FcmToken == null)
            {
                Phone.NewToken("fcm-" + Guid.NewGuid().ToString("N"));
            }
            return new FirebaseApp();
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        public class Notification
        {
            public string Title { get; internal set; }
            public string Body { get; internal set; }
        }

        private readonly Notification _notification;

        public RemoteMessage(IDictionary<string, string> data, string title, string body)
        {
            Data = data;
            _notification = title == null && body == null ? null : new Notification { Title = title, Body = body };
        }

        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => _notification;
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace AndroidX.AppCompat.Widget
{
    using Android.Graphics.Drawables;
    using Android.Views;

    public class Toolbar : ViewGroup
    {
        private class MenuItem : IMenuItem
        {
            public Drawable Icon { get; private set; }
            public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
        }

        public Toolbar(Context context) : base(context) { }
        public List<IMenuItem> Menu { get; } = new List<IMenuItem>();

        public IMenuItem AddMenuItem(Drawable icon)
        {
            var item = new MenuItem().SetIcon(icon);
            Menu.Add(item);
            return item;
        }
    }
}

namespace AndroidX.Core.Content
{
    using Android.Content.PM;

    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Phone.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public bool AreNotificationsEnabled() => Phone.NotificationsEnabled;
    }

    public static class NotificationCompat
    {
        public class Builder
        {
            private readonly Notification _notification;
            public Builder(Context context, string channelId) => _notification = new Notification { ChannelId = channelId };
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            /// <summary>
            /// SetCategory here and SetLargeIcon through SetSound below keep nothing; the AndroidX
            /// builder stores each value on the notification.
            /// </summary>
            public Builder SetCategory(string category) => this;
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Builder SetLargeIcon(Bitmap icon) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            /// <summary>
            /// Hands back the one object the setters fill, so setter calls after Build change a
            /// notification already built; the AndroidX builder creates a new notification on each
            /// Build.
            /// </summary>
            public Notification Build() => _notification;
        }
    }
}
