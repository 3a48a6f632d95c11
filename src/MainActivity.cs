/*
 * Android launcher activity that starts the Xamarin.Forms app, wires up its plugins and passes
 * Firebase notification data to the shared app. OnCreate turns on the experimental Forms features,
 * runs each library's Init and loads the App view model with start data taken from the
 * FirebaseService status. All services come from one static SimpleInjector container that
 * GetAndroidContainer builds on first use. Notification payloads arrive as intent extras, both at
 * launch and through OnNewIntent, and are handed to INotificationManager. The back button asks
 * before leaving the root page and is ignored while a modal page is showing.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using AlsaNix.Bootstrap;
using AlsaNix.Droid.PlatformImplementations;
using AlsaNix.Droid.PlatformModels;
using AlsaNix.Droid.PlatformServices.Firebase;
using AlsaNix.Models.Notification;
using AlsaNix.Services;
using AlsaNix.Services.Logging;
using AlsaNix.Services.LocationServices;
using AlsaNix.Services.Notifications;
using FFImageLoading.Forms.Platform;
using FunctionZero.MvvmZero;
using Newtonsoft.Json;
using SimpleInjector;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PlatformServices = AlsaNix.Services;


namespace AlsaNix.Droid
{
    /// <summary>
    /// SingleTop sends notification taps that arrive while this activity is on top to OnNewIntent
    /// instead of creating a new instance, and the listed configuration changes are handled without
    /// recreating the activity.
    /// </summary>
    [Activity(Label = "@string/ApplicationName", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Set in OnCreate, so it holds the most recently created instance.
        /// </summary>
        public static MainActivity TheActivity { get; private set; }
        /// <summary>
        /// Built once and shared by every caller in the process, including the static
        /// TestNotification.
        /// </summary>
        private static Container _containerInstance;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Forms feature flags must be set before Forms.Init runs below, or those experimental
            // controls stay disabled.
            Forms.SetFlags(new string[]
            {
                "Expander_Experimental", 
                "SwipeView_Experimental", 
                "AppTheme_Experimental", 
                "Shapes_Experimental", 
                "CollectionView_Experimental", 
                "CarouselView_Experimental", 
                "RadioButton_Experimental"
            });

            TheActivity = this;

            // These layouts are assigned before base.OnCreate so that the base activity uses them
            // for its tabs and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.toolbar;
            base.OnCreate(savedInstanceState);

            // Essentials must be initialised before its APIs are used and before permission
            // results are forwarded to it in OnRequestPermissionsResult.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            FormsMaterial.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);
            CachedImageRenderer.Init(true);
            CachedImageRenderer.InitImageViewHandler();


            //  Prepare the notificitions handling
            var firebaseService = new FirebaseService(this);

            // The service is optional, so if none is registered the custom window flags are simply
            // skipped.
            IPageRenderControlService? pageRenderControlService = DependencyService.Get<IPageRenderControlService>();
            pageRenderControlService?.SetCustomWindowFlags();


            //  Launch the application with what we now know about the initial start conditions.
            LoadApplication(GetAndroidContainer().GetInstance<IPageServiceZero>().MakeViewModel<App>().SetStartData(new AppStartData(firebaseService.Status.hasNotificationStatus, firebaseService.Status.isNotificationAllowed)));
            // The app has already been given the notification status from Firebase. Firebase
            // registration starts only when notifications are allowed, and the launching intent is
            // processed after the app is loaded.
            if (firebaseService.Status.isNotificationAllowed)
            {
                firebaseService.Init();
            }

            //  make sure we deal with any intent usage
            CreateNotificationFromIntent(this.Intent);
        }

        protected override void OnStart()
        {
            base.OnStart();
        }




        /// <summary>
        /// The first call builds the Locator from the Android implementations and keeps its
        /// container. Later calls return that same instance.
        /// </summary>
        public static Container GetAndroidContainer()
        {
            if (_containerInstance == null)
            {
                //  Build the container
                _containerInstance = new Locator(new PlatformPinImageFactory(), new AndroidImageService(), new AndroidNotificationManager(), new AndroidLocationTracking(), new AndroidPubnubPayloadFactory(), new AndroidPlatformSettings()).TheContainer;
            }

            return _containerInstance;
        }





        //  INTENT & NOTIFICATIONS

        protected override void OnNewIntent(Intent intent)
        {
            // Taps on notifications while this SingleTop activity exists arrive here and go
            // through the same path as the launch intent.
            CreateNotificationFromIntent(intent);
        }


        /// <summary>
        /// Deals with a Device notification relating to a Firebase Cloud Message
        /// </summary>
        /// <param name="intent"></param>
        private void CreateNotificationFromIntent(Intent intent)
        {
            const string LOG = nameof(CreateNotificationFromIntent);

            ISimpleLogger theLogger = GetAndroidContainer().GetInstance<ISimpleLogger>();

            theLogger.Log($"BEGIN", LOG);
            // When an intent has no extras, the call only logs and no notification is forwarded.
            if (intent?.Extras != null)
            {
                theLogger.Log($"Has Extras", LOG);

                var title = intent.Extras.GetString("title");
                var messageBody = intent.Extras.GetString("message");
                theLogger.Log($"title '{title}'", LOG);
                theLogger.Log($"message '{messageBody}'", LOG);

                //  turn this back into the plain message "data" element, a Dictionary<string,string>
                var data = intent.Extras.GetString("data");
                theLogger.Log($"data '{data}'", LOG);
                // The "data" extra is a JSON object of string pairs, for example {"id":"7"}
                // becomes one entry id→7. A missing extra gives an empty dictionary, so the
                // sanitised notification always receives one.
                var dataSet = data == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(data);

                //  turn the plain data Dictionary into something more useful.
                //  It's a Sanitised message.
                AndroidSanitisedNotification sanitisedMessage = new AndroidSanitisedNotification(dataSet);

                //  notify any viewmodels
                GetAndroidContainer().GetInstance<INotificationManager>().ReceiveNotification(title, messageBody, sanitisedMessage);
            }
            else
            {
                theLogger.Log($"Null intent!", LOG);
            }

            theLogger.Log($"END", LOG);
        }


        /// <summary>
        /// Forwarding to Essentials lets its awaited permission requests complete before the base
        /// handler runs.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }






        /// <summary>
        /// Schedules a local notification with no data dictionary, using the shared container from
        /// outside the activity.
        /// </summary>
        internal static void TestNotification(string title, string message)
        {
            var cont = GetAndroidContainer();
            var notificationManager = cont.GetInstance<INotificationManager>();
            notificationManager.ScheduleNotification(title, message, null);

        }

        /// <summary>
        /// Enforce that no method on any non-curent page of the Navigation Stack is fired
        /// Shoyuld have added the [CallerMemberName]) to the code in the page, but, meh
        /// <see cref="AlsaNix.BusinessLogic.ViewModels.BaseViewModel.LockThreadAsync(object, string)"/>
        /// </summary>
        public override async void OnBackPressed()
        {
            // OnBackPressed is async void so it can await the alert, and Android sees the back
            // press as handled as soon as the first await yields.
            INavigation? nav = Xamarin.Forms.Application.Current.MainPage.Navigation;
            bool doNothing = false;
            if (nav == null)
            {
                //  no idea
                doNothing = true;
            }
            else
            {
                //  if (we are at the start) and (nothing is modal)
                //      Proper exit
                if (nav.ModalStack.Count == 0 && nav.NavigationStack.Count == 1)
                {
                    // Root page with no modal counts as an attempt to leave the app, so a
                    // confirmation is shown.
                    doNothing = true;
                }
            }

            // Despite its name, doNothing means the exit confirmation is shown. It is true both
            // for the root page and when no navigation is available.
            if (doNothing)
            {
                var alertService = GetAndroidContainer().GetInstance<IAlertService>();
                var sure = await alertService.DisplayAlertAsync("ATTENTION", "Exit the application?", "Yes", "No");
                if (!sure)
                {
                    return;
                }
                // Moving the task to the background keeps the app's state instead of finishing the
                // activity.
                this.MoveTaskToBack(false);
            }
            else
            {
                {
                    // While a modal page is open the back press is ignored, so modal pages must
                    // dismiss themselves.
                    if (nav.ModalStack.Count == 0)
                    {
                        //  not moal so we can do BackPress()
                        base.OnBackPressed();
                    }
                }
            }
        }

    }
}
