/*
 * Declares the seams between shared code and each platform: settings screens, image resizing, pin
 * images, screen coordinates, window flags, location tracking and notifications. It also holds the
 * two small shared services, AlertService and SimpleLogger. The Locator receives several platform
 * implementations as instances. The notification manager's event hands handlers a
 * NotificationEventArgs built around a sanitised message.
 */
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AlsaNix.Services
{
    public interface IPlatformSettings
    {
        bool CanStartSettings();
        bool CheckIsEnableBatteryOptimizations();
        bool StartBatterySettings();
        bool StartLocationSettings();
    }

    public interface IImageService
    {
        bool ResizeImage(string filepath, float width, float height, int quality);
    }

    public interface IPlatformPinImageFactory
    {
        /// <summary>
        /// Each method returns the platform's image as object, so shared code can store it in
        /// CrazyPin.TheImage without knowing the platform type.
        /// </summary>
        Task<object> GetPinImageFromResourceAsync(string resource);
        Task<object> GetPinImageFromStreamAsync(Stream resourceStream);
        Task<object> GetPinImageFromUrlAsync(string url);
    }

    public interface ILocationFetcher
    {
        PointF GetCoordinates(VisualElement element);
    }

    public interface IPageRenderControlService
    {
        void SetCustomWindowFlags();
    }

    public interface IAlertService
    {
        Task<bool> DisplayAlertAsync(string title, string message, string accept, string cancel);
    }

    /// <summary>
    /// Asks through the app's main page; the answer is true for accept.
    /// </summary>
    public class AlertService : IAlertService
    {
        public Task<bool> DisplayAlertAsync(string title, string message, string accept, string cancel)
        {
            // Requires both Application.Current and its MainPage, so a call made before
            // App.SetStartData sets the page fails with a null reference.
            return Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }
    }
}

namespace AlsaNix.Services.Logging
{
    /// <summary>
    /// Ordered from least to most severe; Log defaults to Debug, and RestService logs its failures
    /// at Error.
    /// </summary>
    public enum LogLevel { Verbose, Debug, Info, Error }

    public interface ISimpleLogger
    {
        void Log(string message, string tag, LogLevel level = LogLevel.Debug);
    }

    public class SimpleLogger : ISimpleLogger
    {
        public void Log(string message, string tag, LogLevel level = LogLevel.Debug)
        {
            // Writes one line per call, for example "log Error RestService: GET api/x failed:
            // ...". No level is filtered out, so Verbose lines print too.
            System.Console.WriteLine($"log {level} {tag}: {message}");
        }
    }
}

namespace AlsaNix.Services.LocationServices
{
    public interface IPlatformLocationTracking
    {
        Task<bool> StartBackgroundTrackingAsync();
        Task<bool> StartForegroundTrackingAsync();
        bool StopBackgroundTracking();
        bool StopForegroundTracking();
    }
}

namespace AlsaNix.Models.Notification
{
    public interface ISanitisedMessage
    {
        string Title { get; }
        string Message { get; }
        string AsJson { get; }
    }
}

namespace AlsaNix.Services.Notifications
{
    using AlsaNix.Models.Notification;

    /// <summary>
    /// Title and Message travel next to the full SanitisedMessage, so a handler can show text
    /// without casting; the example casts SanitisedMessage to reach platform fields.
    /// </summary>
    public class NotificationEventArgs : System.EventArgs
    {
        public NotificationEventArgs(string title, string message, ISanitisedMessage sanitisedMessage)
        {
            Title = title;
            Message = message;
            SanitisedMessage = sanitisedMessage;
        }

        public string Title { get; }
        public string Message { get; }
        public ISanitisedMessage SanitisedMessage { get; }
    }

    public interface INotificationManager
    {
        event System.EventHandler<NotificationEventArgs> NotificationReceived;
        int ScheduleNotification(string title, string message, ISanitisedMessage sanitisedMessage);
        /// <summary>
        /// PubNubManager calls this with the message's own Title and Message as the first two
        /// arguments.
        /// </summary>
        void ReceiveNotification(string title, string message, ISanitisedMessage sanitisedMessage);
    }
}
