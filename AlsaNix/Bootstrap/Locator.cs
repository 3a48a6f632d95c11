/*
 * Builds one SimpleInjector container for the app. The platform-specific services arrive as
 * ready-made instances through the constructor. The shared services are registered as singletons,
 * and App is registered with the default transient lifestyle. Because App takes
 * INotificationManager and PubNubManager, resolving it also creates the single PubNubManager. That
 * manager in turn needs the payload factory, the notification manager and the logger registered
 * here.
 */
using AlsaNix.Services;
using AlsaNix.Services.Comms;
using AlsaNix.Services.Comms.Authentication;
using AlsaNix.Services.LocationServices;
using AlsaNix.Services.Logging;
using AlsaNix.Services.Notifications;
using AlsaNix.Services.PubNub;
using FunctionZero.MvvmZero;
using SimpleInjector;

namespace AlsaNix.Bootstrap
{
    /// <summary>
    /// HasNotificationStatus says whether IsNotificationAllowed carries a real answer;
    /// App.SetStartData shows "unknown" when it is false and ignores the second value.
    /// </summary>
    public record AppStartData(bool HasNotificationStatus, bool IsNotificationAllowed);

    /// <summary>
    /// Builds the container from the platform services handed in and the shared services.
    /// </summary>
    public class Locator
    {
        public Container TheContainer { get; } = new Container();

        public Locator(IPlatformPinImageFactory pinImageFactory, IImageService imageService, INotificationManager notificationManager, IPlatformLocationTracking locationTracking, IPubnubPayloadFactory pubnubPayloadFactory, IPlatformSettings platformSettings)
        {
            var container = TheContainer;
            // Verifying would construct every registration, App included, ahead of its use.
            container.Options.EnableAutoVerification = false;
            container.RegisterInstance(pinImageFactory);
            container.RegisterInstance(imageService);
            container.RegisterInstance(notificationManager);
            container.RegisterInstance(locationTracking);
            container.RegisterInstance(pubnubPayloadFactory);
            container.RegisterInstance(platformSettings);
            container.RegisterSingleton<ISimpleLogger, SimpleLogger>();
            container.RegisterSingleton<IAlertService, AlertService>();
            container.RegisterSingleton<RestService>();
            container.RegisterSingleton<AuthenticationServiceClient>();
            container.RegisterSingleton<DriverServiceClient>();
            container.RegisterSingleton<PubNubManager>();
            // The page service creates pages through container.GetInstance, so it can only build
            // what this container is able to resolve.
            container.RegisterSingleton<IPageServiceZero>(() => new PageServiceZero(container.GetInstance));
            container.Register<App>();
        }
    }
}
