// Stand-in for MAUI's Android host classes (MauiApplication, MauiAppCompatActivity), which need the
// Android workload. The application builds the MAUI app; the activity creates its window and gives
// the application and window element handlers with a MauiContext, so Shell can create its pages.
namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        public virtual void OnCreate()
        {
            Context = this;
            IPlatformApplication.Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            var platform = IPlatformApplication.Current;
            var context = new MauiContext(platform.Services);
            platform.Application.Handler = new ElementHandler(context);
            platform.Application.CreateWindow(null).Handler = new ElementHandler(context);
        }

        class ElementHandler(IMauiContext context) : IElementHandler
        {
            public object PlatformView => null;
            public IElement VirtualView { get; private set; }
            public IMauiContext MauiContext { get; private set; } = context;
            public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
            public void SetVirtualView(IElement view) => VirtualView = view;
            public void UpdateValue(string property) { }
            public void Invoke(string command, object args = null) { }
            public void DisconnectHandler() { }
        }
    }
}
