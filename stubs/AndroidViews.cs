// Stand-in for Mono.Android's graphics, views, widgets and web view. Bitmaps and drawing are
// SkiaSharp's; the web view runs its JavaScript with Jint.
using Jint;
using Jint.Native;
using SkiaSharp;
using StandIn;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public byte R, G, B, A;
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public class Rect
    {
        public int Left, Top, Right, Bottom;
    }

    public class ColorFilter : Java.Lang.Object { }

    public static class PorterDuff
    {
        public enum Mode { SrcAtop = 9 }
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) => Color = color;
        public Color Color { get; }
    }

    public class Paint : Java.Lang.Object
    {
        public sealed class Style
        {
            public static readonly Style Fill = new Style();
        }

        public Color Color { get; set; }
        public bool AntiAlias { get; set; }
        public void SetStyle(Style style) { }
    }

    public class Bitmap : Java.Lang.Object
    {
        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg), Png = new CompressFormat(SKEncodedImageFormat.Png);
            internal CompressFormat(SKEncodedImageFormat format) => Format = format;
            internal SKEncodedImageFormat Format { get; }
        }

        internal SKBitmap Skia;
        internal Bitmap(SKBitmap skia) => Skia = skia;
        public int Width => Skia.Width;
        public int Height => Skia.Height;
        public static Bitmap CreateBitmap(int width, int height) => new Bitmap(new SKBitmap(width, height));
        public static Bitmap CreateScaledBitmap(Bitmap source, int width, int height, bool filter) => new Bitmap(source.Skia.Resize(new SKImageInfo(width, height), new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest)));
        public bool Compress(CompressFormat format, int quality, Stream stream) => Skia.Encode(stream, format.Format, quality);
        public void Recycle() => Skia.Dispose();
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string path) => File.Exists(path) ? DecodeStream(File.OpenRead(path)) : null;
        public static Bitmap DecodeResource(Android.Content.Res.Resources resources, int id) => DecodeFile(Phone.ResourceFile(id));
        public static Task<Bitmap> DecodeStreamAsync(Stream stream) => Task.Run(() => DecodeStream(stream));

        private static Bitmap DecodeStream(Stream stream)
        {
            using (stream)
            {
                var skia = SKBitmap.Decode(stream);
                return skia == null ? null : new Bitmap(skia);
            }
        }
    }

    public class Canvas : Java.Lang.Object
    {
        internal readonly SKCanvas Skia;
        public Canvas(Bitmap bitmap) => Skia = new SKCanvas(bitmap.Skia);

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
            using var skPaint = new SKPaint { Color = new SKColor(paint.Color.R, paint.Color.G, paint.Color.B, paint.Color.A), IsAntialias = paint.AntiAlias };
            Skia.DrawCircle(cx, cy, radius, skPaint);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; } = new Rect();
        public ColorFilter ColorFilter { get; private set; }
        public virtual int Opacity => 0;
        public virtual void Draw(Canvas canvas) { }
        public virtual void SetAlpha(int alpha) { }
        public virtual void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;

        public void SetBounds(int left, int top, int right, int bottom)
        {
            Bounds.Left = left;
            Bounds.Top = top;
            Bounds.Right = right;
            Bounds.Bottom = bottom;
        }
    }

    public class BitmapDrawable : Drawable
    {
        private readonly Bitmap _bitmap;
        public BitmapDrawable(Android.Content.Res.Resources resources, Bitmap bitmap) => _bitmap = bitmap;
        /// <summary>
        /// The color filter set through SetColorFilter is not applied when drawing, unlike
        /// Android's BitmapDrawable.
        /// </summary>
        public override void Draw(Canvas canvas) => canvas.Skia.DrawBitmap(_bitmap.Skia, new SKRect(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom));
    }

    /// <summary>
    /// Draws its layers in order, first at the bottom, each over the whole bounds.
    /// </summary>
    public class LayerDrawable : Drawable
    {
        private readonly Drawable[] _layers;
        public LayerDrawable(Drawable[] layers) => _layers = layers;
        public int NumberOfLayers => _layers.Length;
        public Drawable GetDrawable(int index) => _layers[index];

        public override void Draw(Canvas canvas)
        {
            foreach (var layer in _layers)
            {
                layer.SetBounds(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom);
                layer.Draw(canvas);
            }
        }
    }
}

namespace Android.Views
{
    using Android.Content;
    using Android.Graphics.Drawables;

