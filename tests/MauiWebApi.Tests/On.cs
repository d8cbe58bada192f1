using System.Net;
using System.Net.Http.Json;
using Device;
using MauiWebApi.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MauiWebApi.Tests;

/// <summary>
/// One phone for the whole run, booted through the device stand-in, with the product service
/// stand-in on 127.0.0.1:5001 and the web API reached on 127.0.0.1:5000.
/// </summary>
public static class On
{
    public static readonly Phone Phone;
    public static readonly StringWriter Speech = new();
    static readonly HttpClient Api = new() { BaseAddress = new Uri("http://127.0.0.1:5000/api/display/") };

    static On()
    {
        // The config page's fetch goes to a public host; through a dead loopback proxy it fails at
        // once, as it does offline, and nothing leaves this machine.
        Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:9");
        ProductService.ProductServer.Create("http://127.0.0.1:5001").StartAsync().Wait();
        Phone = new Phone(Directory.CreateTempSubdirectory("phone").FullName) { Output = Speech };
        Boot();
    }

    /// <summary>The first address when the shell was made, which its title shows.</summary>
    public static IPAddress TitleAddress { get; private set; }

    public static void Boot()
    {
        TitleAddress = App.IPAddresses[0];
        Phone.Boot();
    }

    public static NativeApi NativeApi => MauiProgram.Services.GetRequiredService<NativeApi>();

    public static string Screen => Phone.Command("screen");

    public static HttpStatusCode Post(string route, object body = null) =>
        Api.PostAsync(route, body == null ? null : JsonContent.Create(body)).Result.StatusCode;

    public static void Go(string page) => Phone.Command("go " + page);

    public static void Shows(string text)
    {
        var until = DateTime.Now.AddSeconds(10);
        string screen;
        while (!(screen = Screen).Contains(text))
        {
            Assert.True(DateTime.Now < until, $"Not shown: {text}\non:\n{screen}");
            Thread.Sleep(50);
        }
    }

    public static void Eventually(Func<bool> condition)
    {
        var until = DateTime.Now.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.Now < until, "Timed out");
            Thread.Sleep(50);
        }
    }
}
