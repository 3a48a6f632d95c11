// The phone: starts the back-end stand-in, installs the app on the stand-in phone and plays one
// user action or host event a line from standard input (the README lists them), printing what
// the app, the phone, the back-end and PubNub did.
using AlsaNix;
using AlsaNix.Droid;
using AlsaNix.Droid.CustomRenderers;
using AlsaNix.Droid.PlatformModels;
using AlsaNix.Mvvm.UserControls;
using AlsaNix.Mvvm.UserControls.BindableMap;
using AlsaNix.Services;
using AlsaNix.Services.Comms;
using AlsaNix.Services.LocationServices;
using AlsaNix.Services.Notifications;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PubnubApi;
using StandIn;
using System.Collections.Concurrent;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

// Setting this context as current makes the app's awaits resume on this queue rather than the
// thread pool. The queue is drained after each command below.
var mainThread = new MainThread();
SynchronizationContext.SetSynchronizationContext(mainThread);
// The address goes into AppSettings before the app is installed, because RestService reads
// ServerAddress when it is first built.
var backend = new Backend();
AppSettings.ServerAddress = backend.Address;
Phone.Install(typeof(MainActivity).Assembly);
T Get<T>() where T : class => MainActivity.GetAndroidContainer().GetInstance<T>();
// The cast throws for any sanitised message that is not an AndroidSanitisedNotification.
Get<INotificationManager>().NotificationReceived += (sender, e) =>
{
    var sanitised = (AndroidSanitisedNotification)e.SanitisedMessage;
    Console.WriteLine($"app received: '{e.Title}' / '{e.Message}' local={sanitised.Local} magic={sanitised.Magic} data={sanitised.AsJson}");
};

