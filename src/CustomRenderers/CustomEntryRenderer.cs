/*
 * Replaces the renderer for every Entry and colours the native underline with the entry's
 * placeholder colour. When ImageEntry's HideUnderline attached property is true, the colour
 * becomes transparent instead. The colour is applied when the element is attached and again
 * whenever PlaceholderColor changes.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using AlsaNix.Mvvm.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(Entry), typeof(AlsaNix.Droid.CustomRenderers.CustomEntryRenderer))]

namespace AlsaNix.Droid.CustomRenderers
{
	public class CustomEntryRenderer : EntryRenderer
    {
		public CustomEntryRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);

			// There is no native control or element to style during teardown.
			if (Control == null || e.NewElement == null)
				return;

			SetUnderlineColor(e.NewElement);
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			// Only a placeholder colour change re-applies the tint; other property changes leave
			// the underline as it is.
			if (e.PropertyName == Entry.PlaceholderColorProperty.PropertyName)
				SetUnderlineColor((Entry)sender);
		}

		void SetUnderlineColor(Entry entry)
		{
            Xamarin.Forms.Color placeHolderColor = entry.PlaceholderColor;
			// Returns false when the attached property was never set on this entry.
			bool hideUnderline = entry.GetPropertyIfSet(ImageEntry.HideUnderlineProperty, false);

            if (hideUnderline)
                placeHolderColor = Xamarin.Forms.Color.Transparent;


            // From Lollipop on, the background tint recolours the underline; older versions put a
            // colour filter on the background drawable instead.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
                Control.BackgroundTintList = ColorStateList.ValueOf(placeHolderColor.ToAndroid()); // Line under text
            }
			else
			{
                // SrcAtop keeps the drawable's own shape and alpha and replaces only its colour.
                PorterDuffColorFilter filter = new PorterDuffColorFilter(placeHolderColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
				Control.Background.SetColorFilter(filter);
			}
		}

	}
}
