/*
 * Checks what the user sees from start: the title bar with the address, the flyout pages, the
 * control bar a tap reveals, the web view's default site, and options that survive a restart. The
 * config test writes options to storage and reboots, so its finally block replaces them with new
 * defaults and saves them, keeping the values it typed away from later tests.
 */
using MauiPlus;
using Xunit;

namespace MauiWebApi.Tests;

public class StartTests
{
    [Fact]
    public void BootShowsHomeWithAddressThenEachFlyoutPage()
    {
        On.Go("MainPage");
        On.Phone.Command("tap");
        // The tap is what brings the address into the title; On.TitleAddress is the first address
        // taken at boot.
        Assert.StartsWith($"== {On.TitleAddress}:5000 | Home (MainPage)", On.Screen);

        // The address poll sets the footer on the main thread.
        var home = On.Phone.Run(() => (BasePage)On.Phone.Shell.CurrentPage);
        var polled = new List<bool>();
        // IsDispatchRequired is false only on the main thread, so each recorded true means the
        // footer was set there, and the single expected entry shows it was set once with the
        // footer text.
        home.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(home.MyIP) && home.MyIP.Contains("© Rennono")) polled.Add(!On.Phone.IsDispatchRequired); };
        On.Phone.Run(() => { App.IPAddresses = [System.Net.IPAddress.Loopback]; home.StartMyIPTask(); });
        On.Eventually(() => polled.Count > 0);
        Assert.Equal([true], polled);
        foreach (var page in new[] { "DispalyPage", "PlayerPage", "WebViewPage", "ConfigPage" })
        {
            On.Go(page);
            Assert.Contains($"({page})", On.Screen);
        }
    }

    [Fact]
    public void ATapOnTheScreenShowsTheTitleAndControlBarForFiveSeconds()
    {
        On.Go("PlayerPage");
        On.Eventually(() => On.Screen.StartsWith("== Player (PlayerPage)\n"));
        // Before a tap the control bar is hidden, so its buttons are not on the screen.
        Assert.Equal("not on this screen\n", On.Phone.Command("tap Skip"));
        On.Phone.Command("tap");
        var screen = On.Screen;
        Assert.StartsWith($"== {On.TitleAddress}:5000 | Player (PlayerPage)\n", screen);
        Assert.Contains("button: Pause\nbutton: Resume\nbutton: Stop\nbutton: Skip\nbutton: Mute\n", screen);
        // The bar then hides by itself; Eventually waits up to ten seconds for the title to lose
        // the address and the buttons to go.
        On.Eventually(() => On.Screen is var after && after.StartsWith("== Player (PlayerPage)\n") && !after.Contains("button:"));
    }

    [Fact]
    public void WebViewPageShowsTheDefaultSite()
    {
        On.Go("WebViewPage");
        On.Shows("web: https://" + new NorneZaConfig().GetUrl("Default"));
    }

    [Fact]
    public void ConfigSavedOnConfigPageIsReadAtTheNextStart()
    {
        try
        {
            On.Go("ConfigPage");
            On.Phone.Command("type RennonoID 127.0.0.1");
            On.Phone.Command("type CurrencyChar $");
            On.Phone.Command("type PhotoUrl http://127.0.0.1:9/photos");
            On.Phone.Command("set QuantityMerger on");
            On.Phone.Command("set DispatchKeyEvent on");
            // The blank line between the two URLs is dropped, as the editor shows after the
            // restart.
            On.Phone.Command(@"type PlayList http://127.0.0.1/a.mp4\n\nhttp://127.0.0.1/b.mp4");
            On.Phone.Command("tap Save");
            On.Boot();
            On.Go("ConfigPage");
            On.Shows("entry RennonoID: 127.0.0.1\n");
            On.Shows("entry CurrencyChar: $\n");
            On.Shows("entry PhotoUrl: http://127.0.0.1:9/photos\n");
            On.Shows("switch QuantityMerger: on\nlabel: DispatchKeyEvent\nswitch DispatchKeyEvent: on\n");
            On.Shows("editor PlayList: http://127.0.0.1/a.mp4\nhttp://127.0.0.1/b.mp4\n");
            Assert.True(AndroidBroadcastReceiver.DispatchKeyEvent);

            On.Phone.Command("set DispatchKeyEvent off");
            On.Phone.Command("type PlayList ");
            On.Phone.Command("tap Save");
            On.Boot();
            Assert.False(AndroidBroadcastReceiver.DispatchKeyEvent);
            Assert.Empty(On.NativeApi.Option.PlayList);
        }
        finally
        {
            On.NativeApi.Option = new();
            On.NativeApi.Save();
        }
    }
}
