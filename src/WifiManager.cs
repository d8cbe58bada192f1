/*
 * Turns a scanned Wi-Fi QR payload into a connection on Android. HandleScannedCode parses the text
 * with IsWifiInfo and, when SSID and encryption type are found, passes SSID and password to
 * ConnectToWifi. ConnectToWifi uses CrossWifiManager to check the current network, connect if
 * needed, read the IP address and show an alert. A new connection whose address does not start
 * with "192" triggers RestartApp, which schedules a relaunch and ends the process.
 */
using Android.Content;
using Android.Net.Wifi;
using Android.Net;


using MauiWebApi.Models;
using System.Text;
using System.Text.RegularExpressions;

using MauiWifiManager;
using CommunityToolkit.Maui.Core.Extensions;
using MauiWifiManager.Abstractions;

public static class WifiManager 
{
    // 定义一个静态事件，当扫描到二维码时触发
    public static event Action<string> OnBarcodeResult;
	
    public static void OnHandleBarcodeResult(string result )
    {
        OnBarcodeResult?.Invoke(result);
    }
	


	public static async Task<WifiConnectionResult> HandleScannedCode(string scannedCode)
	{
		
		if (IsWifiInfo(scannedCode, out string ssid, out string password, out string encryptionType))
		{
			return await ConnectToWifi(ssid,password);
		}
		else
		{
			// 如果二维码内容不是 WiFi 信息
			Console.WriteLine("Scanned code is not Wi-Fi information.");
			return new WifiConnectionResult(false, null);
		}
	}

	/// <summary>
	/// Out values stay empty unless parsed, and when a key repeats, the last occurrence wins
	/// because each match overwrites the earlier value.
	/// </summary>
	public static bool IsWifiInfo(string scannedCode, out string ssid, out string password, out string encryptionType)
	{
		ssid = string.Empty;
		password = string.Empty;
		encryptionType = string.Empty;

		// 检查二维码内容是否符合 WiFi 格式
		if (scannedCode.StartsWith("WIFI:") && scannedCode.EndsWith(";;"))
		{
			// For "WIFI:S:Home;T:WPA;P:a\;b;;" the 5-character prefix and 2-character suffix are
			// cut, leaving "S:Home;T:WPA;P:a\;b". That splits into three parts, and the escaped
			// semicolon leaves the password as "a;b".
			try
			{
				// 去除前缀 "WIFI:" 和后缀 ";;"
				string wifiData = scannedCode.Substring(5, scannedCode.Length - 7);

				// 按照分号拆分参数; a backslash makes the next character (; : , \) part of the value
				string[] parts = Regex.Matches(wifiData, @"(?:\\.|[^;\\])+").Select(m => m.Value).ToArray();
				static string Unescape(string value) => Regex.Replace(value, @"\\(.)", "$1");

				foreach (var part in parts)
				{
					// 按照键值对分割
					if (part.StartsWith("S:")) ssid = Unescape(part.Substring(2));
					else if (part.StartsWith("T:")) encryptionType = Unescape(part.Substring(2));
					else if (part.StartsWith("P:")) password = Unescape(part.Substring(2));
				}

				// 检查是否至少有 SSID 和加密类型
				return !string.IsNullOrEmpty(ssid) && !string.IsNullOrEmpty(encryptionType);
			}
			catch
			{
				// 解析失败
				return false;
			}
		}

		// 不符合 WiFi 格式
		return false;
	}


	private static string? ConvertToIpAddress(int? ipAddress)
	{
		if (ipAddress == null) { return string.Empty; }

		// 转换为 byte 数组并反转
		return string.Join(".", BitConverter.GetBytes(ipAddress.Value).Reverse());

	}

	public static async Task<WifiConnectionResult> ConnectToWifi(string SSID = null, string? password = null)
	{
		var response = await CrossWifiManager.Current.GetNetworkInfo();
		// A successful query on the matching SSID shows the address and reports success without
		// reconnecting; anything else, including a failed query, goes to the connect branch.
		if (response.ErrorCode == WifiErrorCodes.Success && response.Data?.Ssid == SSID)
		{
			// Only counts as connected when the current network name matches the requested SSID
			// exactly; on another network, or none, it connects below.
			if (response != null && response.Data?.Ssid != null && response.Data.Ssid == SSID)
			{
				var ipAddress = ConvertToIpAddress(response.Data.IpAddress);
				Application.Current?.MainPage?.DisplayAlert(ipAddress, "已经连接到此 WiFi", "Ok");
				return new WifiConnectionResult(true, ipAddress);
			}
		}
		else
		{
			// The connect attempt is made when not already on the requested network.
			if (SSID != null && password != null)
			{
				// 连接WiFi
				response = await CrossWifiManager.Current.ConnectWifi(SSID, password);
				if (response.ErrorCode == WifiErrorCodes.Success)
				{
					var info = await CrossWifiManager.Current.GetNetworkInfo();
					var ipAddress = ConvertToIpAddress( info?.Data?.IpAddress);
					Application.Current?.MainPage?.DisplayAlert(ipAddress, "连接到 WiFi", "Ok");
					// An empty address from a missing IP also fails this check. The return below
					// runs only if RestartApp exits without killing the process.
					if (!ipAddress.StartsWith("192"))
					{
					    RestartApp();
					
					}
					return new WifiConnectionResult(true, ipAddress);
				}
				else
				{
					Application.Current?.MainPage?.DisplayAlert("Alert",response.ErrorMessage , "Ok");
				}
			}
			else
			{
				// No connect was attempted, so this message comes from the initial network-info
				// query.
				Application.Current?.MainPage?.DisplayAlert("Alert", response.ErrorMessage, "Ok");
			}

		}

		return new WifiConnectionResult(false, null);


	}


    /// <summary>
    /// The alarm fires the launch intent 100 ms later by wall-clock time, and the process is then
    /// killed so a new instance starts. A missing launch intent or AlarmManager returns without
    /// killing; a null PendingIntent still kills without scheduling.
    /// </summary>
    public static void RestartApp()
    {
        // 获取当前上下文
        var context = Android.App.Application.Context;

        // 获取启动当前应用的 Intent
        var packageManager = context.PackageManager;
        if (context != null && context.PackageName != null && packageManager != null) {
            // 清除任务栈，创建新的启动 Intent
            var launchIntent = packageManager.GetLaunchIntentForPackage(context.PackageName);
            if (launchIntent == null) { return; }
            launchIntent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);

            // 启动 Intent，用于退出当前进程并重新启动应用
            var pendingIntent = Android.App.PendingIntent.GetActivity(context, 0, launchIntent, Android.App.PendingIntentFlags.CancelCurrent | Android.App.PendingIntentFlags.Immutable);

            if (pendingIntent != null) {
                var alarmManager = context.GetSystemService(Context.AlarmService) as Android.App.AlarmManager;

                if (alarmManager == null)
                {
                    Console.WriteLine("AlarmManager is null. Unable to restart the app.");
                    return; // 如果 AlarmManager 为 null，退出方法
                }

                alarmManager.Set(Android.App.AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 100, pendingIntent);
            }


            // 退出当前进程
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }

}
