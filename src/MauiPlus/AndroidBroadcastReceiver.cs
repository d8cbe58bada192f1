/*
 * Receives Android broadcasts and takes a string from the intent's "key" or "data" extras, or a
 * UTF-8 byte array from "barocode" or "barocodeData". It strips NUL characters and trailing line
 * breaks, then raises the static OnBroadcastReceived event. Values that WifiManager.IsWifiInfo
 * accepts are raised regardless of DispatchKeyEvent; other values are raised only when it is true.
 * ClearWebView separately wipes WebView storage and cookies.
 */
using Android.Content;
using Android.Webkit;

namespace MauiPlus
{
    [BroadcastReceiver(Enabled = true)]
    public class AndroidBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Static gate shared by every receiver instance; while false, only Wi-Fi info strings
        /// reach subscribers.
        /// </summary>
        public static bool DispatchKeyEvent;
        public static event Action<string> OnBroadcastReceived;
        public void OnReceive(string value, bool fromKeyEvent = false)
        {
            // 去掉\0字符
            if (string.IsNullOrEmpty(value)) return;

            // Trailing carriage returns and line feeds are trimmed, so "abc\r\n" gives "abc".
            value = value.Replace("\0", string.Empty).TrimEnd('\r', '\n');

            // Checked before the DispatchKeyEvent gate so that Wi-Fi values bypass it.
            if (global::WifiManager.IsWifiInfo(value, out _, out _, out _))
            {
                OnBroadcastReceived?.Invoke(value);
                return;
            }
            if (DispatchKeyEvent && value != null) OnBroadcastReceived?.Invoke(value);
        }
        public override void OnReceive(Context context, Intent intent)
        {
            // "key" wins over "data"; a null intent leaves value null, and the byte-array checks
            // below then also find nothing.
            var value = intent?.GetStringExtra("key");
            value ??= intent?.GetStringExtra("data");
            if (value != null)
            {
                OnReceive(value, false);
                return;
            }

            // Byte extras are read only when neither string extra exists; "barocode" is tried
            // before "barocodeData".
            if (intent?.GetByteArrayExtra("barocode") != null)
            {
                value = System.Text.Encoding.UTF8.GetString(intent.GetByteArrayExtra("barocode"));
                OnReceive(value, false);
                return;
            }
            if (intent?.GetByteArrayExtra("barocodeData") != null)
            {
                value = System.Text.Encoding.UTF8.GetString(intent.GetByteArrayExtra("barocodeData"));
                OnReceive(value, false);
                return;
            }
        }

        /// <summary>
        /// 清除WebView缓存
        /// </summary>
        public static void ClearWebView()
        {
            // Both steps share one try, so an exception from storage deletion skips cookie
            // removal.
            try
            {
                if (WebStorage.Instance != null)
                {
                    // 清除 WebStorage（包括 IndexedDB、localStorage、sessionStorage）
                    WebStorage.Instance.DeleteAllData();
                }

                if (CookieManager.Instance != null)
                {
                    // 清除所有 Cookies
                    CookieManager.Instance.RemoveAllCookies(null);
                    // 确保异步删除完成
                    CookieManager.Instance.Flush();
                }
            }
            catch (Exception)
            {
                // 捕获并忽略任何异常
            }
        }
    }
}
