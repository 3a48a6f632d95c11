using AlsaNix.Bootstrap;
using AlsaNix.Mvvm.UserControls;
using AlsaNix.Services.Notifications;
using AlsaNix.Services.PubNub;
using Xamarin.Forms;

namespace AlsaNix
{
    /// <summary>
    /// The Forms application: shows each received notification and starts on a page that says
    /// whether notifications are on.
    /// </summary>
    public class App : Application
    {
        // PubNubManager is taken so that its channel is listened to while the app runs.
        public App(INotificationManager notificationManager, PubNubManager pubNubManager)
        {
            notificationManager.NotificationReceived += (sender, e) => MainPage?.DisplayAlert(e.Title, e.Message, "OK");
        }

        public Application SetStartData(AppStartData startData)
        {
            var status = !startData.HasNotificationStatus ? "Notification status unknown"
                : startData.IsNotificationAllowed ? "Notifications are on" : "Notifications are off";
            MainPage = new TestNavigationPage(new ContentPage { Title = "AlsaNix", Content = new Label { Text = status } });
            return this;
        }
    }
}
