/*
 * Reports how far down the screen a Forms element's native view sits, in density-independent
 * units.
 */
using Android.Views;
using AlsaNix.Services;
using System.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(AlsaNix.Droid.PlatformImplementations.AndroidLocationFetcher))]

namespace AlsaNix.Droid.PlatformImplementations
{
    class AndroidLocationFetcher : ILocationFetcher
    {
        public PointF GetCoordinates(VisualElement element)
        {
            var nativeView = Platform.GetRenderer(element);

            if (null != nativeView)
            {
                var androidView = nativeView.View;
                int[] locationOnScreen = new int[2];
                float density = androidView.Context.Resources.DisplayMetrics.Density;
                androidView.GetLocationOnScreen(locationOnScreen);

                // X is always 0. Y is the view's top in screen pixels divided by density, so 550
                // px at density 2.75 gives 200. A view that is not shown gives -500, and an
                // element with no renderer gives (0, 0).
                return new PointF(0, androidView.IsShown ? locationOnScreen[1]/density : -500);
            }
            return new PointF(0f, 0f);
        }
    }
}
