/*
 * Serves as its own XAML binding context for the window title, home title, nav-bar visibility and
 * services, and registers the app's page routes. It listens for navigation requests from
 * DisplayService and handles scanned codes that come from either DisplayService or the Android
 * broadcast receiver. A scanned value is first tried as a Wi-Fi connection code, and a match is
 * forwarded to DisplayService as an IP-address command. Any other value is looked up as a product
 * over HTTP, at a URL built from the configured RennonoID and a token that is fetched lazily. The
 * result, or a not-found placeholder, is pushed to DisplayService with SetProduct.
 */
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
    /// <summary>
    /// The constructor replaces this default with the first entry of App.IPAddresses followed by
    /// ":5000".
    /// </summary>
    private string _appTitle = "RennonoDSP";

    public string AppTitle
    {
        get => _appTitle;
        set
        {
            // These setters raise PropertyChanged only when the value actually changes, using
            // ordinal string comparison.
            if (string.Equals(_appTitle, value, StringComparison.Ordinal))
                return;
            _appTitle = value;
            OnPropertyChanged(nameof(AppTitle));
        }
    }

    private string _pageHomeTitle = "Home";

    public string PageHomeTitle
    {
        get => _pageHomeTitle;
        set
        {
            if (string.Equals(_pageHomeTitle, value, StringComparison.Ordinal))
                return;
            _pageHomeTitle = value;
            OnPropertyChanged(nameof(PageHomeTitle));
        }
    }


    private bool _navBarIsVisible;

    public bool NavBarIsVisible
    {
        get => _navBarIsVisible;
        set
        {
            if (_navBarIsVisible == value)
                return;
            _navBarIsVisible = value;
            OnPropertyChanged(nameof(NavBarIsVisible));
        }
    }


    /// <summary>
    /// The token request and all product lookups share this single client.
    /// </summary>
    private readonly HttpClient client = new HttpClient();

    /// <summary>
    /// Each product scan rewrites this before use, and GetApiTokenAsync reads whatever value was
    /// set last.
    /// </summary>
    private string BaseUrl = "https://products.example/";

    /// <summary>
    /// The token stays null until GetApiTokenAsync or a "new token" reply sets it, and a null value
    /// triggers a fetch on the next scan.
    /// </summary>
    private string _token;

    public string Token
    {
        get => _token;
        set
        {
            if (string.Equals(_token, value, StringComparison.Ordinal))
                return;
            _token = value;
            OnPropertyChanged(nameof(Token));
        }
    }


    private DisplayService _displayService;

    public DisplayService DisplayService
    {
        [return: System.Diagnostics.CodeAnalysis.NotNull]
        get => _displayService;
        set
        {
            if (Equals(_displayService, value))
                return;
            _displayService = value;
            OnPropertyChanged(nameof(DisplayService));
        }
    }


    private NativeApi _nativeApi;

    public NativeApi NativeApi
    {
        [return: System.Diagnostics.CodeAnalysis.NotNull]
        get => _nativeApi;
        set
        {
            if (Equals(_nativeApi, value))
                return;
            _nativeApi = value;
            OnPropertyChanged(nameof(NativeApi));
        }
    }

    public AppShell()
    {
        InitializeComponent();
        AppTitle = App.IPAddresses[0] + ":5000";
        NavBarIsVisible = false;
        DisplayService = MauiProgram.Services.GetRequiredService<DisplayService>();
        NativeApi = MauiProgram.Services.GetRequiredService<NativeApi>();
        // This is set after the properties are initialised, so the XAML bindings resolve against
        // this shell.
        BindingContext = this;

        Routing.RegisterRoute(nameof(MainPage), typeof(MainPage));
        Routing.RegisterRoute(nameof(DispalyPage), typeof(DispalyPage));
        Routing.RegisterRoute(nameof(PlayerPage), typeof(PlayerPage));
        Routing.RegisterRoute(nameof(WebViewPage), typeof(WebViewPage));
        Routing.RegisterRoute(nameof(ConfigPage), typeof(ConfigPage));
        // The same OnBroadcastReceived handler serves both event sources, and OnDisappearing
        // detaches these subscriptions.
        DisplayService.NavigateTo += OnNavigateTo;
        DisplayService.OnBroadcastReceived += OnBroadcastReceived;
        AndroidBroadcastReceiver.OnBroadcastReceived += OnBroadcastReceived;
        AndroidBroadcastReceiver.DispatchKeyEvent = NativeApi.Option.DispatchKeyEvent;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        if (DisplayService != null)
        {
            DisplayService.NavigateTo -= OnNavigateTo;
            DisplayService.OnBroadcastReceived -= OnBroadcastReceived;
        }
        AndroidBroadcastReceiver.OnBroadcastReceived -= OnBroadcastReceived;
    }

    private string? _currentPagePath;

    private void OnNavigateTo(string page)
    {
        // Shell navigation runs on the main thread, so _currentPagePath is read and written only
        // there.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // _currentPagePath records only routes requested through this handler, and the "///"
            // prefix makes the route absolute.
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

        // Embedded NUL characters are removed before the value is used as a Wi-Fi code or as a URL
        // segment.
        value = value.Replace("\0", string.Empty);
        // verificar si es conexion
        WifiConnectionResult wifiResult = await WifiManager.HandleScannedCode(value);

        // A recognised Wi-Fi code takes precedence and is never looked up as a product.
        if (wifiResult.Result)
        {
            await DisplayService.SetCommand((wifiResult.IPAddress, EnumCommand.IpAddress));
            return;
        }

        // Without a configured RennonoID there is no service to ask, so the scan is dropped
        // silently.
        if (String.IsNullOrWhiteSpace(NativeApi.Option.RennonoID))
            return;
        try
        {
            // Escaping "/" keeps the ID a single path segment, so "a/b" becomes "a%2Fb".
            string RennonoID = NativeApi.Option.RennonoID.Replace("/", "%2F");
            // An ID containing a dot is treated as a host for a local server on port 5001, where
            // the ID is not placed in the path; otherwise the ID becomes the last path segment of
            // the remote service.
            if (RennonoID.Contains('.'))
                BaseUrl = $"http://{RennonoID}:5001/api/getProduct/local";
            else
                BaseUrl = $"https://products.example/api/getProduct/{RennonoID}";


            if (this.Token == null)
                await GetApiTokenAsync(RennonoID);

            ResponseProduct? response;
            try
            {
                // The request URL has the form BaseUrl/token/scanned-value.
                response = await client.GetFromJsonAsync<ResponseProduct>($"{BaseUrl}/{this.Token}/{value}");
                // When the server answers "new token", the stored token is replaced and the
                // request is retried once, and the second response is used as it stands.
                if (response?.Message == "new token")
                {
                    Token = response.Token.ToString();
                    response = await client.GetFromJsonAsync<ResponseProduct>($"{BaseUrl}/{this.Token}/{value}");
                }
            }
            catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 shows the not-found placeholder, and any other failure reaches the outer
                // catch, which shows the same placeholder.
                Console.WriteLine("Product not found (404).");
                var res = new Product() { Name = "No se encontró el producto" };
                await DisplayService.SetProduct(res);
                return;
            }

            if (response != null && response.Items != null && response.Items.Count > 0)
            {
                // Only the first returned item is displayed.
                var item = response.Items.First();
                // The "n2" format follows the current culture, so under en-US a UnitPrice of
                // 1234.5 with CurrencyChar "$" gives "$ 1,234.50".
                var res = new Product() { Name = item.ProductName, Price = $"{NativeApi.Option.CurrencyChar} {item.UnitPrice:n2}" };
                // If PhotoUrl is configured, the image URL is PhotoUrl + "/" + barcode + ".jpg",
                // so barcode 123 gives ".../123.jpg".
                if (string.IsNullOrWhiteSpace(res.Url))
                    if (!string.IsNullOrWhiteSpace(NativeApi.Option.PhotoUrl))
                        res.Url = NativeApi.Option.PhotoUrl + "/" + item.BarCode + ".jpg";
                await DisplayService.SetProduct(res);
            }
            else
            {
                var res = new Product() { Name = "No se encontró el producto" };
                await DisplayService.SetProduct(res);
            }
        }
        catch (Exception ex)
        {
            // Network, JSON and token errors are all reported to the display as a missing product.
            Console.WriteLine("Error: " + ex.Message);
            var res = new Product() { Name = "No se encontró el producto" };
            await DisplayService.SetProduct(res);
        }

    }


    private async Task GetApiTokenAsync(string rennonoID)
    {
        // The token is requested from the current BaseUrl, and the stored token is left unchanged
        // when the response is null or its token string is empty.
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
