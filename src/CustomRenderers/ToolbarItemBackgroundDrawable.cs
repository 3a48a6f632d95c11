/*
 * Drawable that paints a filled, anti-aliased circle in one colour, used as a backdrop behind a
 * toolbar menu icon. DrawableWithBackground puts the icon in a LayerDrawable with this circle as
 * the bottom layer, and it reuses an existing circle layer when the icon is already layered.
 * SetBackground applies the result to a menu item.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;


namespace AlsaNix.Droid.CustomRenderers
{
    public class ToolbarItemBackgroundDrawable : Android.Graphics.Drawables.Drawable
    {
        const string BadgeValueOverflow = "*";
        Paint _badgeBackground;
        Context _context;
        Rect _textRect = new Rect();
        /// <summary>
        /// When false, Draw paints nothing.
        /// </summary>
        bool _shouldDraw = true;

        public override int Opacity {
            // Opacity returns a PixelFormat value; 0 is PixelFormat.Unknown.
            get { return 0; }
        }

        public ToolbarItemBackgroundDrawable(Context context, Color backgroundColor)
        {
            this._context = context;
            _badgeBackground = new Paint ();
            _badgeBackground.Color = backgroundColor;
            _badgeBackground.AntiAlias = true;
            _badgeBackground.SetStyle(Paint.Style.Fill);
        }

        /// <summary>
        /// Only the last values assigned to r, centerX and centerY take effect. The circle is
        /// centred in the bounds with radius 40 + 5 × density px, truncated to an int, e.g. density
        /// 2.625 gives 53.125, drawn as 53.
        /// </summary>
        public override void Draw(Canvas canvas)
        {

            if (!_shouldDraw)
                return;

            float width = Bounds.Right - Bounds.Left;
            float height = Bounds.Bottom - Bounds.Top;
            float offset = 1f * _context.Resources.DisplayMetrics.Density;
            var r = Java.Lang.Math.Max(width, height) / 2f + 4;
            var centerX = width - r - 1f + offset * 2f;
            var centerY = r - (2 * offset);

            centerX = r - 4;
            centerY = r - 4;

            r = 40;
            centerX = width / 2;
            centerY = height / 2;

            canvas.DrawCircle(centerX, centerY, (int)(r + (offset * 5)), _badgeBackground);
        }

        /// <summary>
        /// Alpha and colour filter requests have no effect on the circle's paint.
        /// </summary>
        public override void SetAlpha(int alpha)
        {
        }

        public override void SetColorFilter(Android.Graphics.ColorFilter cf)
        {
        }

        public static Android.Graphics.Drawables.Drawable DrawableWithBackground(
        Context context, Android.Graphics.Drawables.Drawable icon, Android.Graphics.Color backgroundColor)
        {
            ToolbarItemBackgroundDrawable backgroundIcon = null;

            // An icon that is already a LayerDrawable is searched for an existing circle layer, so
            // that repeated calls do not stack more circles.
            if (icon is LayerDrawable)
            {
                // There's a separate background layer 
                var iconDrawable = icon as LayerDrawable;
                for (int i = 0; i < iconDrawable.NumberOfLayers; i++)
                {
                    if (iconDrawable.GetDrawable(i) is ToolbarItemBackgroundDrawable)
                    {
                        backgroundIcon = iconDrawable.GetDrawable(i) as ToolbarItemBackgroundDrawable;
                        break;
                    }
                }

                if (backgroundIcon == null)
                {
                    // If no circle layer is found, the whole existing LayerDrawable is wrapped as
                    // one layer above a new circle.
                    backgroundIcon = new ToolbarItemBackgroundDrawable(context, backgroundColor);

                    // Layers are drawn in array order, so the circle sits beneath the icon.
                    icon = new LayerDrawable(new Android.Graphics.Drawables.Drawable[] { backgroundIcon, icon });
                }
            }
            else
            {
                backgroundIcon = new ToolbarItemBackgroundDrawable(context, backgroundColor);
                icon = new LayerDrawable(new Android.Graphics.Drawables.Drawable[] { backgroundIcon, icon });
            }

            return icon;
        }

        public static void SetBackground(
        Context context, IMenuItem item, Android.Graphics.Color backgroundColor)
        {
            // Items without an icon are left unchanged.
            if (item.Icon == null)
                return;

            var icon = DrawableWithBackground(context, item.Icon, backgroundColor);

            item.SetIcon(icon);
            // This drops only the managed handle; the menu item keeps its own reference to the
            // drawable on the Java side.
            icon.Dispose();
        }
    }
}
