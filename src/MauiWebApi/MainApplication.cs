/*
 * Android application entry that builds the app through MauiProgram.CreateMauiApp.
 */
namespace MauiWebApi;

public class MainApplication : MauiApplication
{
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