// Pin images by resource name, kept across commands so the pin command can tell whether the
// factory handed back the same object again.
var pins = new Dictionary<string, object>();
// Render updates element and renderer to the last control drawn. Later commands cast them, and a
// command meant for another kind of control fails with a cast error caught below.
VisualElement element = null;
IVisualElementRenderer renderer = null;
// Created on the first toolbar-icon command and reused, so later commands restyle the same menu
// item.
Android.Views.IMenuItem menuItem = null;

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Blank lines and lines starting with # are skipped without echo, so scripts can carry
    // comments.
    if (words.Length == 0 || words[0].StartsWith('#'))
    {
        continue;
    }
    Console.WriteLine("> " + line);
    // Everything after the command word, with inner spaces kept; "push {"a":1} Hi" gives "{"a":1}
    // Hi".
    var rest = line.Trim().Substring(words[0].Length).Trim();
    // Yes is true only for "yes" or "on", so any other word, or a missing one, counts as false.
    string Word(int i, string otherwise = null) => words.Length > i ? words[i] : otherwise;
    bool Yes(int i) => Word(i) == "yes" || Word(i) == "on";
    // A failing command prints its innermost message, and the queue and timers still run
    // afterwards, so later lines keep playing.
    try
    {
        Play(words[0], rest);
    }
    catch (Exception ex)
    {
        Console.WriteLine($"error: {ex.GetBaseException().Message}");
    }
    // Queued continuations run until 50 ms pass with nothing new and no request is in flight.
    mainThread.RunUntilIdle(50);
    var ticks = Phone.RunTimers(5000);
    if (ticks > 0)
    {
        // The root view's first child is taken as the toolbar, as in toolbar-icon.
        Console.WriteLine($"timers: {ticks} ticks, {(Phone.Timers.Count == 0 ? "all ended" : Phone.Timers.Count + " still running")}; toolbar offset {((Android.Views.ViewGroup)Phone.Screen.View).GetChildAt(0).TranslationY}");
    }

    void Play(string command, string rest)
    {
        switch (command)
        {
            case "launch": Phone.Launch(); Screen(); break;
            case "screen": Screen(); break;
            case "back": Phone.Activity.OnBackPressed(); Screen(); break;
            case "answer": Phone.Answer(Yes(1)); Screen(); break;
            // Only the title "full" asks for the whole screen and only "modal" pushes modally; any
            // other title is a normal push.
            case "open":
                var page = new ContentPage { Title = Word(1) };
                TestNavigationPage.SetUseFullPage(page, Word(1) == "full");
                _ = Word(1) == "modal" ? Application.Current.MainPage.Navigation.PushModalAsync(page) : Application.Current.MainPage.Navigation.PushAsync(page);
                Screen();
                break;
            case "push":
                // The JSON object is read first, and LinePosition marks where it ended. The
                // remainder is split once: the first word is the title and the rest, spaces kept,
                // is the body. For example, {"k":"v"} Hello big world gives k=v, the title Hello
                // and the body "big world".
                var reader = new JsonTextReader(new StringReader(rest));
                var data = JObject.Load(reader).Properties().ToDictionary(p => p.Name, p => p.Value.ToString());
                var text = rest.Substring(reader.LinePosition).Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                Phone.Push(data, text.ElementAtOrDefault(0), text.ElementAtOrDefault(1));
                break;
            case "notifications":
                foreach (var (id, n) in Phone.Notifications)
                {
                    Console.WriteLine($"notification {id}: {n.Title} / {n.Text}");
                }
                break;
            case "tap": Phone.Tap(int.Parse(Word(1))); break;
            case "token": Phone.NewToken(Word(1)); break;
            // A second client with its own user id publishes, so the app's listener receives the
            // message as coming from elsewhere on the channel.
            case "publish": new Pubnub(new PNConfiguration { UserId = "server" }).Publish().Channel(AppSettings.PubNubChannel).Message(JToken.Parse(rest)).Execute(); break;
            case "pubnub":
                foreach (var device in PubnubNetwork.PushDevices)
                {
                    Console.WriteLine($"pubnub push: {device.Channel} {device.Type} {device.Device}");
                }
                break;
            case "boot": Phone.Broadcast(new Intent().SetAction("android.intent.action.BOOT_COMPLETED")); break;
            case "broadcast":
                // Without a receiver name the intent carries only the action. Otherwise the
                // receiver type is looked up by simple name in the app assembly, and Single throws
                // when zero or several types match.
                var receiver = Word(2) == null ? null : Phone.App.GetTypes().Single(t => t.Name == Word(2));
                Phone.Broadcast(new Intent(Phone.Context, receiver).SetAction(Word(1)));
                break;
            // The first two numbers are required; the third and fourth default to 0.
            case "fix": Phone.Fix(double.Parse(Word(1)), double.Parse(Word(2)), float.Parse(Word(3, "0")), float.Parse(Word(4, "0"))); break;
            case "grant": Phone.Granted.Add(Permission(Word(1))); break;
            case "deny": Phone.Granted.Remove(Permission(Word(1))); break;
            case "sdk": Phone.Sdk = int.Parse(Word(1)); break;
            case "battery": Phone.BatteryPercent = int.Parse(Word(1)); break;
            case "driver": backend.IsDriver = Yes(1); break;
            case "playservices": Phone.PlayServices = Yes(1); break;
            case "notifications-enabled": Phone.NotificationsEnabled = Yes(1); break;
            case "backend-stop": backend.Dispose(); break;
            case "locations":
                lock (backend.Locations)
                {
                    backend.Locations.ForEach(l => Console.WriteLine($"backend has: {l.ToString(Formatting.None)}"));
                }
                break;
            case "track":
                var tracking = Get<IPlatformLocationTracking>();
                object result = Word(1) switch
                {
                    "start-background" => tracking.StartBackgroundTrackingAsync().Result,
                    "stop-background" => tracking.StopBackgroundTracking(),
                    "start-foreground" => tracking.StartForegroundTrackingAsync().Result,
                    "stop-foreground" => tracking.StopForegroundTracking(),
                    _ => throw new ArgumentException("start-background, stop-background, start-foreground or stop-foreground")
                };
                Console.WriteLine($"track {Word(1)}: {result}; location requests {Phone.LocationUpdates.Count}; services running [{string.Join(", ", Phone.Services.Keys.Select(t => t.Name))}]");
                break;
            case "ignore-optimisation":
                // The bool from Add or Remove is thrown away; only the change to the set matters.
                _ = Yes(1) ? Phone.IgnoringBatteryOptimizations.Add(Phone.PackageName) : Phone.IgnoringBatteryOptimizations.Remove(Phone.PackageName);
                break;
            case "battery-optimisation": Console.WriteLine($"ignoring battery optimisations: {Get<IPlatformSettings>().CheckIsEnableBatteryOptimizations()}"); break;
            case "battery-settings": Get<IPlatformSettings>().StartBatterySettings(); break;
            case "app-settings": Get<IPlatformSettings>().StartLocationSettings(); break;
            case "resize":
                // Quality defaults to 80. The file is then decoded again to print its size, and a
                // bitmap that fails to decode prints an empty size.
                var resized = Get<IImageService>().ResizeImage(Word(1), float.Parse(Word(2)), float.Parse(Word(3)), int.Parse(Word(4, "80")));
                var bitmap = BitmapFactory.DecodeFile(Word(1));
                Console.WriteLine($"resized: {resized}, now {bitmap?.Width}x{bitmap?.Height}");
                break;
            case "pin":
                // Wait drives the main thread until every image task ends. The images are paired
                // with their names by position, so a name repeated in one command is compared with
                // what its first occurrence just stored.
                var images = Wait(Task.WhenAll(words.Skip(1).Select(Get<IPlatformPinImageFactory>().GetPinImageFromResourceAsync)));
                foreach (var (name, image) in words.Skip(1).Zip(images.Cast<BitmapDescriptor>()))
                {
                    // Reference equality, so "from the cache" means the factory returned the very
                    // same object as before for that name.
                    Console.WriteLine($"pin image {image.Bitmap.Width}x{image.Bitmap.Height}, {(pins.TryGetValue(name, out var before) && before == image ? "from the cache" : "decoded")}");
                    pins[name] = image;
                }
                break;
            case "position":
                element = new Label { Text = "here" };
                // Without a number the label is never rendered or laid out. With 100, its native
                // view is placed at left 0, top 100, right 200, bottom 140 before its position is
                // read.
                if (Word(1) != null)
                {
                    Render(element).View.Layout(0, int.Parse(Word(1)), 200, int.Parse(Word(1)) + 40);
                }
                Console.WriteLine($"position: {DependencyService.Get<ILocationFetcher>().GetCoordinates(element)}");
                break;
            case "button": Render(new Xamarin.Forms.Button { Text = rest }); break;
            case "custombutton": Render(new CustomButton { Text = "custom", HorizontalTextAlignment = Enum.Parse<TextAlignment>(Word(1)), VerticalTextAlignment = Enum.Parse<TextAlignment>(Word(2)) }); break;
            case "align":
                ((CustomButton)element).HorizontalTextAlignment = Enum.Parse<TextAlignment>(Word(1));
                ((CustomButton)element).VerticalTextAlignment = Enum.Parse<TextAlignment>(Word(2));
                Native();
                break;
            case "entry": Render(new ImageEntry { PlaceholderColor = Xamarin.Forms.Color.FromHex(Word(1)), HideUnderline = Word(2) == "hide" }); break;
            case "placeholder": ((Entry)element).PlaceholderColor = Xamarin.Forms.Color.FromHex(Word(1)); Native(); break;
            case "map": Render(new DesirableMap()); break;
            case "mappin":
                // Every map pin uses the same embedded image, and Wait drives the main thread
                // until it has loaded.
                var pinImage = Wait(Get<IPlatformPinImageFactory>().GetPinImageFromResourceAsync("AlsaNix.Images.pin.png"));
                // Address defaults to an empty string when no fourth word is given.
                var crazyPin = new CrazyPin { Label = Word(1), Address = Word(4, ""), Position = new Position(double.Parse(Word(2)), double.Parse(Word(3))), TheImage = pinImage };
                ((DesirableMap)element).BindablePins.Add(crazyPin);
                Native();
                break;
            // The index is into BindablePins, in the order the pins were added.
            case "angle": ((CrazyPin)((DesirableMap)element).BindablePins[int.Parse(Word(1))]).Angle = double.Parse(Word(2)); Native(); break;
            case "infowindow":
                var map = ((DesirableMapRenderer)renderer).Control.Map;
                map.ClickInfoWindow(map.Markers[int.Parse(Word(1))]);
                Console.WriteLine($"info window tapped: {map.Markers[int.Parse(Word(1))].Options.Title}");
                break;
            case "web":
                // Relative paths are joined to the back-end address after leading slashes are
                // trimmed, so "/page.html" becomes Address plus "page.html"; text starting with
                // http is used as is.
                var webView = new HybridWebView { Uri = rest.StartsWith("http") ? rest : backend.Address + rest.TrimStart('/'), HttpService = Get<RestService>() };
                webView.RegisterAction("log", data => Console.WriteLine($"action log: {data}"));
                Render(webView);
                break;
            case "js": ((HybridWebViewRenderer)renderer).Control.EvaluateJavascript(rest, null); break;
            // The renderer is detached and disposed before the action is invoked. The Forms view
            // still holds its registered actions, since Cleanup is never called here.
            case "web-close":
                renderer.SetElement(null);
                ((Java.Lang.Object)renderer).Dispose();
                ((HybridWebView)element).InvokeAction("log", "after close");
                break;
            case "toolbar-icon":
                var toolbar = (Toolbar)((Android.Views.ViewGroup)Phone.Screen.View).GetChildAt(0);
                // The icon is built once from the launcher mipmap; each call then only sets its
                // background again.
                menuItem ??= toolbar.AddMenuItem(new BitmapDrawable(toolbar.Context.Resources, BitmapFactory.DecodeResource(toolbar.Context.Resources, Resource.Mipmap.ic_launcher)));
                ToolbarItemBackgroundDrawable.SetBackground(toolbar.Context, menuItem, new Android.Graphics.Color(0, 120, 215, 255));
                // The icon is drawn into a 120 by 120 bitmap and saved as PNG. It is then decoded
                // back with SkiaSharp to sample the centre pixel (60,60) and the corner pixel
                // (2,2).
                var canvasBitmap = Android.Graphics.Bitmap.CreateBitmap(120, 120);
                menuItem.Icon.SetBounds(0, 0, 120, 120);
                menuItem.Icon.Draw(new Canvas(canvasBitmap));
                using (var file = File.Create(Word(1)))
                {
                    canvasBitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, file);
                }
                Console.WriteLine($"toolbar icon layers {((LayerDrawable)menuItem.Icon).NumberOfLayers}, centre pixel {Pixel(60, 60)}, corner pixel {Pixel(2, 2)}");
                string Pixel(int x, int y) => SkiaSharp.SKBitmap.Decode(Word(1)).GetPixel(x, y).ToString();
                break;
            default: Console.WriteLine("unknown command"); break;
        }
    }
}

