// Stand-in for the Android API (Mono.Android) that the app calls; there is no Android runtime here.
// A Context keeps its registered receivers and delivers SendBroadcast to those whose filter matches.
namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
        public bool ResizeableActivity { get; set; }
        public Views.SoftInput WindowSoftInputMode { get; set; }
    }

    public class Activity : Content.Context
    {
        protected virtual void OnCreate(OS.Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        /// <summary>
        /// Reports every key as unhandled, while Android's Activity passes it to the window and
        /// reports whether a view consumed it.
        /// </summary>
        public virtual bool DispatchKeyEvent(Views.KeyEvent e) => false;
    }

    public class Application : Content.Context
    {
        public static Content.Context Context { get; protected set; }
    }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x4000000, CancelCurrent = 0x10000000 }

    public class PendingIntent
    {
        public static PendingIntent GetActivity(Content.Context context, int requestCode, Content.Intent intent, PendingIntentFlags flags) => new();
    }

    public enum AlarmType { Rtc = 1 }

    public class AlarmManager
    {
        // Nothing outlives the killed process here, so the relaunch is only reported.
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) =>
            Console.WriteLine($"alarm: relaunch at {triggerAtMillis}");
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string AlarmService = "alarm";
        readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new();

        public string PackageName => "MauiWebApi";
        public PM.PackageManager PackageManager { get; } = new();

        /// <summary>
        /// Any name but the alarm service gives null, and each call makes a new AlarmManager, while
        /// Android serves many system services.
        /// </summary>
        public object GetSystemService(string name) => name == AlarmService ? new App.AlarmManager() : null;

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) receivers.Add((receiver, filter));
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers) receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>
        /// Delivers on the caller's thread before returning and matches on action alone, while
        /// Android delivers asynchronously on the receiver's main thread.
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> matching;
            lock (receivers)
                matching = receivers.Where(r => r.Filter.Action == intent.Action).Select(r => r.Receiver).ToList();
            foreach (var receiver in matching)
                receiver.OnReceive(this, intent);
        }
    }

    public class Intent(string action = null)
    {
        readonly Dictionary<string, object> extras = new();
        public string Action { get; } = action;
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, byte[] value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.GetValueOrDefault(name) as string;
        public byte[] GetByteArrayExtra(string name) => extras.GetValueOrDefault(name) as byte[];
        /// <summary>
        /// Ignores the flags, which Android would add to the intent.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;
    }

    public class IntentFilter(string action)
    {
        public string Action { get; } = action;
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000 }

    public enum LaunchMode { SingleTask = 2 }

    public class PackageManager
    {
        /// <summary>
        /// Ignores the package name and gives an intent with no action.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName) => new();
    }
}

namespace Android.OS
{
    public class Bundle { }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid) => System.Diagnostics.Process.GetProcessById(pid).Kill();
    }
}

namespace Android.Views
{
    public enum KeyEventActions { Down = 0, Up = 1 }

    public enum Keycode { Unknown = 0, Enter = 66, Escape = 111, F1 = 131, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    [Flags]
    public enum SoftInput { AdjustResize = 0x10 }

    public class KeyEvent(KeyEventActions action, Keycode code, int unicodeChar = 0)
    {
        public KeyEventActions Action { get; } = action;
        public Keycode KeyCode { get; } = code;
        public int UnicodeChar { get; } = unicodeChar;
    }
}

namespace Android.Webkit
{
    // The app's web views keep no storage here, so clearing it has nothing to remove.
    public class WebStorage
    {
        public static WebStorage Instance { get; } = new();
        public void DeleteAllData() { }
    }

    public class CookieManager
    {
        public static CookieManager Instance { get; } = new();
        public void RemoveAllCookies(object callback) { }
        public void Flush() { }
    }
}

namespace Android.Net
{
    public class Uri { }
}

namespace Android.Net.Wifi
{
    public class WifiInfo { }
}

namespace Java.Lang
{
    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
