/*
 * Base content page that exposes bindable display state: bar visibility flags, an image source,
 * font sizes and a text line showing the device address. A tap calls OnHideControl, which shows
 * both bars and restarts a one-shot five-second timer; the timer's callback hides them again on
 * the main thread. StartMyIPTask runs a background loop that re-queries the network every ten
 * seconds through QueryAsync while the first known address is loopback. QueryAsync updates the
 * shared App.IPAddresses list and the displayed text, and cancels the loop once a non-loopback
 * address appears.
 */
using MauiPlus;
using MauiWebApi.Services;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Timers;

namespace MauiWebApi;

public class BasePage : ContentPage, INotifyPropertyChanged
{
    private bool _navBarIsVisible;
    public bool NavBarIsVisible
    {
        get => _navBarIsVisible;
        set
        {
            // Each setter raises PropertyChanged only when the value actually changes, so bindings
            // are not refreshed when the same value is assigned again.
            if (_navBarIsVisible != value)
            {
                _navBarIsVisible = value;
                OnPropertyChanged(nameof(NavBarIsVisible));
            }
        }
    }
    private bool _controlBarIsVisible;
    public bool ControlBarIsVisible
    {
        get => _controlBarIsVisible;
        set
        {
            if (_controlBarIsVisible != value)
            {
                _controlBarIsVisible = value;
                OnPropertyChanged(nameof(ControlBarIsVisible));
            }
        }
    }
    private ImageSource _imageSource;
    public ImageSource ImageSource
    {
        get => _imageSource;
        set
        {
            // 避免重复设置相同的ImageSource
            if (!Equals(_imageSource, value))
            {
                _imageSource = value;
                OnPropertyChanged(nameof(ImageSource));
            }
        }
    }
    private System.Timers.Timer _hideControlPanelTimer;
    private NativeApi _nativeApi;
    public NativeApi NativeApi
    {
        get => _nativeApi;
        set
        {
            if (!Equals(_nativeApi, value))
            {
                _nativeApi = value;
                OnPropertyChanged(nameof(NativeApi));
            }
        }
    }
    public readonly DisplayService _displayService;
    public BasePage()
    {
        // The interval is in milliseconds, so 5000 keeps the bars visible for five seconds after
        // the last tap.
        _hideControlPanelTimer = new System.Timers.Timer(5000);
        // System.Timers.Timer raises Elapsed on a thread-pool thread, so the bindable flags are
        // set through the main thread.
        _hideControlPanelTimer.Elapsed += (s, e) => MainThread.BeginInvokeOnMainThread(() =>
        {
            NavBarIsVisible = false;
            ControlBarIsVisible = false;
        });
        // This makes the timer one-shot; without it the timer would keep firing every five seconds
        // after the first start.
        _hideControlPanelTimer.AutoReset = false;
        // MauiProgram.Services must be built before any page is constructed, and
        // GetRequiredService throws if the service is not registered.
        _displayService = MauiProgram.Services.GetRequiredService<DisplayService>();

        NativeApi = MauiProgram.Services.GetRequiredService<NativeApi>();
    }
    private double _headFontSize = 35;
    public double HeadFontSize
    {
        get => _headFontSize;
        set
        {
            if (_headFontSize != value)
            {
                _headFontSize = value;
                OnPropertyChanged(nameof(HeadFontSize));
            }
        }
    }
    private double _subHeadFontSize = 20;
    public double SubHeadFontSize
    {
        get => _subHeadFontSize;
        set
        {
            if (_subHeadFontSize != value)
            {
                _subHeadFontSize = value;
                OnPropertyChanged(nameof(SubHeadFontSize));
            }
        }
    }
    private double _nameFontSize = 40;
    public double NameFontSize
    {
        get => _nameFontSize;
        set
        {
            if (_nameFontSize != value)
            {
                _nameFontSize = value;
                OnPropertyChanged(nameof(NameFontSize));
            }
        }
    }

    private double _priceFontSize = 30;
    public double PriceFontSize
    {
        get => _priceFontSize;
        set
        {
            if (_priceFontSize != value)
            {
                _priceFontSize = value;
                OnPropertyChanged(nameof(PriceFontSize));
            }
        }
    }
    private double _bodyFontSize = 40;
    public double BodyFontSize
    {
        get => _bodyFontSize;
        set
        {
            if (_bodyFontSize != value)
            {
                _bodyFontSize = value;
                OnPropertyChanged(nameof(BodyFontSize));
            }
        }
    }
    private double _footFontSize = 30;
    public double FootFontSize
    {
        get => _footFontSize;
        set
        {
            if (_footFontSize != value)
            {
                _footFontSize = value;
                OnPropertyChanged(nameof(FootFontSize));
            }
        }
    }
    private string _myIP;
    public string MyIP
    {
        get => _myIP;
        set
        {
            if (!string.Equals(_myIP, value, StringComparison.Ordinal))
            {
                _myIP = value;
                OnPropertyChanged(nameof(MyIP));
            }
        }
    }
    public CancellationTokenSource CtsMyIP;
    public virtual void OnScreenTapped(object sender, EventArgs e)
    {

        OnHideControl();
    }
    /// <summary>
    /// Despite its name, this method shows both bars. Stop then Start restarts the full five-second
    /// countdown, so each tap extends visibility instead of letting an earlier countdown hide the
    /// bars early.
    /// </summary>
    public virtual void OnHideControl()
    {
        NavBarIsVisible = true;
        ControlBarIsVisible = true;
        _hideControlPanelTimer.Stop();
        _hideControlPanelTimer.Start();
    }
    /// <summary>
    /// App.IPAddresses must hold at least one entry, because index 0 is read before the loop
    /// starts.
    /// </summary>
    public void StartMyIPTask()
    {
        MyIP = $"{App.IPAddresses[0]}:5000   ©Rennono 2025";
        // The source is kept in CtsMyIP so that QueryAsync can stop the loop from inside the same
        // task.
        var cts = CtsMyIP = new CancellationTokenSource();
        var cancellationToken = cts.Token;
        Task.Run(async () =>
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    if (App.IPAddresses[0].ToString() == "127.0.0.1")
                    {
                        await QueryAsync();
                    }
                    else
                    {
                        // Cancelling its own source here makes the following delay throw
                        // TaskCanceledException, which ends the loop.
                        cts.Cancel();
                    }
                    // Waits ten seconds (1000 * 10 ms) between checks. A cancellation during the
                    // wait surfaces as TaskCanceledException.
                    await Task.Delay(1000 * 10, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Any other error is logged, and the loop goes on to its next iteration.
                    Console.WriteLine("后台任务异常: " + ex.Message);
                }
            }
        }, cancellationToken);
    }
    async Task QueryAsync()
    {
        var result = NetworkHelper.GetIpAddress();
        // A null or empty result leaves the shared list and the displayed text unchanged, so the
        // loop tries again after the next delay.
        if (result != null && result.Count>0)
        {
            App.IPAddresses = result;
            // The loop runs on a thread-pool thread; the bound text is set on the main thread.
            MainThread.BeginInvokeOnMainThread(() => MyIP = $"{result[0]}:5000   © Rennono 2025");
            if (App.IPAddresses[0].ToString() != "127.0.0.1")
            {
                CtsMyIP?.Cancel(); // 请求取消
            }
        }
        await Task.CompletedTask;
    }


}
