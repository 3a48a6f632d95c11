/*
 * Two button renderers. The first replaces the default for every Xamarin.Forms Button and only
 * turns off Android's all-caps text. The second is used for CustomButton and maps its horizontal
 * and vertical text alignment to the native view's Gravity, both when the element is attached and
 * whenever either alignment property changes.
 */
using System.ComponentModel;

using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AlsaNix.Mvvm.UserControls;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.Button), typeof(AlsaNix.Droid.CustomRenderers.DefaultButtonRenderer))]
[assembly: ExportRenderer(typeof(CustomButton), typeof(AlsaNix.Droid.CustomRenderers.CustomButtonRenderer))]

namespace AlsaNix.Droid.CustomRenderers
{
    public class DefaultButtonRenderer : ButtonRenderer
    {
        public DefaultButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            // Android buttons show their text in capitals by default; this keeps the text as
            // written.
            Control.SetAllCaps(false);
        }
    }

    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            // NewElement is null when the renderer is detached from its element, so there is
            // nothing to align.
            if (e.NewElement != null)
            {
                var button = (CustomButton)e.NewElement;
                // Both axes are combined into one Gravity value, e.g. Start horizontally and End
                // vertically give Left | Bottom.
                Control.Gravity = ToAndroidFlags(button.HorizontalTextAlignment, true) | ToAndroidFlags(button.VerticalTextAlignment, false);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only the two alignment properties recompute Gravity; any other property change
            // leaves it as it is.
            if (CustomButton.HorizontalTextAlignmentProperty.PropertyName == e.PropertyName ||
                CustomButton.VerticalTextAlignmentProperty.PropertyName == e.PropertyName)
            {
                var button = (CustomButton)sender;
                Control.Gravity = ToAndroidFlags(button.HorizontalTextAlignment, true) | ToAndroidFlags(button.VerticalTextAlignment, false);
            }
        }

        /// <summary>
        /// Maps Start to Left or Top and End to Right or Bottom, depending on the axis; any other
        /// alignment gives Center.
        /// </summary>
        private GravityFlags ToAndroidFlags(Xamarin.Forms.TextAlignment textAlignment, bool horizontal)
        {
            if (textAlignment == Xamarin.Forms.TextAlignment.Start)
            {
                return horizontal ? GravityFlags.Left : GravityFlags.Top;
            }

            if (Xamarin.Forms.TextAlignment.End == textAlignment)
            {
                return horizontal ? GravityFlags.Right : GravityFlags.Bottom;
            }

            return GravityFlags.Center;
        }
    }
}
