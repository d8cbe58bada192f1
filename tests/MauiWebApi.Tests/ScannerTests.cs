/*
 * Drives the scanning paths on the shared phone. Scanner broadcasts and typed keys end as product
 * lookups, Wi-Fi codes join a network, and AndroidBroadcastReceiver's filtering is watched
 * directly through its OnBroadcastReceived event. The receiver's DispatchKeyEvent switch and the
 * phone's paused state are global, so the test that changes them puts them back in finally, and
 * the constructor resets the page and options before every test.
 */
using System.Text;
using Android.Content;
using MauiPlus;
using Xunit;
using static MauiWebApi.Tests.On;

namespace MauiWebApi.Tests;

public class ScannerTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before each one: RennonoID is set to
    /// the loopback host the product service listens on, and the main page is shown.
    /// </summary>
    public ScannerTests()
    {
        NativeApi.Option.RennonoID = "127.0.0.1";
        AndroidBroadcastReceiver.DispatchKeyEvent = true;
        Go("MainPage");
    }

    [Fact]
    public void BroadcastScanShowsTheProductFromTheService()
    {
        Phone.Command("intent com.sunmi.scanner.ACTION_DATA_CODE_RECEIVED data 8410000000017");
        Shows("label: Leche entera 1L\nlabel: \nlabel: € 1.15\n");
        Eventually(() => Speech.ToString().Contains("say: € 1.15"));
    }

    [Fact]
    public void KeyboardWedgeScanShowsTheProduct()
    {
        Phone.Command("keys 8410000000024");
        Shows("label: Pan de molde\nlabel: \nlabel: € 2.30\n");
    }

    [Fact]
    public void WifiCodeJoinsTheNetworkAndShowsItsAddress()
    {
        Post("command?content=sin-red&command=IpAddress");
        Shows("label: sin-red:5000\n");
        Phone.Command("intent es.app1.code key WIFI:S:Tienda;T:WPA;P:secreto;;");
        // The footer first shows the IpAddress command's content, so a change to a dotted address
        // with port 5000 shows the join has happened.
        Eventually(() => System.Text.RegularExpressions.Regex.IsMatch(Screen, @"label: \d+\.\d+\.\d+\.\d+:5000\n"));

        // On another network, a scanned code joins the one it names.
        Post("command?content=sin-red&command=IpAddress");
        Shows("label: sin-red:5000\n");
        Phone.Command("intent es.app1.code key WIFI:S:Otra;T:WPA;P:otro;;");
        Eventually(() => System.Text.RegularExpressions.Regex.IsMatch(Screen, @"label: \d+\.\d+\.\d+\.\d+:5000\n"));
        Assert.Equal("Otra", MauiWifiManager.CrossWifiManager.Current.GetNetworkInfo().Result.Data.Ssid);
    }

    static List<string> Received(Action send)
    {
        var received = new List<string>();
        Action<string> listen = received.Add;
        AndroidBroadcastReceiver.OnBroadcastReceived += listen;
        // The handler comes off in finally, so a failed send leaves no listener behind to collect
        // strings during later tests.
        try { Phone.Run(send); }
        finally { AndroidBroadcastReceiver.OnBroadcastReceived -= listen; }
        return received;
    }

    static void Send(Intent intent) => Phone.Activity.SendBroadcast(intent);

    [Fact]
    public void ExtrasAreTakenInOrderAndTrimmed()
    {
        // Traced: K1 beats D1 because key is preferred over data, D2 loses its NUL and line ends,
        // B1 beats B2 because barocode is preferred over barocodeData, B3 loses its newline, and
        // the unknown action gives nothing.
        Assert.Equal(["K1", "D2", "B1", "B3"], Received(() =>
        {
            Send(new Intent("es.app1.code").PutExtra("data", "D1").PutExtra("key", "K1"));
            Send(new Intent("es.app1.code").PutExtra("data", "D2\0\r\n"));
            Send(new Intent("scan.rcv.message").PutExtra("barocodeData", "B2"u8.ToArray()).PutExtra("barocode", "B1"u8.ToArray()));
            Send(new Intent("com.honeywell.scan.broadcast").PutExtra("barocodeData", Encoding.UTF8.GetBytes("B3\n")));
            Send(new Intent("not.a.scanner").PutExtra("data", "ignored"));
        }));
    }

    [Fact]
    public void OnlyWifiTextPassesWithDispatchKeyEventOffAndNothingWhilePaused()
    {
        AndroidBroadcastReceiver.DispatchKeyEvent = false;
        try
        {
            Assert.Equal(["WIFI:S:Tienda;T:WPA;P:x;;"], Received(() =>
            {
                Send(new Intent("es.app1.code").PutExtra("data", "8410000000017"));
                Send(new Intent("es.app1.code").PutExtra("data", "WIFI:S:Tienda;T:WPA;P:x;;"));
            }));
        }
        finally
        {
            AndroidBroadcastReceiver.DispatchKeyEvent = true;
        }
        // While paused, neither broadcasts nor typed keys reach the receiver; resume runs in
        // finally so later tests get a running phone.
        Phone.Command("pause");
        try
        {
            Assert.Empty(Received(() => Send(new Intent("es.app1.code").PutExtra("data", "8410000000017"))));
            Assert.Empty(Received(() => Phone.Command("keys 8410000000017")));
        }
        finally
        {
            Phone.Command("resume");
        }
    }

    [Fact]
    public void AnUnknownTokenIsRenewedAndTheLookupRepeated()
    {
        var shell = (AppShell)Phone.Shell;
        var stale = Guid.NewGuid().ToString();
        shell.Token = stale;
        // The product service answers an unknown token with a fresh one rather than items, so the
        // product showing at all means the lookup was sent again with the new token.
        Phone.Command("keys 8410000000048");
        Shows("label: Café molido 250g\n");
        Assert.NotEqual(stale, shell.Token);
    }

    [Fact]
    public void AnUnknownCodeShowsNotFound()
    {
        Post("command?content=Esperando&command=Text");
        Shows("label: Esperando\n");
        Phone.Command("keys 0000000000000");
        Shows("label: No se encontró el producto\n");
    }

    [Theory]
    [InlineData("WIFI:S:Tienda;T:WPA;P:secreto;;", true)]
    [InlineData("WIFI:T:WPA;P:secreto;;", false)]
    [InlineData("WIFI:S:Tienda;P:secreto;;", false)]
    [InlineData("8410000000017", false)]
    public void WifiTextNeedsSsidAndType(string text, bool isWifi)
    {
        Assert.Equal(isWifi, WifiManager.IsWifiInfo(text, out _, out _, out _));
    }
}
