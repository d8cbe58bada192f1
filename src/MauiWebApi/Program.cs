using Microsoft.Maui.Hosting;

namespace MauiWebApi;
public static class MauiProgram
{
    /// <summary>
    /// Assigned from the built app, before any page or the shell resolves its services.
    /// </summary>
    public static IServiceProvider? Services { get; private set; }
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkitMediaElement()
            .ConfigureFonts(fonts =>
            {
                // The second argument is the alias that XAML uses as FontFamily.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });
        builder.Services.AddSingleton<DisplayService>().AddSingleton<NativeApi>();
        var app = builder.Build();
        Services = app.Services;
        return app;
    }

}
