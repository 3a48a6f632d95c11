/*
 * Plays each job by starting the Example program as its own dotnet process, feeding it a script of
 * commands on standard input and asserting on everything it prints. Run is the only path into the
 * program, and any output containing "error:" fails the test there. Tests that care about order
 * cut the output at the echoed "> command" lines and check each piece separately. Two tests also
 * use SkiaSharp to write or read image files that the program resizes or draws into.
 */
using SkiaSharp;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Each job played on the example phone, a fresh app process a test, as a user types it.
/// </summary>
public class JobTests
{
    private static string Run(params string[] commands)
    {
        // Example.dll has to sit in the test's own output folder, because it is run from there.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        using var process = Process.Start(start);
        // The trailing newline ends the last command too. Closing input then tells the program
        // that the script is over, so it can exit.
        process.StandardInput.Write(string.Join("\n", commands) + "\n");
        process.StandardInput.Close();
        // All output is read before WaitForExit, so a full output pipe cannot leave both processes
        // waiting on each other.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // This assertion throws DoesNotContainException, and the unknown-pin test relies on
        // exactly that.
        Assert.DoesNotContain("error:", output);
        return output;
    }

    [Fact]
    public void LaunchShowsTheNotificationStateAndSetsFirebaseUpOnlyWhenAllowed()
    {
        // Covers three cases: the default phone registers for pushes, disabled notifications skip
        // the registration, and missing Play services leave the status unknown.
        var allowed = Run("launch");
        Assert.Contains("screen: 'AlsaNix' Notifications are on; pages 1, modal 0; window LayoutNoLimits", allowed);
        Assert.Contains("push token registered", allowed);
        var disabled = Run("notifications-enabled no", "launch");
        Assert.Contains("Notifications are off", disabled);
        Assert.DoesNotContain("push token registered", disabled);
        Assert.Contains("Notification status unknown", Run("playservices no", "launch"));
    }

    [Fact]
    public void PushesToAStoppedAppBecomeNotificationsThatOpenTheAppWithTheirOwnMessage()
    {
        // The third push has no "msg", so it makes no notification 2. Tapping notification 1 and
        // then 0 opens the app once with each notification's own title and message.
        var output = Run("push {\"title\":\"T1\",\"msg\":\"M1\"}", "push {\"title\":\"T2\",\"msg\":\"M2\"}", "push {\"title\":\"silent\"}", "tap 1", "tap 0");
        Assert.Contains("notification 0 on 'Urgent': T1 / M1", output);
        Assert.DoesNotContain("notification 2", output);
        Assert.Contains("app received: 'T2' / 'M2' local=True magic=True", output);
        Assert.Contains("app received: 'T1' / 'M1' local=True magic=True", output);
        Assert.Contains("alert 'T1': M1 [|OK]", output);
    }

    [Fact]
    public void PushesToTheAppOnScreenShowAnAlert()
    {
        // With the app launched, the pushed title and body ("Hi" / "There") become an alert. An
        // empty push reaches the app with empty text and no flags. A push whose only data is "a"
        // is listed and shown with its raw JSON as the text.
        var output = Run("launch", "push {\"k\":\"v\"} Hi There", "push {\"title\":\"Bus\",\"msg\":\"Late\"}", "push {}", "push {\"a\":\"HammerCat\"}", "notifications", "tap 0");
        Assert.Contains("alert 'Hi': There [|OK]", output);
        Assert.Contains("alert 'Bus': Late [|OK]", output);
        Assert.Contains("app received: '' / '' local=False magic=False data={}", output);
        Assert.Contains("notification 0: HammerCat / {\"a\":\"HammerCat\"}", output);
        Assert.Contains("alert 'HammerCat': {\"a\":\"HammerCat\"}", output);
    }

    [Fact]
    public void ANewTokenReplacesTheRegisteredOne()
    {
        // Only the latest token ("second") may reach the PubNub registration.
        var output = Run("token first", "token second", "pubnub");
        Assert.Contains("pubnub push: alsanix GCM second", output);
        Assert.DoesNotContain("GCM first", output);
    }

    [Fact]
    public void APubNubMessageIsShown()
    {
        Assert.Contains("alert 'Bus': Arriving", Run("launch", "publish {\"pn_gcm\":{\"data\":{\"title\":\"Bus\",\"msg\":\"Arriving\",\"orderid\":\"7\"}}}"));
    }

    [Fact]
    public void BackAsksAtTheStartPopsAPushedPageAndIsIgnoredUnderAModal()
    {
        // Answering "no" must keep the app in front, and only the later "yes" moves the task back.
        // The output is split at the echoed "> answer yes" to check this order.
        var start = Run("launch", "back", "answer no", "back", "answer yes");
        Assert.Contains("alert 'ATTENTION': Exit the application? [Yes|No]", start);
        Assert.DoesNotContain("task moved to back", start.Substring(0, start.IndexOf("> answer yes")));
        Assert.Contains("task moved to back", start.Substring(start.IndexOf("> answer yes")));
        var pushed = Run("launch", "open normal", "back");
        // Back pops the pushed page, so the count returns to one page.
        Assert.Contains("screen: 'AlsaNix' Notifications are on; pages 1, modal 0", pushed.Substring(pushed.IndexOf("> back")));
        var modal = Run("launch", "open modal", "back");
        // Under a modal, back asks nothing and leaves the modal in place.
        Assert.DoesNotContain("alert", modal);
        Assert.Contains("pages 1, modal 1", modal.Substring(modal.IndexOf("> back")));
    }

