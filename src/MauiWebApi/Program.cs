using Microsoft.Maui.Hosting;

namespace MauiWebApi;
public static class MauiProgram
{
    /// <summary>
    /// Never assigned in this builder, so it stays null unless set elsewhere.
    /// </summary>
    public static IServiceProvider? Services { get; private set; }
    public static MauiAppBuilder CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                // The second argument is the alias that XAML uses as FontFamily.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });
        return builder;
    }

}