    [Flags] public enum GravityFlags { Left = 3, Right = 5, Center = 17, Top = 48, Bottom = 80 }
    [Flags] public enum WindowManagerFlags { LayoutNoLimits = 512 }
    public enum ViewStates { Visible = 0, Gone = 8 }

    public interface IMenuItem
    {
        Drawable Icon { get; }
        IMenuItem SetIcon(Drawable icon);
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;
        public Context Context { get; }
        public ViewGroup Parent { get; internal set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public float TranslationY { get; set; }
        public ViewStates Visibility { get; set; }
        public Drawable Background { get; set; } = new Drawable();
        public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
        public bool IsShown => Visibility == ViewStates.Visible && (Parent?.IsShown ?? true);

        public void Layout(int l, int t, int r, int b)
        {
            var changed = (l, t, r, b) != (Left, Top, Right, Bottom);
            (Left, Top, Right, Bottom) = (l, t, r, b);
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }

        public void GetLocationOnScreen(int[] location)
        {
            Parent?.GetLocationOnScreen(location);
            // Adds to the caller's values instead of overwriting them as Android does, so the
            // array must start at zero.
            location[0] += Left;
            location[1] += Top + (int)TranslationY;
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => _children[index];

        public void AddView(View child)
        {
            _children.Add(child);
            child.Parent = this;
            OnViewAdded(child);
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child))
            {
                OnViewRemoved(child);
                child.Parent = null;
            }
        }

        public virtual void OnViewAdded(View child) { }
        public virtual void OnViewRemoved(View child) { }
    }
}

namespace Android.Widget
{
    using Android.Content;
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public GravityFlags Gravity { get; set; } = GravityFlags.Left | GravityFlags.Top;
        public bool AllCaps { get; private set; }
        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;
    }

    public class Button : TextView
    {
        // Android's button style shows its text in capitals.
        public Button(Context context) : base(context)
        {
            SetAllCaps(true);
            Gravity = GravityFlags.Center;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }
}

namespace Android.Webkit
{
    using Android.Content;

    [AttributeUsage(AttributeTargets.Method)] public class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, Stream data) => Data = data;
        public Stream Data { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
    }

    /// <summary>
    /// Loads a page through its client (a response from ShouldInterceptRequest, else the network)
    /// and runs JavaScript with Jint, with `window` as the global object and each added interface's
    /// [Export] methods as functions.
    /// </summary>
    public class WebView : Android.Views.View
    {
        private sealed record Request(Android.Net.Uri Url) : IWebResourceRequest;

        private readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
        private WebViewClient _client = new WebViewClient();
        private Engine _engine = new Engine();

        public WebView(Context context) : base(context) { }
        public string Url { get; private set; }
        public string Html { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client;
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => _interfaces[name] = obj;
        public void RemoveJavascriptInterface(string name) => _interfaces.Remove(name);

        public void LoadUrl(string url)
        {
            // Loads synchronously and calls OnPageFinished before returning, whereas Android's
            // LoadUrl returns at once and reports the finished page later.
            Url = url;
            // As on Android, requests are intercepted off the main thread.
            var response = Task.Run(() => _client.ShouldInterceptRequest(this, new Request(Android.Net.Uri.Parse(url)))).Result;
            Html = response != null ? new StreamReader(response.Data).ReadToEnd()
                : url.StartsWith("http") ? new HttpClient().GetStringAsync(url).Result : "";
            _engine = new Engine();
            _engine.Execute("var window = this;");
            foreach (var (name, obj) in _interfaces)
            {
                _engine.SetValue(name, Bridge(obj));
            }
            _client.OnPageFinished(this, url);
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            var result = _engine.Evaluate(script);
            // Passes the result's plain text, whereas Android passes it JSON-encoded, so there a
            // string arrives in quotes and undefined as null.
            resultCallback?.OnReceiveValue(new Java.Lang.String(result.ToString()));
        }

        private JsValue Bridge(Java.Lang.Object obj)
        {
            var bridge = new JsObject(_engine);
            foreach (var method in obj.GetType().GetMethods().Where(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null))
            {
                var name = method.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? method.Name;
                bridge.Set(name, new Jint.Runtime.Interop.ClrFunction(_engine, name, (self, args) =>
                {
                    // Every argument reaches the method as a string or null and its return value
                    // is dropped; Android converts arguments to the parameter types and returns
                    // the result to JavaScript.
                    method.Invoke(obj, method.GetParameters().Select((p, i) => i < args.Length && !args[i].IsNull() && !args[i].IsUndefined() ? args[i].ToString() : null).ToArray());
                    return JsValue.Undefined;
                }));
            }
            return bridge;
        }
    }
}