    [Fact]
    public void ADriverWithPermissionIsTrackedAfterBootAndFixesReachTheBackEnd()
    {
        // Each fix is latitude, longitude, bearing and accuracy. The backend gets the bearing as
        // Course, along with the battery level set earlier (55).
        var output = Run("driver yes", "grant ACCESS_BACKGROUND_LOCATION", "battery 55", "boot", "fix 53.35 -6.26 90 12", "fix 53.36 -6.27 45 8", "broadcast OTHER LocationChangedReceiver");
        Assert.Contains("backend: location {\"Latitude\":53.35,\"Longitude\":-6.26,\"Course\":90.0,\"Accuracy\":12.0,\"Battery\":55}", output);
        Assert.Contains("backend: location {\"Latitude\":53.36,\"Longitude\":-6.27,\"Course\":45.0,\"Accuracy\":8.0,\"Battery\":55}", output);
        // A broadcast with an action this receiver does not handle is only logged as ignored.
        Assert.Contains("LCR(FG) ignored:OTHER", output);
        // Phone prints "returned" only when a receiver neither went async nor left an activity or
        // service alive. Its absence shows that boot left tracking running.
        Assert.DoesNotContain("BootReceiver returned", output);
    }

    [Fact]
    public void BootWithoutADriverOrThePermissionForTheSdkStartsNoTracking()
    {
        Assert.Contains("no driver signed in", Run("grant ACCESS_BACKGROUND_LOCATION", "boot"));
        // On the default SDK 33, fine location alone is not enough. With "sdk 28" below, it
        // suffices and leads to setting up background tracking.
        Assert.Contains("permission denied", Run("driver yes", "grant ACCESS_FINE_LOCATION", "boot"));
        Assert.Contains("set up background tracking", Run("driver yes", "sdk 28", "grant ACCESS_FINE_LOCATION", "boot"));
        // Without any location grant, a fix after boot never reaches the backend.
        Assert.DoesNotContain("backend: location", Run("driver yes", "boot", "fix 1 2"));
        Assert.Contains("BootReceiver failed: Google Play services are missing", Run("driver yes", "grant ACCESS_BACKGROUND_LOCATION", "playservices no", "boot"));
    }

    [Fact]
    public void TrackingStartsOneForegroundServiceAndStopsBothKinds()
    {
        // Starting the foreground tracking twice must still create only one service and one
        // location request. After both kinds are stopped, "fix 3 4" must not reach the backend.
        var output = Run("grant ACCESS_BACKGROUND_LOCATION", "track start-foreground", "track start-foreground", "fix 1 2", "track stop-foreground", "track start-background", "track stop-background", "fix 3 4");
        Assert.Contains("track start-foreground: True; location requests 1; services running [ForegroundLocationService]", output);
        // Phone prints "service started" only when it creates a service, so a second start of the
        // same type adds no match.
        Assert.Single(Regex.Matches(output, "service started"));
        Assert.Contains("backend: location {\"Latitude\":1.0", output);
        Assert.Contains("track stop-foreground: True; location requests 0; services running []", output);
        Assert.Contains("track stop-background: True; location requests 0", output);
        Assert.DoesNotContain("\"Latitude\":3.0", output);
    }

    [Fact]
    public void PlatformSettingsReadThePowerManagerAndOpenSettings()
    {
        // The flag reads False until "ignore-optimisation yes" and True after it. The settings
        // screens are intents without a component, so Phone prints their action and data.
        var output = Run("battery-optimisation", "ignore-optimisation yes", "battery-optimisation", "battery-settings", "app-settings");
        Assert.Contains("ignoring battery optimisations: False", output);
        Assert.Contains("ignoring battery optimisations: True", output);
        Assert.Contains("activity started: android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS", output);
        Assert.Contains("activity started: android.settings.APPLICATION_DETAILS_SETTINGS package:com.IxriLia.app", output);
    }

    [Fact]
    public void AnImageIsScaledToFitAndRewrittenAsJpeg()
    {
        // A 400x300 PNG fitted into 100x100 scales by min(100/400, 100/300) = 0.25, giving 100x75.
        // The file is then rewritten in place as JPEG.
        var path = Path.GetTempFileName();
        using (var bitmap = new SKBitmap(400, 300))
        using (var file = File.Create(path))
        {
            bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        }
        Assert.Contains("resized: True, now 100x75", Run($"resize {path} 100 100 80"));
        Assert.Equal(SKEncodedImageFormat.Jpeg, SKCodec.Create(path).EncodedFormat);
    }

