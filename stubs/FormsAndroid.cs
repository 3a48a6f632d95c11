// Stand-in for the Xamarin.Forms Android platform: Forms.Init, the activity that loads the app,
// the renderer registry and the base renderers the app's renderers build on.
using Android.Content;
using Android.OS;
using StandIn;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AButton = Android.Widget.Button;
using AEditText = Android.Widget.EditText;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AWebView = Android.Webkit.WebView;

[assembly: Dependency(typeof(ResourcesProvider))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class FormsMaterial
    {
        /// <summary>
        /// Does nothing here; the Xamarin.Forms call sets up Material visual support.
        /// </summary>
        public static void Init(Context context, Bundle bundle) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        /// <summary>
        /// Sets the platform services and registers every [assembly: ExportRenderer] and
        /// [assembly: Dependency] of the loaded assemblies.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        private class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            /// <summary>
            /// Runs the action at once on the calling thread, unlike Xamarin.Forms, which posts it
            /// to the UI thread and returns.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            /// <summary>
            /// The interval is ignored and the callback is only queued in Phone.Timers;
            /// Xamarin.Forms calls it after each interval for as long as it returns true.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) => Phone.Timers.Add(callback);
            /// <summary>
            /// Every named size is 14 here, and every native size below is zero; Xamarin.Forms
            /// measures the font size and the native view.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
        }
    }

    internal class ResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so the Device.Styles keys resolve to nothing; Xamarin.Forms fills
        /// them with platform text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private Application _application;

        public int TabLayoutResource { get; set; }
        public int ToolbarResource { get; set; }

        /// <summary>
        /// Shows the app's main page full screen; its alerts go to the phone.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            _application = application;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Phone.Context, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Phone.Context, Page.AlertSignalName, (page, alert) => Phone.Alert(alert));
            Phone.Screen = Platform.CreateRendererWithContext(application.MainPage, this);
            Phone.Screen.View.Layout(0, 0, Phone.ScreenWidth, Phone.ScreenHeight);
        }

        /// <summary>
        /// The page gets the back button first (a navigation page pops); otherwise the activity
        /// finishes.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!(_application?.MainPage?.SendBackButtonPressed() ?? false))
            {
                base.OnBackPressed();
            }
        }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        private static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element.GetValue(RendererProperty);

        internal static void SetRenderer(VisualElement element, IVisualElementRenderer renderer) => element.SetValue(RendererProperty, renderer);

        /// <summary>
        /// The renderer registered for the element's type, else a plain one.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context) ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    public static class ContextExtensions
    {
        public static double FromPixels(this Context context, double pixels) => pixels / context.Resources.DisplayMetrics.Density;
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) => new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                Platform.SetRenderer(oldElement, null);
            }
            Element = (TElement)element;
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
                Element.IsPlatformEnabled = true;
                Platform.SetRenderer(Element, this);
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
            {
                Visibility = Element.IsVisible ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;
            }
        }
    }

    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected abstract TNativeView CreateNativeControl();

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (Control == null && e.NewElement != null)
            {
                AddView(Control = CreateNativeControl());
            }
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(Context context) : base(context) { }

        protected override AButton CreateNativeControl() => new AButton(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            // The text is copied once, on the element change; later Text changes don't reach the
            // native button, as they do in Xamarin.Forms.
            Control.Text = e.NewElement?.Text;
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, AEditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        /// <summary>
        /// Text is not kept in step with the Entry in either direction here, unlike the
        /// Xamarin.Forms EntryRenderer.
        /// </summary>
        protected override AEditText CreateNativeControl() => new AEditText(Context);
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        /// <summary>
        /// The element's Source is never loaded here, unlike Xamarin.Forms, whose renderer loads it
        /// into the native web view.
        /// </summary>
        protected override AWebView CreateNativeControl() => new AWebView(Context);
    }

    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        /// <summary>
        /// The renderer is ignored, so navigation events don't reach the WebView element as they do
        /// in Xamarin.Forms.
        /// </summary>
        public FormsWebViewClient(WebViewRenderer renderer) { }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    using AndroidX.AppCompat.Widget;

    /// <summary>
    /// A toolbar at the top and the pages below it; lays itself out again on each push and pop.
    /// </summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        /// <summary>
        /// A fixed 112 pixels; Xamarin.Forms takes the toolbar height from the theme's action bar
        /// size.
        /// </summary>
        private const int ToolbarHeight = 112;

        public NavigationPageRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            if (e.OldElement != null)
            {
                e.OldElement.Pushed -= Relayout;
                e.OldElement.Popped -= Relayout;
            }
            if (e.NewElement != null)
            {
                if (ChildCount == 0)
                {
                    AddView(new Toolbar(Context));
                }
                e.NewElement.Pushed += Relayout;
                e.NewElement.Popped += Relayout;
            }
        }

        private void Relayout(object sender, NavigationEventArgs e) => Layout(Left, Top, Right, Bottom);

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Only the toolbar gets a view; none is made for any pushed page, whereas
            // Xamarin.Forms shows the current page below the toolbar.
            GetChildAt(0).Layout(0, 0, r - l, ToolbarHeight);
            ((IPageController)Element).ContainerArea = new Rectangle(0, Context.FromPixels(ToolbarHeight), Context.FromPixels(r - l), Context.FromPixels(b - t - ToolbarHeight));
        }
    }
}
