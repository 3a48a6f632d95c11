using Android.Views;
using AlsaNix.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(AlsaNix.Droid.PlatformImplementations.AndroidPageRenderControlService))]
namespace AlsaNix.Droid.PlatformImplementations
{
    /// <summary>
    /// Lets the activity's pages draw under the system bars, for full-page mode.
    /// </summary>
    public class AndroidPageRenderControlService : IPageRenderControlService
    {
        public void SetCustomWindowFlags()
        {
            MainActivity.TheActivity.Window.SetFlags(WindowManagerFlags.LayoutNoLimits, WindowManagerFlags.LayoutNoLimits);
        }
    }
}