// Runs the main thread until the app's task has ended, and gives its result.
T Wait<T>(Task<T> task)
{
    // Drains the queue in 10 ms quiet windows until the task ends; each window gives up after at
    // most 10 seconds, and the loop then simply tries again.
    while (!task.IsCompleted)
    {
        mainThread.RunUntilIdle(10);
    }
    // A faulted task rethrows here wrapped in AggregateException, which the command loop unwraps
    // with GetBaseException.
    return task.Result;
}

// A name with no dot is given the platform prefix, so ACCESS_FINE_LOCATION becomes
// android.permission.ACCESS_FINE_LOCATION; a dotted name is used unchanged.
string Permission(string name) => name.Contains('.') ? name : "android.permission." + name;

IVisualElementRenderer Render(VisualElement newElement)
{
    element = newElement;
    // Uses the activity once one exists and falls back to the application context before launch.
    renderer = Platform.CreateRendererWithContext(element, Phone.Activity ?? Phone.Context);
    Native();
    return renderer;
}

void Screen()
{
    // Null-conditional throughout, so before launch, or without a main page, it prints blanks
    // instead of failing.
    var navigation = Application.Current?.MainPage?.Navigation;
    var current = navigation?.NavigationStack.LastOrDefault() as ContentPage;
    Console.WriteLine($"screen: '{current?.Title}' {(current?.Content as Label)?.Text}; pages {navigation?.NavigationStack.Count}, modal {navigation?.ModalStack.Count}; window {Phone.Activity?.Window.Flags}; task in back {Phone.TaskInBack}");
}

