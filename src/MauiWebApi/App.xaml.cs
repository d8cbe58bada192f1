/*
 * Builds the app's shell UI and starts an embedded web host in the background, listening on port
 * 5000 of the first detected IP address, or loopback if none is found. The static properties hold
 * the host, its parameters and the address list for other code to read. A helper deletes cached
 * mp3 files.
 */
using KestrelWebHost;
using Microsoft.AspNetCore.Hosting;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace MauiWebApi;

public partial class App : Application
{
    /// <summary>
    /// 初始化 App 类的新实例
    /// </summary>
    public App()
    {
        InitializeComponent();

        MainPage = new AppShell();

        // Fire-and-forget, so the constructor returns before the server starts; failures are
        // caught and logged inside the method.
        _ = Task.Run(InitializeWebHostAsync);
    }

    /// <summary>
    /// 应用程序Web服务器
    /// </summary>
    public static IWebHost Host { [return: NotNull] get; set; } = null!;

    /// <summary>
    /// Web服务器参数
    /// </summary>
    public static WebHostParameters WebHostParameters { get; set; } = new();

    /// <summary>
    /// 服务器IP地址
    /// </summary>
    public static List<IPAddress> IPAddresses { get; set; } = [IPAddress.Loopback];

    /// <summary>
    /// 初始化Web服务器
    /// </summary>
    private async Task InitializeWebHostAsync()
    {
        try
        {
            var ips = await Task.Run(NetworkHelper.GetIpAddress);
            // A null or empty result keeps the loopback default, so index 0 below exists.
            if (ips != null && ips.Count > 0)
            {
                IPAddresses = ips;
            }
            WebHostParameters.ServerIpEndpoint = new IPEndPoint(IPAddresses[0], 5000);
            Log($"监听地址: {WebHostParameters.ServerIpEndpoint}");
            await WebHostProgram.WebHostMain(WebHostParameters);
        }
        catch (Exception ex)
        {
            // Only the message is logged, and the server stays unstarted.
            Log("######## EXCEPTION: " + ex.Message);
        }
    }
    void Log(string message)
    {
        Console.WriteLine(message);
    }

    protected override void OnSleep()
    {
        base.OnSleep();
    }

    private void ClearMp3Files()
    {
        try
        {
            // Only top-level matches are deleted; the first failing delete ends the loop and
            // leaves the remaining files.
            string[] mp3Files = Directory.GetFiles(FileSystem.CacheDirectory, "*.mp3");
            foreach (string file in mp3Files)
            {
                File.Delete(file);
                Console.WriteLine("已删除临时文件: " + file);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("清理缓存文件时出错: " + ex.Message);
        }
    }
}
