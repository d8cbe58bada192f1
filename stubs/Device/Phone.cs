// Device stand-in: plays the phone that the app runs on, as there is no Android device or MAUI
// workload here. It supplies MAUI's main thread and dispatcher, the data and cache folders and
// speech (printed as text), boots MainApplication and MainActivity, runs the main loop showing the
// shell's current page, and carries out typed commands on the screen, the scanners and the activity.
using System.Collections;
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Text;
using Android.Content;
using Android.OS;
using Android.Views;
using CommunityToolkit.Maui.Views;
using KestrelWebHost;
using MauiWebApi;

namespace Device;

public class Phone : IDispatcher, IDispatcherProvider, IFileSystem, ITextToSpeech
{
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    static readonly Rect ScreenBounds = new(0, 0, 1280, 800);
    static bool servingOnLoopback;
    readonly BlockingCollection<Action> queue = new();
    readonly Thread mainThread;
    Page shown;

    public MainApplication Application { get; private set; }
    public MainActivity Activity { get; private set; }
    /// <summary>
    /// This is the folder passed to the constructor, and CacheDirectory its cache subfolder, unlike
    /// MAUI, which gives the installed app's own fixed folders.
    /// </summary>
    public string AppDataDirectory { get; }
    public string CacheDirectory { get; }
    public TextWriter Output { get; set; } = Console.Out;