void Native()
{
    // A renderer whose view is a ViewGroup with children is described by its first child;
    // otherwise the view itself is described.
    var control = renderer.View is Android.Views.ViewGroup group && group.ChildCount > 0 ? group.GetChildAt(0) : renderer.View;
    // Gravity prints as its int value, and the underline as the tint list's default colour, which
    // is blank when no tint is set.
    Console.WriteLine(control switch
    {
        Android.Widget.TextView text => $"native {text.GetType().Name}: '{text.Text}' caps {text.AllCaps}, gravity {(int)text.Gravity}, underline {text.BackgroundTintList?.DefaultColor}",
        Android.Webkit.WebView web => $"native WebView: {web.Url} {web.Html}",
        MapView mapView => string.Join("\n", mapView.Map.Markers.Select(m => $"marker '{m.Options.Title}' at {m.Position.Latitude},{m.Position.Longitude} '{m.Options.Snippet}' rotation {m.Options.Rotation} icon {m.Options.Icon?.Bitmap.Width}x{m.Options.Icon?.Bitmap.Height}")),
        _ => $"native {control.GetType().Name}"
    });
}

/// <summary>
/// The phone's main thread: the app's async continuations come back to it, and after each command
/// it runs them until none has come for a while, no request of the app is on the network and no
/// async handler is still running, unless one may be waiting for the user's answer to an alert.
/// </summary>
class MainThread : SynchronizationContext, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    /// <summary>
    /// Thread-safe and unbounded, so continuations can be posted from any thread without blocking.
    /// </summary>
    private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new();
    /// <summary>
    /// _requests counts HTTP requests in flight, as seen through diagnostics. _operations counts
    /// async void handlers still running. Both change on other threads, hence Interlocked.
    /// </summary>
    private int _requests, _operations;

    /// <summary>
    /// AllListeners also reports listeners created later, so the HTTP handler's listener is caught
    /// whenever it appears.
    /// </summary>
    public MainThread() => DiagnosticListener.AllListeners.Subscribe(this);

    /// <summary>
    /// Post only queues the callback; nothing runs until RunUntilIdle takes it.
    /// </summary>
    public override void Post(SendOrPostCallback callback, object state) => _queue.Add((callback, state));
    /// <summary>
    /// Async void methods report their start and end to the current context, so these two calls
    /// track handlers that have not finished yet.
    /// </summary>
    public override void OperationStarted() => Interlocked.Increment(ref _operations);
    public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

    /// <summary>
    /// Returns once the queue stays empty for quietMilliseconds while no request is in flight and
    /// no handler runs, or while an alert is open; in any case it stops after 10 seconds. For
    /// example, with one request in flight and an empty queue, it keeps polling until the Stop
    /// event lowers _requests to 0.
    /// </summary>
    public void RunUntilIdle(int quietMilliseconds)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < deadline;)
        {
            if (_queue.TryTake(out var work, quietMilliseconds))
            {
                // Runs on the thread that called RunUntilIdle, where this context is current, so
                // continuations the callback schedules come back to this queue.
                work.Callback(work.State);
            }
            else if (_requests == 0 && (_operations == 0 || Phone.Alerts.Count > 0))
            {
                return;
            }
        }
    }

    public void OnNext(DiagnosticListener listener)
    {
        // Only the HTTP handler's listener is followed; its events arrive at the KeyValuePair
        // OnNext below.
        if (listener.Name == "HttpHandlerDiagnosticListener")
        {
            listener.Subscribe(this);
        }
    }

    public void OnNext(KeyValuePair<string, object> e)
    {
        // Matches the ends of the HttpClient activity event names, which come as one Start and one
        // Stop per request.
        if (e.Key.EndsWith("HttpRequestOut.Start"))
        {
            Interlocked.Increment(ref _requests);
        }
        else if (e.Key.EndsWith("HttpRequestOut.Stop"))
        {
            Interlocked.Decrement(ref _requests);
        }
    }

    public void OnCompleted() { }
    public void OnError(Exception error) { }
}
