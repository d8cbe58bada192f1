// Stand-in for Blazor.Bootstrap (not served here): only the Toast type that the app's global alias names.
namespace BlazorBootstrap
{
    public class Toast { }
}