    public Phone(string dataDirectory)
    {
        AppDataDirectory = dataDirectory;
        CacheDirectory = Path.Combine(dataDirectory, "cache");
        Directory.CreateDirectory(CacheDirectory);
        mainThread = new Thread(MainLoop) { IsBackground = true, Name = "main" };
        mainThread.Start();
        DispatcherProvider.SetCurrent(this);
        CallHidden(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => !IsDispatchRequired), (Action<Action>)(a => Dispatch(a)));
        CallHidden(typeof(FileSystem), "SetCurrent", this);
        CallHidden(typeof(TextToSpeech), "SetDefault", this);
    }

    public Shell Shell => (Shell)((Window)Application.Application.Windows[0]).Page;

    /// <summary>
    /// Starts the app as Android does: the application, then the activity created and resumed.
    /// A running app is closed first, its page and shell told that they disappear.
    /// </summary>
    public void Boot()
    {
        Run(() =>
        {
            if (shown != null)
            {
                ((IPageController)shown).SendDisappearing();
                ((IPageController)Shell).SendDisappearing();
                CallHidden(Activity, "OnPause");
                shown = null;
            }
            Application = new MainApplication();
            Application.OnCreate();
            Activity = new MainActivity();
            CallHidden(Activity, "OnCreate", new Bundle());
            CallHidden(Activity, "OnResume");
            ((IPageController)Shell).SendAppearing();
        });
        // The app listens on the first address it finds; where that is not loopback, the web API
        // is served on 127.0.0.1:5000 as well, so that runs and tests need no other address.
        if (!servingOnLoopback && NetworkHelper.GetIpAddress() is { Count: > 0 })
        {
            servingOnLoopback = true;
            _ = WebHostProgram.WebHostMain(new WebHostParameters { ServerIpEndpoint = new IPEndPoint(IPAddress.Loopback, 5000) });
        }
    }

    public T Run<T>(Func<T> work)
    {
        if (!IsDispatchRequired) return work();
        var done = new TaskCompletionSource<T>();
        Dispatch(() =>
        {
            try { done.SetResult(work()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Run(Action work) => Run(() => { work(); return true; });

    /// <summary>
    /// Carries out one typed command and gives what it prints.
    /// </summary>
    public string Command(string line)
    {
        var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var rest = words.Length > 1 ? words[1] : "";
        var args = rest.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "screen":
                return Run(Screen);
            case "go":
                Run(() => Shell.GoToAsync("///" + rest)).GetAwaiter().GetResult();
                Run(() => { });
                return "";
            case "tap" when rest == "":
                Run(() =>
                {
                    foreach (var view in Elements(shown).OfType<View>())
                        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>()) CallHidden(tap, "SendTapped", view, null);
                });
                return "";
            case "tap":
                return Run(() => Find<Button>(b => b.Text == rest, b => ((IButtonController)b).SendClicked()));
            case "type":
                return Run(() => Find<InputView>(v => NameOf(v) == args[0], v => v.Text = rest.Substring(args[0].Length).Trim().Replace("\\n", "\n")));
            case "set":
                return Run(() => Find<Switch>(s => NameOf(s) == args[0], s => s.IsToggled = args[1] == "on"));
            case "intent":
                var intent = new Intent(args[0]);
                var bytes = args[2].EndsWith(" bytes");
                var value = (bytes ? args[2][..^" bytes".Length] : args[2]).Replace("\\n", "\n");
                if (bytes) intent.PutExtra(args[1], Encoding.UTF8.GetBytes(value));
                else intent.PutExtra(args[1], value);
                Run(() => Activity.SendBroadcast(intent));
                return "";
            case "keys":
                Run(() =>
                {
                    foreach (var c in rest) Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Unknown, c));
                    Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Enter));
                });
                return "";
            case "key":
                Run(() => Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Enum.Parse<Keycode>(rest))));
                return "";
            case "pause":
                Run(() => CallHidden(Activity, "OnPause"));
                return "";
            case "resume":
                Run(() => CallHidden(Activity, "OnResume"));
                return "";
            default:
                return "commands: screen | go <page> | tap [<button text>] | type <name> <text> | set <name> on|off | " +
                    "intent <action> <extra> <value>[ bytes] | keys <text> | key <F1…F12|Escape> | pause | resume | quit\n";
        }
    }

    string Find<T>(Func<T, bool> match, Action<T> act) where T : Element
    {
        var element = Elements(shown).OfType<T>().FirstOrDefault(match);
        if (element == null) return "not on this screen\n";
        act(element);
        return "";
    }

    /// <summary>
    /// The element and all inside it, as the screen shows them: nothing of an element that isn't visible.
    /// </summary>
    static IEnumerable<Element> Elements(Element root) => root is VisualElement { IsVisible: false } ? [] :
        new[] { root }.Concat(((IVisualTreeElement)root).GetVisualChildren().OfType<Element>().SelectMany(Elements));

    string NameOf(Element element) => shown.GetType().GetFields(Hidden).FirstOrDefault(f => f.GetValue(shown) == element)?.Name;

    public string Screen()
    {
        var title = ((IToolbarElement)Shell).Toolbar?.IsVisible == true ? $"{Shell.Title} | " : "";
        var screen = new StringBuilder($"== {title}{Shell.CurrentItem?.Title} ({shown?.GetType().Name})\n");
        foreach (var element in Elements(shown))
            screen.Append(element switch
            {
                Label label => $"label: {label.Text}\n",
                InputView input => $"{input.GetType().Name.ToLower()} {NameOf(input)}: {input.Text}\n",
                Switch toggle => $"switch {NameOf(toggle)}: {(toggle.IsToggled ? "on" : "off")}\n",
                Button button => $"button: {button.Text}\n",
                Image image => $"image: {Describe(image.Source)}\n",
                WebView web => $"web: {(web.Source as UrlWebViewSource)?.Url}\n",
                MediaElement media => $"media: {media.Source} ({media.CurrentState}{(media.ShouldMute ? ", muted" : "")})\n",
                ItemsView list => string.Concat(Snapshot((IList)list.ItemsSource).Select(item => $"item: {Item(list.ItemTemplate, item)}\n")),
                _ => ""
            });
        return screen.ToString();
    }

    /// <summary>
    /// The list's items, read by index: the app may change the list from another thread meanwhile,
    /// which would break an enumeration; an index past a shrunk list ends the reading.
    /// </summary>
    static IEnumerable<object> Snapshot(IList list)
    {
        for (var i = 0; i < list.Count; i++)
        {
            object item;
            try { item = list[i]; }
            catch (ArgumentOutOfRangeException) { yield break; }
            if (item != null) yield return item;
        }
    }

    static string Describe(ImageSource source) => source switch
    {
        null => "(none)",
        UriImageSource uri => uri.Uri.ToString(),
        FileImageSource file => file.File,
        _ => source.GetType().Name
    };

    static string Item(DataTemplate template, object item)
    {
        var view = (Element)template.CreateContent();
        view.BindingContext = item;
        return string.Join(" | ", Elements(view).OfType<Label>().Select(l => l.Text));
    }

    void MainLoop()
    {
        SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try
            {
                action();
                if (queue.Count == 0 && Application?.Application.Windows.Count > 0) ShowCurrentPage();
            }
            catch (Exception ex)
            {
                Console.WriteLine("main thread: " + ex);
            }
        }
    }

    void ShowCurrentPage()
    {
        var content = Shell.CurrentItem?.CurrentItem?.CurrentItem;
        var page = content == null ? null : ((IShellContentController)content).GetOrCreateContent();
        if (page == null || page == shown) return;
        if (shown != null) ((IPageController)shown).SendDisappearing();
        shown = page;
        ((IPageController)page).SendAppearing();
        page.Layout(ScreenBounds);
    }

    static void CallHidden(object target, string name, params object[] args)
    {
        var type = target as Type ?? target.GetType();
        type.GetMethod(name, Hidden).Invoke(target is Type ? null : target, args);
    }

    public bool IsDispatchRequired => Thread.CurrentThread != mainThread;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => queue.Add(action));
        return true;
    }

    /// <summary>
    /// Throws, unlike MAUI's dispatcher, which returns a timer ticking on its thread, so code that
    /// creates dispatcher timers fails here.
    /// </summary>
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("No dispatcher timers on the device stand-in.");

    public IDispatcher GetForCurrentThread() => this;

    /// <summary>
    /// Throws FileNotFoundException for any name, where MAUI opens files packaged with the app.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);

    /// <summary>
    /// Reports no packaged file for any name, where MAUI checks the app package.
    /// </summary>
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);

    /// <summary>
    /// Gives no locales, where MAUI lists those the platform's speech engine offers.
    /// </summary>
    public Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult(Enumerable.Empty<Locale>());

    /// <summary>
    /// The main thread's context, as the phone's UI thread has one: an await begun there resumes there.
    /// </summary>
    class MainThreadContext(Phone phone) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback work, object state) => phone.Dispatch(() => work(state));
    }

    /// <summary>
    /// Writes the text to Output and returns a completed task, unlike MAUI, which speaks it and
    /// completes when speech ends; so a later cancel stops nothing, and text is skipped only when
    /// the token is already cancelled.
    /// </summary>
    public Task SpeakAsync(string text, SpeechOptions options = null, CancellationToken cancelToken = default)
    {
        if (!cancelToken.IsCancellationRequested) Output.WriteLine("say: " + text);
        return Task.CompletedTask;
    }
}
