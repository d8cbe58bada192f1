/*
 * Every Set method wraps one event raise in MainThread.InvokeOnMainThreadAsync and returns that
 * task, which completes once the handlers have run on the main thread, inline when the caller is
 * already there, and faults if a handler throws. Each event passes its argument on untouched; with
 * no subscriber the value is simply dropped.
 */
using MauiWebApi.Models;

namespace MauiWebApi.Services;

/// <summary>
/// Carries what the web API receives to the pages; each Set… raises its event on the main thread.
/// </summary>
public class DisplayService
{
    public event Action<string> NavigateTo;
    public event Action<string> OnBroadcastReceived;
    public event Action<Product> ProductReceived;
    public event Action<(string content, EnumCommand command)> CommandReceived;
    public event Action<Products> ProductListReceived;
    public event Action<List<Products>> OnAllProductListReceived;
    public event Action<List<string>> OnPlayListReceived;
    /// <summary>
    /// A settable delegate, not an event: assigning it replaces any earlier handler instead of
    /// adding one, and any holder of the service can call it directly.
    /// </summary>
    public Action<EnumPlayControlAction> OnPlayControl { get; set; }

    public Task SetNavigateTo(string page) => MainThread.InvokeOnMainThreadAsync(() => NavigateTo?.Invoke(page));
    public Task SetBroadcastReceived(string value) => MainThread.InvokeOnMainThreadAsync(() => OnBroadcastReceived?.Invoke(value));
    public Task SetProduct(Product product) => MainThread.InvokeOnMainThreadAsync(() => ProductReceived?.Invoke(product));
    public Task SetCommand((string, EnumCommand) command) => MainThread.InvokeOnMainThreadAsync(() => CommandReceived?.Invoke(command));
    public Task SetProductList(Products product) => MainThread.InvokeOnMainThreadAsync(() => ProductListReceived?.Invoke(product));
    public Task SetAllProductList(List<Products> products) => MainThread.InvokeOnMainThreadAsync(() => OnAllProductListReceived?.Invoke(products));
    public Task SetPlayList(List<string> playList) => MainThread.InvokeOnMainThreadAsync(() => OnPlayListReceived?.Invoke(playList));
    public Task SetPlayControl(EnumPlayControlAction action) => MainThread.InvokeOnMainThreadAsync(() => OnPlayControl?.Invoke(action));
}
