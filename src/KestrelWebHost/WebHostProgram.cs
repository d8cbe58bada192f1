/*
 * Runs an embedded Kestrel server on the single endpoint in WebHostParameters and routes POST
 * requests into the app's DisplayService, whose Set methods pass each value on to the pages.
 * WebHostMain stores the built host in App.Host before awaiting RunAsync, so the host is reachable
 * while its task stays pending until shutdown.
 */
using System.Net;
using MauiWebApi;
using MauiWebApi.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Routing;

namespace KestrelWebHost;

public class WebHostParameters
{
    public IPEndPoint ServerIpEndpoint { get; set; }
}

/// <summary>
/// 应用内 Web 服务器：收银端通过这些接口把商品、命令与播放列表交给 DisplayService
/// </summary>
public static class WebHostProgram
{
    /// <summary>
    /// Resolved from the app's service provider on every access, so it throws if no DisplayService
    /// is registered.
    /// </summary>
    static DisplayService Display => MauiProgram.Services.GetRequiredService<DisplayService>();

    public static async Task WebHostMain(WebHostParameters parameters)
    {
        var host = new WebHostBuilder()
            .UseKestrel(options => options.Listen(parameters.ServerIpEndpoint))
            .ConfigureServices(services => services.AddRouting())
            .Configure(app => app.UseRouting().UseEndpoints(MapDisplay))
            .Build();
        App.Host = host;
        await host.RunAsync();
    }

    static void MapDisplay(IEndpointRouteBuilder api)
    {
        api.MapPost("/api/display/product", (Product product) => Display.SetProduct(product));
        api.MapPost("/api/display/products", (Products product) => Display.SetProductList(product));
        api.MapPost("/api/display/allproducts", (List<Products> products) => Display.SetAllProductList(products));
        // Both simple parameters bind from the query string, e.g. POST
        // /api/display/command?content=hello&command=Text; the body is not read.
        api.MapPost("/api/display/command", (string content, EnumCommand command) => Display.SetCommand((content, command)));
        api.MapPost("/api/display/playlist", (List<string> playList) => Display.SetPlayList(playList));
        api.MapPost("/api/display/playcontrol/{action}", (EnumPlayControlAction action) => Display.SetPlayControl(action));
        api.MapPost("/api/display/navigate/{page}", (string page) => Display.SetNavigateTo(page));
        api.MapPost("/api/display/scan", (string code) => Display.SetBroadcastReceived(code));
    }
}
