/*
 * Plays a queue of media sources one after another. The queue comes from NativeApi.Option.PlayList
 * at construction or from lists pushed by _displayService. Control actions come from the remote
 * callback or the page buttons. PlayNext dequeues one entry, resolves it to a URL or a file, and
 * starts it; MediaEnded and MediaFailed call PlayNext again to advance. When the queue runs out,
 * the saved playlist is reloaded to loop. isRemote is true only while a remote-triggered action
 * runs, which lets MediaElement_StateChanged tell local pauses apart.
 */
using CommunityToolkit.Maui.Core.Primitives;
using MauiWebApi.Models;
using System.Text.RegularExpressions;

namespace MauiWebApi;

public partial class PlayerPage : BasePage
{
    bool _isPaused;
    /// <summary>
    /// Set when Play starts without throwing and cleared at each refill; it stops the looping when
    /// nothing in the saved list could be played.
    /// </summary>
    bool _playedSinceRefill; // 自上次重新装入保存的播放列表以来是否播放过
    Queue<string> _playQueue = new Queue<string>(); // 使用队列管理媒体播放顺序
    bool isRemote;
    public PlayerPage()
    {
        InitializeComponent();
        _displayService.OnPlayListReceived += OnPlayListReceived;
        // Assignment, not +=, so setting it replaces any handler that was stored earlier.
        _displayService.OnPlayControl = (action) =>
        {
            isRemote = true;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                switch (action)
                {
                    case EnumPlayControlAction.Play:
                        Playback();
                        break;
                    case EnumPlayControlAction.Pause:
                        PausePlayback();
                        break;
                    case EnumPlayControlAction.Resume:
                        ResumePlayback();
                        break;
                    case EnumPlayControlAction.Stop:
                        StopPlayback();
                        break;
                    case EnumPlayControlAction.Skip:
                        SkipCurrentMedia();
                        break;
                    case EnumPlayControlAction.Mute:
                        Mute();
                        break;
                }
                isRemote = false;
            });
        };
        this.BindingContext = this;
        //初始化事件
        mediaElement.MediaEnded += OnMediaEnded;
        mediaElement.MediaFailed += OnMediaFailed;
        mediaElement.StateChanged += MediaElement_StateChanged;
        // 初始化播放队列
        if (NativeApi.Option.PlayList != null)
        {
            isRemote = true;
            _playQueue = new Queue<string>(NativeApi.Option.PlayList);
            PlayNext();
            isRemote = false;
        }
    }
    private void MediaElement_StateChanged(object sender, MediaStateChangedEventArgs e)
    {
        // A local pause hides the controls; a pause raised while isRemote is true leaves them as
        // they are.
        if (e.NewState == MediaElementState.Paused && !isRemote)
        {
            OnHideControl();
        }
        Console.WriteLine($"MediaElement_StateChanged => {e.NewState}");
    }
    private void OnPlayListReceived(List<string> playList)
    {
        isRemote = true;
        _playQueue = new Queue<string>(playList);
        PlayNext();
        isRemote = false;
    }
    void Playback()
    {
        mediaElement.Play();
        _isPaused = false;
    }
    void PausePlayback()
    {
        // Acts as a toggle: Playing goes to Paused, and any other state, including Stopped, calls
        // Play.
        if (mediaElement.CurrentState == MediaElementState.Playing)
        {
            mediaElement.Pause();
            _isPaused = true;
        }
        else
        {
            mediaElement.Play();
            _isPaused = false;
        }
    }
    void ResumePlayback()
    {
        // Resumes only a pause made through this page while the element is still paused.
        if (_isPaused && mediaElement.CurrentState == MediaElementState.Paused)
        {
            mediaElement.Play();
            _isPaused = false;
        }
    }

    void PlayNext()
    {

        if (_playQueue.Count > 0)
        {
            // The entry is dequeued before dispatch, so a failing entry is already gone when
            // PlayNext is called again.
            string nextMedia = _playQueue.Dequeue();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // A non-URL is tried first as the path given and then relative to
                // AppDataDirectory; for example, "intro.mp4" becomes AppDataDirectory/intro.mp4.
                if (IsValidUrl(nextMedia))
                {
                    mediaElement.Source = nextMedia;
                }
                else
                {
                    string localFilePath = Path.Combine(FileSystem.AppDataDirectory, nextMedia);
                    if (File.Exists(nextMedia))
                    {
                        mediaElement.Source = nextMedia;
                    }
                    else if (File.Exists(localFilePath))
                    {
                        mediaElement.Source = localFilePath;
                    }
                    else
                    {
                        Console.WriteLine($"文件不存在: {localFilePath}");
                        // A missing file is skipped by recursion; the refill below stops once a
                        // pass over the saved playlist played nothing.
                        PlayNext(); // 跳过当前文件并继续播放下一个
                        return;
                    }
                }
                try
                {
                    mediaElement.Play();
                    _isPaused = false;
                    _playedSinceRefill = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"播放异常: {ex.Message}");
                    // An exception from Play skips the entry instead of stopping the queue.
                    PlayNext(); // 跳过当前文件并继续播放下一个
                }

            });
        }
        else
        {
            Console.WriteLine("播放列表已完成。");
            // When the queue empties, the saved playlist is reloaded so playback loops, as long as
            // something played since the last reload; a list received remotely is not kept for the
            // loop.
            if (_playedSinceRefill && NativeApi.Option.PlayList != null && NativeApi.Option.PlayList.Any())
            {
                _playedSinceRefill = false;
                _playQueue = new Queue<string>(NativeApi.Option.PlayList);
                PlayNext();
            }
        }
    }
    private static bool IsValidUrl(string url)
    {
        Regex pattern = new Regex(@"^(https?:\/\/[a-zA-Z0-9.-]+(?:\/[^\s]*)?)$");
        return pattern.IsMatch(url);
    }

    void OnMediaEnded(object sender, EventArgs e)
    {
        PlayNext();
    }

    void OnMediaFailed(object sender, EventArgs e)
    {
        Console.WriteLine("播放失败，跳过当前媒体。");
        PlayNext();
    }

    void StopPlayback()
    {
        mediaElement.Stop();
        // The queue is cleared, so the next PlayNext finds it empty and goes to the refill branch.
        _playQueue.Clear();
        _isPaused = false;
        Console.WriteLine("播放已停止，播放队列已清空。");
    }

    void SkipCurrentMedia()
    {
        Console.WriteLine("跳过当前媒体。");
        // Stopping first and then calling PlayNext advances at once, instead of waiting for
        // MediaEnded.
        mediaElement.Stop();
        PlayNext();
    }
    void Mute()
    {
        this.mediaElement.ShouldMute = !mediaElement.ShouldMute;
    }
    void OnPauseClicked(object sender, EventArgs e)
    {
        PausePlayback();
    }

    void OnResumeClicked(object sender, EventArgs e)
    {
        ResumePlayback();
    }

    void OnStopClicked(object sender, EventArgs e)
    {
        StopPlayback();
    }

    void OnSkipClicked(object sender, EventArgs e)
    {
        SkipCurrentMedia();
    }

    void OnMuteClicked(object sender, EventArgs e)
    {
        Mute();
    }
}
