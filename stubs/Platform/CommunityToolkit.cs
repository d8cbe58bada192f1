// Stand-in for CommunityToolkit.Maui (not served here): a MediaElement with no sound that keeps its
// source and state and raises StateChanged on each change; the toolkit's XAML namespace maps to it.
using CommunityToolkit.Maui.Core.Primitives;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkitMediaElement(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ObservableCollectionExtensions { }
}

namespace CommunityToolkit.Maui.Core.Primitives
{
    public enum MediaElementState { None, Playing, Paused, Stopped }

    public class MediaStateChangedEventArgs(MediaElementState newState) : EventArgs
    {
        public MediaElementState NewState { get; } = newState;
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class MediaElement : View
    {
        public string Source { get; set; }
        public bool ShouldMute { get; set; }
        public MediaElementState CurrentState { get; private set; }

        public event EventHandler<MediaStateChangedEventArgs> StateChanged;
        /// <summary>
        /// MediaEnded and MediaFailed are never raised here, while the toolkit raises them when
        /// playback finishes or fails.
        /// </summary>
        public event EventHandler MediaEnded;
        public event EventHandler MediaFailed;

        public void Play()
        {
            if (Source != null) SetState(MediaElementState.Playing);
        }

        public void Pause()
        {
            if (CurrentState == MediaElementState.Playing) SetState(MediaElementState.Paused);
        }

        public void Stop() => SetState(MediaElementState.Stopped);

        void SetState(MediaElementState state)
        {
            var previous = CurrentState;
            CurrentState = state;
            if (previous != state) StateChanged?.Invoke(this, new MediaStateChangedEventArgs(state));
        }
    }
}
