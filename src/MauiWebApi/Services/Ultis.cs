/*
 * Static helpers with process-wide state: the image loader shares one byte cache and one
 * HttpClient, and Speak reads and replaces a stored speech task and its cancellation source, so
 * each call can stop or wait for the one before.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.Caching.Memory;

namespace MauiWebApi.Services;

public static class Ultis
{
    static readonly MemoryCache ImageCache = new(new MemoryCacheOptions());
    static readonly HttpClient Http = new();
    static Task _speech = Task.CompletedTask;
    static CancellationTokenSource _speechCts = new();

    public static string ObjectToJsonIndented(object value) =>
        JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true });

    /// <summary>
    /// 从 Base64 文本或 Url 取图片，字节按文本缓存；取不到时返回 null
    /// </summary>
    public static async Task<ImageSource> SetImageWithMemoryCacheAsync(string text, bool isBase64)
    {
        try
        {
            if (!ImageCache.TryGetValue(text, out byte[] bytes))
            {
                bytes = isBase64 ? Convert.FromBase64String(text) : await Http.GetByteArrayAsync(text);
                ImageCache.Set(text, bytes);
            }
            // Each read of the source opens a new stream over the cached bytes, so the image can
            // be loaded more than once.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }
        catch (Exception ex)
        {
            Console.WriteLine("Image not loaded: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Says the text: cutShort ends speech still running first, waitForEnd lets it finish first.
    /// </summary>
    public static async Task Speak(string text, NativeApi nativeApi, MediaElement mediaElement, bool cutShort, bool waitForEnd)
    {
        if (cutShort) _speechCts.Cancel();
        // The empty continuation waits for the previous speech however it ended, cancelled or
        // failed, without rethrowing its exception.
        if (waitForEnd) await _speech.ContinueWith(_ => { });
        _speechCts = new CancellationTokenSource();
        _speech = TextToSpeech.Default.SpeakAsync(text, cancelToken: _speechCts.Token);
        try { await _speech; }
        catch (OperationCanceledException) { }
    }
}