    [Fact]
    public void PinImagesComeFromTheSharedLibraryOncePerName()
    {
        // Splitting on "> pin" leaves the launch text in [0], the first pin command in [1] and the
        // second in [2].
        var output = Run("pin AlsaNix.Images.pin.png", "pin AlsaNix.Images.pin.png").Split("> pin");
        Assert.Contains("pin image 32x32, decoded", output[1]);
        Assert.Contains("pin image 32x32, from the cache", output[2]);
        // An unknown resource makes the program print "error:", so the assertion inside Run
        // throws.
        Assert.Throws<Xunit.Sdk.DoesNotContainException>(() => Run("pin Unknown.png"));
        // Two names in one command also hit the cache for the second.
        Assert.Contains("from the cache", Run("pin AlsaNix.Images.pin.png AlsaNix.Images.pin.png"));
    }

    [Fact]
    public void AnElementsPositionComesFromItsRenderer()
    {
        var output = Run("launch", "position", "position 600");
        Assert.Contains("position: {X=0, Y=0}", output);
        Assert.Contains("position: {X=0, Y=300}", output);
    }

    [Fact]
    public void ButtonsAndEntriesGetTheirNativeState()
    {
        // Gravity values are Android's bit flags. 17 is CENTER. Start/End gives 83 = LEFT 3 |
        // BOTTOM 80. End/Center gives 21 = RIGHT 5 | CENTER_VERTICAL 16. "hide" turns the
        // underline into transparent white.
        var output = Run("launch", "button Sign in", "custombutton Start End", "align End Center", "entry #FF0000", "placeholder #00FF00", "entry #FF0000 hide");
        Assert.Contains("native Button: 'Sign in' caps False, gravity 17", output);
        Assert.Contains("native Button: 'custom' caps True, gravity 83", output);
        Assert.Contains("native Button: 'custom' caps True, gravity 21", output);
        Assert.Contains("underline #FFFF0000", output);
        Assert.Contains("underline #FF00FF00", output);
        Assert.Contains("underline #00FFFFFF", output);
    }

    [Fact]
    public void MapPinsBecomeRotatedMarkers()
    {
        var output = Run("launch", "map", "mappin Van1 53.1 -6.1 Dublin", "mappin Van2 52.5 -7.0", "angle 1 45", "infowindow 1");
        // EndsWith pins down the marker order: "angle 1 45" rotates only the second pin, and
        // "infowindow 1" taps Van2. The second run checks a pin at longitude 180.
        Assert.EndsWith("marker 'Van1' at 53.1,-6.1 'Dublin' rotation 0 icon 32x32\nmarker 'Van2' at 52.5,-7 '' rotation 45 icon 32x32\n> infowindow 1\ninfo window tapped: Van2", output.Trim());
        Assert.Contains("info window tapped: Taveuni", Run("launch", "map", "mappin Taveuni -16.8 180", "infowindow 0"));
    }

    [Fact]
    public void TheHybridWebViewLoadsBackEndPagesAndBridgesScriptCalls()
    {
        // A script argument that is an object arrives as JSON, and a string arrives as plain text.
        // Once the backend is stopped, the page shows a REFRESH link back to its own address.
        var output = Run("launch", "web AppSignIn", "js Native('log', {a: 1})", "js Native('log', 'plain')", "web-close", "backend-stop", "web Payment/Realex.aspx");
        Assert.Contains("<h1>Sign in</h1>", output);
        Assert.Contains("action log: {\"a\":1}", output);
        Assert.Contains("action log: plain", output);
        Assert.DoesNotContain("after close", output);
        // The backreference \1 requires the link's href to equal the address the WebView printed.
        Assert.Matches("native WebView: (\\S+) <a href=\"\\1\">REFRESH</a>", output);
    }

    [Fact]
    public void AFullPageSlidesTheToolbarDownAndANormalOneBack()
    {
        var output = Run("launch", "open full", "open normal");
        // Opening the full page runs 140 timer ticks and slides the toolbar to offset 150. Opening
        // a normal page slides it back to 0.
        Assert.Contains("> open full\nscreen: 'full' ; pages 2, modal 0; window LayoutNoLimits; task in back False\ntimers: 140 ticks, all ended; toolbar offset 150\n", output);
        Assert.EndsWith("all ended; toolbar offset 0", output.Trim());
    }

    [Fact]
    public void AToolbarIconGetsOneCircleBeneathIt()
    {
        var path = Path.GetTempFileName();
        var output = Run("launch", $"toolbar-icon {path}", $"toolbar-icon {path}");
        // Both runs use the same file, and each must report two layers. That means the circle is
        // added once, not stacked on the earlier result.
        Assert.Equal(2, Regex.Matches(output, "toolbar icon layers 2, centre pixel #ff0078d7, corner pixel #00000000").Count);
    }
}
