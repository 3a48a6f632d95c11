/*
 * Navigation page renderer that lets a page ask, through the UseFullPage attached property, to
 * fill the whole container. In that mode every child except the toolbar is laid out over the full
 * area, and the toolbar is eased down to a 150-pixel offset by a 17 ms timer running MoveTheBar.
 * Otherwise it is eased back to 0 and the base layout runs as usual. The toolbar instance is
 * tracked through OnViewAdded and OnViewRemoved so that the timer only moves a view that is still
 * attached.
 */
using Android.Content;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AlsaNix.Mvvm.UserControls;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(TestNavigationPage), typeof(AlsaNix.Droid.CustomRenderers.TestNavigationPageRenderer))]

namespace AlsaNix.Droid.CustomRenderers
{
    public class TestNavigationPageRenderer : NavigationPageRenderer
    {
        Toolbar _toolbar;

        public TestNavigationPageRenderer(Context context) : base(context)
        {

        }

        IPageController PageController => Element;

        TestNavigationPage TestNavigationPage => Element as TestNavigationPage;

        bool _timerRunning = false;
        /// <summary>
        /// Toolbar TranslationY target in pixels that MoveTheBar eases toward: 150 in full-page
        /// mode, 0 otherwise.
        /// </summary>
        float _desiredTranslationY = 0;

        /// <summary>
        /// Timer callback. Each tick moves the toolbar a 25th of the remaining gap. Example: from 0
        /// toward 150 the first tick moves 6 and the next 5.76. Within half a pixel of the target
        /// the bar is put on it and false is returned, ending the timer.
        /// </summary>
        bool MoveTheBar()
        {
            if (_toolbar != null)
            {
                _toolbar.TranslationY += (_desiredTranslationY - _toolbar.TranslationY) / 25;
                double diff = _toolbar.TranslationY - _desiredTranslationY;
                if (Math.Abs(diff) < 0.5)
                {
                    _toolbar.TranslationY = _desiredTranslationY;
                    return false;
                }
            }
            return true;
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The flag is read from the page currently on top, so pushing or popping a page
            // switches the mode at the next layout.
            if ((bool)TestNavigationPage.CurrentPage.GetValue(TestNavigationPage.UseFullPageProperty))
            {

                // IgnoreLayoutChange is raised only for the duration of the base layout call and
                // lowered right after it.
                TestNavigationPage.IgnoreLayoutChange = true;
                base.OnLayout(changed, l, t, r, b);
                TestNavigationPage.IgnoreLayoutChange = false;

                var height = b - t;
                // ContainerArea is in device-independent units, so pixels are converted, e.g. 1080
                // px wide at density 2 gives 540.
                PageController.ContainerArea = new Xamarin.Forms.Rectangle(0, 0, Context.FromPixels(r - l),Context.FromPixels(height));
                for (int i = 0; i < ChildCount; i++)
                {
                    var child = GetChildAt(i);
                    // Content children are stretched from the very top, so they sit under the
                    // toolbar's area instead of below it.
                    if (!(child is Toolbar))
                        child.Layout(0, 0, r - l, height);
                    else
                    {
                        _desiredTranslationY = 150;
                        if (!_timerRunning)
                        {
                            // A 17 ms interval gives about 60 ticks per second; the timer stops
                            // when MoveTheBar returns false.
                            Device.StartTimer(TimeSpan.FromMilliseconds(17), MoveTheBar);
                        }
                    }
                }
            }
            else
            {
                _desiredTranslationY = 0;
                if (!_timerRunning)
                {
                    Device.StartTimer(TimeSpan.FromMilliseconds(17), MoveTheBar);
                }
                base.OnLayout(changed, l, t, r, b);
            }
        }

        public override void OnViewAdded(Android.Views.View child)
        {
            base.OnViewAdded(child);

            // The type must match exactly, so a subclass of Toolbar is not picked up.
            if (child.GetType() == typeof(Toolbar))
            {
                _toolbar = child as Toolbar;
            }
        }

        public override void OnViewRemoved(Android.Views.View child)
        {
            // Clearing the field keeps a running timer from moving a view that has been removed.
            if (child == _toolbar)
                _toolbar = null;

            base.OnViewRemoved(child);
        }

    }
}
