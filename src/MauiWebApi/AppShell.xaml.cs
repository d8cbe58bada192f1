using MauiWebApi.Models;
using MauiWebApi.Models.RennonoMP;
using MauiWebApi.Services;
using MauiPlus;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using System.Net;
using System.Net.Http.Json;

namespace MauiWebApi;

public partial class AppShell : Shell
{
    private string aar = "RennonoDSP";

    public string AppTitle
    {
        get => aar;
        set
        {
            if (string.Equals(aar, value, StringComparison.Ordinal))
                return;
            aar = value;
            OnPropertyChanged("AppTitle");
        }
    }

    private string aas = "Home";

    public string PageHomeTitle
    {
        get => aas;
        set
        {
            if (string.Equals(aas, value, StringComparison.Ordinal))
                return;
            aas = value;
            OnPropertyChanged("PageHomeTitle");
        }
    }


    private bool aat;

    public bool NavBarIsVisible
    {
        get => aat;
        set
        {
            if (aat == value)
                return;
            aat = value;
            OnPropertyChanged("NavBarIsVisible");
        }
    }


    private readonly HttpClient client = new HttpClient();

    private string BaseUrl = "https://products.example/";

    private string aau;

    public string Token
    {
        get => aau;
        set
        {
            if (string.Equals(aau, value, StringComparison.Ordinal))
                return;
            aau = value;
            OnPropertyChanged("Token");
        }
    }


    private DisplayService aap;

    public DisplayService _displayService
    {
        [return: System.Diagnostics.CodeAnalysis.NotNull]
        get => aap;
        set
        {
            if (Equals(aap, value))
                return;
            aap = value;
            OnPropertyChanged("_displayService");
        }
    }


    private NativeApi aaq;

    public NativeApi NativeApi
    {
        [return: System.Diagnostics.CodeAnalysis.NotNull]
        get => aaq;
        set
        {
            if (Equals(aaq, value))
                return;
            aaq = value;
            OnPropertyChanged("NativeApi");
        }
    }

    public AppShell()
    {
        InitializeComponent();
        AppTitle = App.IPAddresses[0] + ":5000";
        NavBarIsVisible = false;
        _displayService = MauiProgram.Services.GetRequiredService<DisplayService>();
        NativeApi = MauiProgram.Services.GetRequiredService<NativeApi>();
        BindingContext = this;

        Routing.RegisterRoute(nameof(MainPage), typeof(MainPage));
        Routing.RegisterRoute(nameof(DispalyPage), typeof(DispalyPage));
        Routing.RegisterRoute(nameof(PlayerPage), typeof(PlayerPage));
        Routing.RegisterRoute(nameof(WebViewPage), typeof(WebViewPage));
        Routing.RegisterRoute(nameof(ConfigPage), typeof(ConfigPage));
        _displayService.NavigateTo += OnNavigateTo;
        _displayService.OnBroadcastReceived += OnBroadcastReceived;
        AndroidBroadcastReceiver.OnBroadcastReceived += OnBroadcastReceived;
        AndroidBroadcastReceiver.DispatchKeyEvent = NativeApi.Option.DispatchKeyEvent;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        if (_displayService != null)
        {
            _displayService.NavigateTo -= OnNavigateTo;
            _displayService.OnBroadcastReceived -= OnBroadcastReceived;
        }
        // The Android receiver's event is static, so the handler must be removed here or it keeps
        // this shell alive.
        AndroidBroadcastReceiver.OnBroadcastReceived -= OnBroadcastReceived;
    }

    private string? _currentPagePath;

    private void OnNavigateTo(string page)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Repeated commands for the page already shown are ignored to avoid reloading it; the
            // check and update run on the main thread so concurrent commands see a consistent
            // value.
            if (_currentPagePath == page)
            {
                Console.WriteLine($"Navigation skipped: Already on page {page}");
                return;
            }

            _currentPagePath = page;
            await Current.GoToAsync($"///{page}");
        });
    }

    private async void OnBroadcastReceived(string value)
    {
        if (string.IsNullOrEmpty(value)) return;

        // Scanners can pad the payload with NUL characters; they are stripped so the Wi-Fi check
        // and the product URL see only the scanned text.
        value = value.Replace("\0", string.Empty);
        // verificar si es conexion
        WifiConnectionResult rp = await WifiManager.HandleScannedCode(value);

        // A code that Wi-Fi handling accepts is never looked up as a product; only the resulting
        // IP address is passed on as a command.
        if (rp.Result)
        {
            await _displayService.SetCommand((rp.IPAddress, EnumCommand.IpAddress));
            return;
        }

        // Without a configured RennonoID there is no service to ask, so the scan is dropped
        // silently.
        if (String.IsNullOrWhiteSpace(NativeApi.Option.RennonoID))
            return;
        try
        {
            string RennonoID = NativeApi.Option.RennonoID.Replace("/", "%2F");
            if (RennonoID.Contains('.'))
                BaseUrl = $"http://{RennonoID}:5001/api/getProduct/local";
            else
                BaseUrl = $"https://products.example/api/getProduct/{RennonoID}";


            // The token is fetched once and then reused; the base URL itself serves as the token
            // endpoint.
            if (this.Token == null)
                await GetApiTokenAsync(RennonoID);

            ResponseProduct? response;
            try
            {
                response = await client.GetFromJsonAsync<ResponseProduct>($"{BaseUrl}/{this.Token}/{value}");
                // The service can answer with a fresh token instead of the product; the token is
                // stored and the same request is repeated once with it.
                if (response?.Message == "new token")
                {
                    Token = response.Token.ToString();
                    response = await client.GetFromJsonAsync<ResponseProduct>($"{BaseUrl}/{this.Token}/{value}");
                }
            }
            catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                Console.WriteLine("Product not found (404).");
                var res = new Product() { Name = "No se encontró el producto" };
                await _displayService.SetProduct(res);
                return;
            }

            // Only the first item is shown, even when several match. The price is prefixed with
            // the configured currency character and has two decimals, e.g. "$ 1,234.50".
            if (response != null && response.Items != null && response.Items.Count > 0)
            {
                var ls = response.Items.First();
                var res = new Product() { Name = ls.ProductName, Price = $"{NativeApi.Option.CurrencyChar} {ls.UnitPrice:n2}" };
                // A new Product has no Url yet, so the photo address is built as PhotoUrl + "/" +
                // barcode + ".jpg" whenever PhotoUrl is set.
                if (string.IsNullOrWhiteSpace(res.Url))
                    if (!string.IsNullOrWhiteSpace(NativeApi.Option.PhotoUrl))
                        res.Url = NativeApi.Option.PhotoUrl + "/" + ls.BarCode + ".jpg";
                await _displayService.SetProduct(res);
            }
            else
            {
                var res = new Product() { Name = "No se encontró el producto" };
                await _displayService.SetProduct(res);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error: " + ex.Message);
            var res = new Product() { Name = "No se encontró el producto" };
            await _displayService.SetProduct(res);
        }

    }


    private async Task GetApiTokenAsync(string rennonoID)
    {
        ResponseToken? response = await client.GetFromJsonAsync<ResponseToken>(BaseUrl);
        if (response != null)
        {
            if (!String.IsNullOrEmpty(response.Token.ToString()))
            {
                this.Token = response.Token.ToString();
            }
        }
    }
}
