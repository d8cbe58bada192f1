/*
 * Display command kinds, playback-control actions and a Wi-Fi connection result record.
 */
namespace MauiWebApi.Models;

public enum EnumCommand
{
    IpAddress,
    Text
}

public enum EnumPlayControlAction
{
    Play,
    Pause,
    Resume,
    Stop,
    Skip,
    Mute
}

public record WifiConnectionResult(bool Result, string? IPAddress);
