// Stand-in for Mono.Android (the Android.* and Java.* APIs the app calls): plain classes that
// hand their work to the stand-in phone (Phone.cs) and to SkiaSharp for bitmaps and drawing.
using SkiaSharp;
using StandIn;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Java.Lang
{
    public interface ICharSequence { }

    public class Object : IDisposable
    {
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }

    public class String : Object, ICharSequence
    {
        private readonly string _value;
        public String(string value) => _value = value;
        public override string ToString() => _value;
    }

    public static class Math
    {
        public static float Max(float a, float b) => System.Math.Max(a, b);
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) => Name = name;
        public string Name { get; }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Util
{
    public enum LogPriority { Verbose = 2, Debug, Info, Warn, Error }

    public static class Log
    {
        public static void WriteLine(LogPriority priority, string tag, string message) => Phone.Print($"logcat {priority} {tag}: {message}");
        public static void Debug(string tag, string message) => WriteLine(LogPriority.Debug, tag, message);
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Lollipop = 21, O = 26, Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.Sdk;
        }

        public static class VersionCodes
        {
            public const BuildVersionCodes O = BuildVersionCodes.O;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values;
        internal Bundle(Dictionary<string, object> values) => Values = values;
        public string GetString(string key) => Values.GetValueOrDefault(key) as string;
    }

    public class PowerManager : Java.Lang.Object
    {
        public bool IsIgnoringBatteryOptimizations(string packageName) => Phone.IgnoringBatteryOptimizations.Contains(packageName);
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024, UiMode = 512 }
    public enum ScreenOrientation { Portrait = 1 }
    public enum LaunchMode { Multiple, SingleTop }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        public Android.Graphics.Color DefaultColor { get; private set; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList { DefaultColor = color };
    }

    public class DisplayMetrics
    {
        public float Density => Phone.Density;
    }

    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        public string GetResourcePackageName(int id) => Phone.ResourceName(id).Type == null ? null : Phone.PackageName;
        public string GetResourceTypeName(int id) => Phone.ResourceName(id).Type;
    }
}

namespace Android.Content
{
    using Android.App;

    [Flags] public enum ActivityFlags { IncludeStoppedPackages = 32, NewTask = 268435456 }

