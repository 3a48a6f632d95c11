/*
 * Forms controls that carry extra settings or routing on top of stock controls. They cover button
 * text alignment, an entry underline switch, a web view that sends named calls from its page to
 * registered actions, and a navigation page that can freeze its layout. The map namespace adds a
 * map that mirrors an observable pin collection into Pins, and a pin with an angle and an image.
 * The classes only hold values and route calls; nothing here draws them.
 */
using AlsaNix.Services.Comms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AlsaNix.Mvvm.UserControls
{
    public class CustomButton : Button
    {
        /// <summary>
        /// Both alignments default to Center when a page never sets them.
        /// </summary>
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(CustomButton), TextAlignment.Center);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(CustomButton), TextAlignment.Center);

        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set => SetValue(HorizontalTextAlignmentProperty, value);
        }

        public TextAlignment VerticalTextAlignment
        {
            get => (TextAlignment)GetValue(VerticalTextAlignmentProperty);
            set => SetValue(VerticalTextAlignmentProperty, value);
        }
    }

    public class ImageEntry : Entry
    {
        /// <summary>
        /// HideUnderline is false unless a page sets it, so the underline stays by default.
        /// </summary>
        public static readonly BindableProperty HideUnderlineProperty = BindableProperty.Create(nameof(HideUnderline), typeof(bool), typeof(ImageEntry), false);

        public bool HideUnderline
        {
            get => (bool)GetValue(HideUnderlineProperty);
            set => SetValue(HideUnderlineProperty, value);
        }
    }

    /// <summary>
    /// A web view whose page calls back into the app: the page's owner registers actions by name
    /// and the platform hands each call to InvokeAction.
    /// </summary>
    public class HybridWebView : WebView
    {
        /// <summary>
        /// Keyed by function name; RegisterAction writes through the indexer, so registering the
        /// same name twice replaces the earlier action instead of throwing as Add would.
        /// </summary>
        private readonly Dictionary<string, Action<string>> _actions = new Dictionary<string, Action<string>>();

        public string Uri { get; set; }
        public RestService HttpService { get; set; }

        public void RegisterAction(string function, Action<string> action)
        {
            _actions[function] = action;
        }

        /// <summary>
        /// A name with no registered action is dropped silently, and that includes every call made
        /// after Cleanup. A found action runs synchronously on the calling thread.
        /// </summary>
        public void InvokeAction(string function, string data)
        {
            if (_actions.TryGetValue(function, out var action))
            {
                action(data);
            }
        }

        /// <summary>
        /// Clearing drops the view's references to the owner's actions, so later InvokeAction calls
        /// do nothing until actions are registered again.
        /// </summary>
        public void Cleanup()
        {
            _actions.Clear();
        }
    }

    /// <summary>
    /// A navigation page whose pages can ask for the whole screen (UseFullPage); while
    /// IgnoreLayoutChange is set it leaves its children where they are.
    /// </summary>
    public class TestNavigationPage : NavigationPage
    {
        /// <summary>
        /// An attached property set on each page through SetUseFullPage; there is no typed getter,
        /// so readers call GetValue(UseFullPageProperty) on the page.
        /// </summary>
        public static readonly BindableProperty UseFullPageProperty = BindableProperty.CreateAttached("UseFullPage", typeof(bool), typeof(TestNavigationPage), false);

        public TestNavigationPage(Page root) : base(root)
        {
        }

        public bool IgnoreLayoutChange { get; set; }

        public static void SetUseFullPage(BindableObject page, bool value) => page.SetValue(UseFullPageProperty, value);

        /// <summary>
        /// While IgnoreLayoutChange is true, children keep their previous bounds; they are placed
        /// again only on a layout pass after it is cleared.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (!IgnoreLayoutChange)
            {
                base.LayoutChildren(x, y, width, height);
            }
        }
    }
}

namespace AlsaNix.Mvvm.UserControls.BindableMap
{
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using Xamarin.Forms.Maps;

    /// <summary>
    /// A map whose Pins follow BindablePins.
    /// </summary>
    public class DesirableMap : Map
    {
        public ObservableCollection<Pin> BindablePins { get; } = new ObservableCollection<Pin>();

        public DesirableMap()
        {
            // Pins follows only changes made through BindablePins, and pins added straight to Pins
            // are not copied back. A Reset carries no OldItems, so it clears all of Pins,
            // including such pins.
            BindablePins.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    Pins.Clear();
                }
                foreach (Pin pin in e.OldItems ?? Array.Empty<Pin>())
                {
                    Pins.Remove(pin);
                }
                // New pins are always appended. For example, replacing BindablePins[0] raises
                // Replace with both lists: the old pin is removed and the new one lands at the end
                // of Pins, not at index 0.
                foreach (Pin pin in e.NewItems ?? Array.Empty<Pin>())
                {
                    Pins.Add(pin);
                }
            };
        }
    }

    /// <summary>
    /// A pin drawn with its own image, turned by Angle; MapPin holds what the platform made for it.
    /// </summary>
    public class CrazyPin : Pin
    {
        public static readonly BindableProperty AngleProperty = BindableProperty.Create(nameof(Angle), typeof(double), typeof(CrazyPin), 0.0);

        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        /// <summary>
        /// Typed object so shared code can hold whatever the platform pin image factory returns, as
        /// the example does with GetPinImageFromResourceAsync.
        /// </summary>
        public object TheImage { get; set; }
        /// <summary>
        /// Nothing in this shared code sets or reads MapPin; it is there for the platform side to
        /// fill.
        /// </summary>
        public object MapPin { get; set; }
    }
}
