// The stand-in phone: does Android's part for the installed app. It launches activities,
// delivers broadcasts by [IntentFilter], runs services, keeps notifications, permissions and
// settings, feeds location fixes, hands FCM messages and tokens to the messaging service, shows
// alerts and runs the platform's timers. Everything it does is printed.
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Firebase.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace StandIn
{
    public static class Phone
    {
        public static int Sdk = 33, BatteryPercent = 100, ScreenWidth = 1080, ScreenHeight = 1920;
        public static float Density = 2;
        public static bool PlayServices = true, NotificationsEnabled = true, TaskInBack;
        public static readonly HashSet<string> Granted = new HashSet<string>();
        public static readonly HashSet<string> IgnoringBatteryOptimizations = new HashSet<string>();
        public static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
        public static readonly SortedDictionary<int, Notification> Notifications = new SortedDictionary<int, Notification>();
        public static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        public static readonly HashSet<PendingIntent> LocationUpdates = new HashSet<PendingIntent>();
        public static readonly List<AlertArguments> Alerts = new List<AlertArguments>();
        public static readonly List<Func<bool>> Timers = new List<Func<bool>>();
        public static readonly Context Context = new Context();
        public static Action<string> Print = Console.WriteLine;
        public static Assembly App { get; private set; }
        public static string PackageName { get; private set; }
        public static string FcmToken { get; private set; }
        public static Activity Activity { get; private set; }
        public static IVisualElementRenderer Screen { get; internal set; }

        /// <summary>
        /// Installs the app: its classes and the package named in its manifest.
        /// </summary>
        public static void Install(Assembly app)
        {
            App = app;
            PackageName = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root.Attribute("package").Value;
        }

        private static IEnumerable<Type> Components<T>() => App.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract);

        private static IEnumerable<Type> Filtered<T>(string action) => Components<T>().Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));

        /// <summary>
        /// A tap on the app's icon.
        /// </summary>
        public static void Launch() => StartActivity(new Intent(Context, Components<Activity>().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)));

        public static void StartActivity(Intent intent)
        {
            // An intent without a component is only printed here; Android would resolve it against
            // the installed apps' intent filters and start the matching activity.
            if (intent.Component == null)
            {
                Print($"activity started: {intent.Action} {intent.Data}");
                return;
            }
            TaskInBack = false;
            if (Activity?.GetType() == intent.Component && intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == Android.Content.PM.LaunchMode.SingleTop)
            {
                Activity.OnNewIntent(intent);
                return;
            }
            Activity = (Activity)Activator.CreateInstance(intent.Component);
            Activity.Intent = intent;
            // Only OnCreate and OnStart run here. Android then calls OnResume, and it pauses and
            // stops the activity being replaced, which this stub just drops.
            Activity.OnCreate(null);
            Activity.OnStart();
        }

        internal static void Finish(Activity activity)
        {
            Print("activity finished");
            Activity = null;
        }

        /// <summary>
        /// To the intent's own receiver, else to every receiver whose filter has its action. A
        /// receiver that returns without GoAsync while no activity or service is alive leaves the
        /// process free to be killed.
        /// </summary>
        public static void Broadcast(Intent intent)
        {
            foreach (var type in intent.Component != null ? new[] { intent.Component } : Filtered<BroadcastReceiver>(intent.Action))
            {
                var receiver = (BroadcastReceiver)Activator.CreateInstance(type);
                receiver.OnReceive(Context, intent);
                if (!receiver.Async && Activity == null && Services.Count == 0)
                {
                    Print($"{type.Name} returned; nothing keeps the app's process alive, it may be killed");
                }
            }
        }

        internal static ComponentName StartService(Intent intent)
        {
            if (!Services.TryGetValue(intent.Component, out var service))
            {
                // Android calls OnCreate on a newly created service before its first
                // OnStartCommand. This stub does not.
                Services[intent.Component] = service = (Service)Activator.CreateInstance(intent.Component);
                Print($"service started: {intent.Component.Name}");
            }
            // The third argument here is the number of running services. Android passes a start id
            // that is new for each start request.
            service.OnStartCommand(intent, 0, Services.Count);
            return new ComponentName(intent.Component);
        }

        internal static bool StopService(Intent intent)
        {
            if (!Services.Remove(intent.Component, out var service))
            {
                return false;
            }
            Print($"service stopped: {intent.Component.Name}");
            service.OnDestroy();
            foreach (var id in Notifications.Where(n => n.Value.Service == service).Select(n => n.Key).ToList())
            {
                Notifications.Remove(id);
            }
            return true;
        }

        /// <summary>
        /// Only these three names give a manager here, and every other name gives null. Android
        /// serves many more system services under its own names.
        /// </summary>
        internal static object SystemService(string name) => name switch
        {
            Context.NotificationService => new NotificationManager(),
            Context.PowerService => new Android.OS.PowerManager(),
            Context.ActivityService => new ActivityManager(),
            _ => null
        };

        internal static void Post(int id, Notification notification, Service service = null)
        {
            notification.Service = service;
            Notifications[id] = notification;
            Print($"notification {id} on '{Channels.GetValueOrDefault(notification.ChannelId)?.Name}': {notification.Title} / {notification.Text}");
        }

        /// <summary>
        /// A tap on a notification sends its content intent.
        /// </summary>
        public static void Tap(int id)
        {
            var notification = Notifications[id];
            if (notification.AutoCancel)
            {
                Notifications.Remove(id);
            }
            notification.ContentIntent?.Send();
        }

        private static FirebaseMessagingService MessagingService() => (FirebaseMessagingService)Activator.CreateInstance(Filtered<FirebaseMessagingService>("com.google.firebase.MESSAGING_EVENT").Single());

        public static void Push(IDictionary<string, string> data, string title, string body) => MessagingService().OnMessageReceived(new RemoteMessage(data, title, body));

        public static void NewToken(string token)
        {
            FcmToken = token;
            MessagingService().OnNewToken(token);
        }

        /// <summary>
        /// A location fix, sent to every pending intent that asked for updates.
        /// </summary>
        public static void Fix(double latitude, double longitude, float bearing, float accuracy)
        {
            var location = new Android.Locations.Location { Latitude = latitude, Longitude = longitude, Bearing = bearing, Accuracy = accuracy };
            foreach (var pendingIntent in LocationUpdates.ToList())
            {
                pendingIntent.Send(new Intent().PutExtra(LocationResult.Extra, new LocationResult(new[] { location })));
            }
        }

        internal static void Alert(AlertArguments alert)
        {
            Alerts.Add(alert);
            Print($"alert '{alert.Title}': {alert.Message} [{alert.Accept}|{alert.Cancel}]");
        }

        /// <summary>
        /// The user answers the alert on top.
        /// </summary>
        public static void Answer(bool accept)
        {
            var alert = Alerts[^1];
            Alerts.RemoveAt(Alerts.Count - 1);
            alert.SetResult(accept);
        }

        /// <summary>
        /// Runs the timers tick by tick until each has stopped or maxTicks have passed; gives the
        /// number of ticks run.
        /// </summary>
        public static int RunTimers(int maxTicks)
        {
            var ticks = 0;
            for (; Timers.Count > 0 && ticks < maxTicks; ticks++)
            {
                Timers.RemoveAll(timer => !timer());
            }
            return ticks;
        }

        internal static (string Type, string Name) ResourceName(int id)
        {
            var field = App.GetTypes().Where(t => t.Name == "Resource").SelectMany(t => t.GetNestedTypes()).SelectMany(t => t.GetFields())
                .FirstOrDefault(f => f.IsLiteral && f.GetRawConstantValue() is int value && value == id);
            return (field?.DeclaringType.Name.ToLowerInvariant(), field?.Name);
        }

        internal static string ResourceFile(int id)
        {
            var (type, name) = ResourceName(id);
            return Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", type), name + ".*").Single();
        }
    }
}