    public class Context : Java.Lang.Object
    {
        public const string PowerService = "power", NotificationService = "notification", ActivityService = "activity";
        public Res.Resources Resources { get; } = new Res.Resources();
        public string PackageName => Phone.PackageName;
        public object GetSystemService(string name) => Phone.SystemService(name);
        public void StartActivity(Intent intent) => Phone.StartActivity(intent);
        public ComponentName StartForegroundService(Intent intent) => Phone.StartService(intent);
        public bool StopService(Intent intent) => Phone.StopService(intent);
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Type type) => ClassName = type.FullName;
        public string ClassName { get; }
    }

    public static class ContentResolver
    {
        public const string SchemeAndroidResource = "android.resource";
    }

    public class Intent : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public Intent() { }
        public Intent(Context context, Type type) => Component = type;
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Type Component { get; }
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; }
        public OS.Bundle Extras => Values.Count == 0 ? null : new OS.Bundle(Values);
        public Intent SetAction(string action) { Action = action; return this; }
        /// <summary>
        /// Returns the intent without storing the flags, unlike Android, which adds them to the
        /// intent's flags.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;
        public Intent PutExtra(string key, string value) { Values[key] = value; return this; }
        internal Intent PutExtra(string key, object value) { Values[key] = value; return this; }
        internal bool FilterEquals(Intent other) => Action == other.Action && Component == other.Component && Data?.ToString() == other.Data?.ToString();
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        internal bool Async;
        public abstract void OnReceive(Context context, Intent intent);

        /// <summary>
        /// Keeps the broadcast, and so the app's process, alive after OnReceive returns.
        /// </summary>
        public PendingResult GoAsync()
        {
            Async = true;
            return new PendingResult();
        }

        public class PendingResult : Java.Lang.Object
        {
            /// <summary>
            /// Does nothing in this stub; on Android, Finish ends the broadcast kept open by
            /// GoAsync.
            /// </summary>
            public void Finish() { }
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label, Icon, Theme;
        public bool MainLauncher;
        public Content.PM.ConfigChanges ConfigurationChanges;
        public Content.PM.ScreenOrientation ScreenOrientation;
        public Content.PM.LaunchMode LaunchMode;
    }

    [AttributeUsage(AttributeTargets.Class)] public class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
        public int Priority;
    }

    public class Application : Context
    {
        public static Context Context => Phone.Context;
    }

    public class Window
    {
        public Views.WindowManagerFlags Flags { get; private set; }
        public void SetFlags(Views.WindowManagerFlags flags, Views.WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
    }

    public class Activity : Context
    {
        public Intent Intent { get; internal set; }
        public Window Window { get; } = new Window();
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        public virtual void OnBackPressed() => Phone.Finish(this);
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }
        /// <summary>
        /// Ignores nonRoot and always reports the task as moved, whereas on Android, with nonRoot
        /// false, only a task's root activity moves it and any other gets false.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            Phone.Print("task moved to back");
            return Phone.TaskInBack = true;
        }
    }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public class Service : Context
    {
        protected internal virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        protected internal virtual void OnDestroy() { }
        public void StartForeground(int id, Notification notification) => Phone.Post(id, notification, this);
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class RunningServiceInfo
        {
            public ComponentName Service { get; internal set; }
        }

        public IList<RunningServiceInfo> GetRunningServices(int maxNum) => Phone.Services.Keys.Take(maxNum).Select(t => new RunningServiceInfo { Service = new ComponentName(t) }).ToList();
    }

    public enum NotificationImportance { Default = 3, Max = 5 }
    public enum NotificationVisibility { Public = 1 }
    public enum NotificationPriority { Max = 2 }
    [Flags] public enum NotificationDefaults { Sound = 1, Vibrate = 2 }
    [Flags] public enum PendingIntentFlags { OneShot = 1073741824, UpdateCurrent = 134217728, Immutable = 67108864, Mutable = 33554432 }

    public class Notification : Java.Lang.Object
    {
        public const string CategoryAlarm = "alarm";
        public string ChannelId, Title, Text;
        public PendingIntent ContentIntent;
        public bool AutoCancel;
        internal Service Service;
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
        {
            Id = id;
            Name = name.ToString();
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        /// <summary>
        /// Vibration and sound settings are dropped in this stub, while Android stores them on the
        /// channel.
        /// </summary>
        public void EnableVibration(bool vibration) { }
        public void SetVibrationPattern(long[] pattern) { }
        public void SetSound(Android.Net.Uri sound, Media.AudioAttributes attributes) { }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// TryAdd keeps the first channel with an id unchanged; Android instead updates the
        /// existing channel's name and description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => Phone.Channels.TryAdd(channel.Id, channel);
        public void Notify(int id, Notification notification) => Phone.Post(id, notification);
    }

    /// <summary>
    /// As on Android: asking again with the same kind, request code and intent (extras aside)
    /// gives the existing pending intent, whose extras change only with UpdateCurrent; a OneShot
    /// one is spent by its first send. From SDK 31 one of Immutable and Mutable must be given.
    /// </summary>
    public class PendingIntent : Java.Lang.Object
    {
        private static readonly List<PendingIntent> Existing = new List<PendingIntent>();
        private Intent _intent;
        private bool _broadcast, _spent;
        private int _requestCode;
        private PendingIntentFlags _flags;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);

        private static PendingIntent Get(bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            if (Phone.Sdk >= 31 && (flags & (PendingIntentFlags.Immutable | PendingIntentFlags.Mutable)) == 0)
            {
                throw new ArgumentException("from SDK 31 a pending intent needs FLAG_IMMUTABLE or FLAG_MUTABLE");
            }
            var existing = Existing.Find(p => !p._spent && p._broadcast == broadcast && p._requestCode == requestCode && p._intent.FilterEquals(intent));
            if (existing == null)
            {
                Existing.Add(existing = new PendingIntent { _broadcast = broadcast, _requestCode = requestCode, _intent = intent, _flags = flags });
            }
            else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
            {
                existing._intent = intent;
            }
            return existing;
        }

        internal void Send(Intent fillIn = null)
        {
            if (_spent)
            {
                Phone.Print("pending intent was cancelled");
                return;
            }
            _spent = _flags.HasFlag(PendingIntentFlags.OneShot);
            // The delivered intent keeps only the component, action and extras, so the Data of the
            // wrapped intent is lost, unlike Android, which delivers it too.
            var intent = new Intent(null, _intent.Component).SetAction(_intent.Action);
            foreach (var pair in _intent.Values.Concat(fillIn?.Values ?? new Dictionary<string, object>()))
            {
                intent.PutExtra(pair.Key, pair.Value);
            }
            if (_broadcast)
            {
                Phone.Broadcast(intent);
            }
            else
            {
                Phone.StartActivity(intent);
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _value;
        private Uri(string value) => _value = value;
        public static Uri Parse(string value) => new Uri(value);
        public override string ToString() => _value;

        public class Builder
        {
            private string _scheme, _authority, _path = "";
            public Builder Scheme(string scheme) { _scheme = scheme; return this; }
            public Builder Authority(string authority) { _authority = authority; return this; }
            public Builder AppendPath(string segment) { _path += "/" + segment; return this; }
            public Uri Build() => new Uri($"{_scheme}://{_authority}{_path}");
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }
    public enum AudioContentType { Sonification = 4 }
    public enum AudioUsageKind { Notification = 5 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder
        {
            /// <summary>
            /// Content type and usage are ignored here, whereas Android's builder records them in
            /// the attributes it builds.
            /// </summary>
            public Builder SetContentType(AudioContentType type) => this;
            public Builder SetUsage(AudioUsageKind usage) => this;
            public AudioAttributes Build() => new AudioAttributes();
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public double Latitude, Longitude;
        public float Bearing, Accuracy;
    }
}
