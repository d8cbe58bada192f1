/*
 * Starts loading on construction and points the web view at https plus the synced config's
 * "Default" entry.
 */
namespace MauiWebApi;

/// <summary>
/// 网页：显示远程配置中 "Default" 站点
/// </summary>
public partial class WebViewPage : ContentPage
{
    public WebViewPage()
    {
        InitializeComponent();
        LoadDefaultSite();
    }

    async void LoadDefaultSite()
    {
        var config = await NorneZaConfig.SyncJsonConfig();
        webView.Source = "https://" + config.GetUrl("Default");
    }
}
