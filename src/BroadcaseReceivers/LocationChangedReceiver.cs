/*
 * Handles broadcasts for one custom action that carry fused location results. It reduces each
 * batch to a single Xamarin.Essentials location with course and accuracy, logs it, and hands it to
 * the driver service client to upload with the battery state. Intents that are null, have another
 * action or hold no usable location are logged and dropped, and failures are reported to App
 * Center Crashes.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Tasks;
using Android.OS;
using Android.Runtime;

using AlsaNix.Services.Comms.Authentication;
using AlsaNix.Services.Logging;
using AlsaNix.Services.LocationServices;

using Microsoft.AppCenter.Crashes;

using Xamarin.Forms;

namespace AlsaNix.Droid.BroadcaseReceivers
{
    /// <summary>
    /// https://developer.android.com/training/location/receive-location-updates
    /// </summary>
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { "AlsaNix.Droid.BroadcaseReceivers.BORG" }, Priority = 500)]
    public class LocationChangedReceiver : BroadcastReceiver
    {
        private static readonly string TAG = typeof(LocationChangedReceiver).FullName;

        // Must match the IntentFilter action above and the action set on the intent that location
        // updates are delivered to; otherwise every broadcast falls into the "ignored" branch.
        public const String Action = "AlsaNix.Droid.BroadcaseReceivers.BORG";


        public override void OnReceive(Context context, Intent intent)
        {
            Android.Util.Log.WriteLine(Android.Util.LogPriority.Debug, TAG, "LocationChangedReceiver OnReceive");

            var cont = MainActivity.GetAndroidContainer();
            var logger = cont.GetInstance<ISimpleLogger>();
            var svc = cont.GetInstance<AlsaNix.Services.Comms.DriverServiceClient>();


            if (intent != null)
            {
                if (intent.Action == LocationChangedReceiver.Action)
                {
                    try
                    {
                            // ExtractResult returns null when the intent carries no location
                            // result, so such broadcasts produce no upload.
                            Android.Gms.Location.LocationResult result = Android.Gms.Location.LocationResult.ExtractResult(intent);
                        if (result != null)
                        {

                            Xamarin.Essentials.Location loc = null;
                            // Only the first entry of a batch is sent; LastLocation is used only
                            // when the batch list is empty.
                            if (result.Locations.Count != 0)
                            {
                                loc = new Xamarin.Essentials.Location(result.Locations[0].Latitude, result.Locations[0].Longitude);
                                // The Android bearing becomes the Essentials course, and the
                                // accuracy carries over unchanged.
                                loc.Course = result.Locations[0].Bearing;
                                loc.Accuracy = result.Locations[0].Accuracy;
                            }
                            else if (result.LastLocation != null)
                            {
                                loc = new Xamarin.Essentials.Location(result.LastLocation.Latitude, result.LastLocation.Longitude);
                                loc.Course = result.LastLocation.Bearing;
                                loc.Accuracy = result.LastLocation.Accuracy;
                            }

                            if (loc != null)
                            {
                                // The "0.###" format keeps at most three decimals and drops
                                // trailing zeros, e.g. 53.34987 is logged as "53.35".
                                logger.Log("LCR(FG) lat/long:" + loc.Latitude.ToString("0.###") + ", " + loc.Longitude.ToString("0.###"), "ForegroundLocationService", LogLevel.Debug);
                                // The returned task is not awaited, so OnReceive returns at once,
                                // and the catch below sees only exceptions thrown before the
                                // call's first await.
                                svc.SetLocationAndBatteryAsync(loc);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Log("LCR(FG) exception:" + ex.Message, "LocationChangedReceiver", LogLevel.Error);
                        // Besides the local log, the exception is also sent to App Center as a
                        // handled error.
                        Crashes.TrackError(ex);
                    }
                }
                else
                {
                    logger.Log("LCR(FG) ignored:" + intent.Action, "LocationChangedReceiver", LogLevel.Verbose);
                }
            }
            else
            {
                logger.Log("LCR(FG) null intent!", "LocationChangedReceiver", LogLevel.Debug);
            }
        }
    }
}
