/*
 * Collects barcode input from two sources and hands every completed code to one receiver object.
 * The first source is broadcast intents, which are registered while the activity is resumed. The
 * second is hardware key events, which are buffered until Enter. OnCreate builds the receiver
 * once, OnResume sets IsOnResume and registers the intent filters, and OnPause clears the flag and
 * unregisters. DispatchKeyEvent acts only while IsOnResume is true, so keys typed while paused are
 * neither buffered nor forwarded.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using MauiPlus;
using MauiWifiManager;
using System.Text;

namespace MauiWebApi;

[Activity(Theme = "@style/Maui.SplashTheme",
    MainLauncher = true,
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode |
                           ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density
    , LaunchMode = LaunchMode.SingleTask
    , ResizeableActivity = true,
    WindowSoftInputMode = SoftInput.AdjustResize
    )]
public class MainActivity : MauiAppCompatActivity
{
    AndroidBroadcastReceiver receiver;
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // Created once and reused by every OnResume/OnPause cycle, so the instance that is
        // registered is the same one that is later unregistered.
        receiver = new(); 
        WifiNetworkService.Init(this);
    }

    protected override void OnResume()
    {
        base.OnResume();
        IsOnResume = true;
        // Each filter is registered inside its own try, so a failure on one filter does not stop
        // the filters after it from being registered.
        try
        {
            RegisterReceiver(receiver, new IntentFilter("es.app1.code"));
        }
        catch { }
        // Sunmi
        try
        {
            RegisterReceiver(receiver, new IntentFilter("com.sunmi.scanner.ACTION_DATA_CODE_RECEIVED"));
        }
        catch { }
        // Alpha C66
        try
        {
            RegisterReceiver(receiver, new IntentFilter("com.scanner.result"));
        }
        catch { }
        // New Land
        try
        {
            RegisterReceiver(receiver, new IntentFilter("scan.rcv.message"));
        }
        catch { }
        try
        {
            RegisterReceiver(receiver, new IntentFilter("com.honeywell.scan.broadcast"));
        }
        catch { }

    }
    enum SystemBarsBehavior
    {
        BehaviorShowBarsByTouch = 1,
        BehaviorShowBarsBySwipe = 2,
        BehaviorDefault = 3
    }
    /// <summary>
    /// Static and set only by OnResume (true) and OnPause (false); DispatchKeyEvent ignores keys
    /// when it is false.
    /// </summary>
    public static bool IsOnResume;
    protected override void OnPause()
    {
        IsOnResume = false;
        // Every registration may have failed in OnResume, and unregistering a receiver that is not
        // registered throws.
        try
        {
            UnregisterReceiver(receiver);
        }
        catch { }
        base.OnPause();
    }

    /// <summary>
    /// Holds the characters typed since the last Enter; it is cleared only when a non-empty Enter
    /// forwards it.
    /// </summary>
    StringBuilder inputBuffer = new StringBuilder();
    public override bool DispatchKeyEvent(KeyEvent e)
    {

        if (IsOnResume && e is not null && e.Action == KeyEventActions.Down)
        {
            // 检查是否是数字或功能键（Enter键）
            if (e.KeyCode == Keycode.Enter)
            {
                // An Enter on an empty buffer skips this block and falls through to base handling,
                // so a bare Enter still reaches the rest of the app.
                if (inputBuffer.Length > 0)
                {
                    receiver?.OnReceive(inputBuffer.ToString(), true);
                    inputBuffer.Clear();
                    // Returning true consumes the Enter, so it is not dispatched further.
                    return true;
                }
            }
            else if (e.KeyCode == Keycode.Escape
                || e.KeyCode >= Keycode.F1
                    && e.KeyCode <= Keycode.F12
                )
            {
                // Escape and F1–F12 are sent as the key name, for example "F5", without touching
                // the buffer, and the event still goes on to base handling.
                receiver?.OnReceive(e.KeyCode.ToString(), true);
            }
            else
            {
                inputBuffer.Append((char)e.UnicodeChar);
            }
        }
        return base.DispatchKeyEvent(e);
    }
}
