/// <summary>
/// Relays scan results to subscribers via a static event; StartScan only shows a "not supported"
/// alert and completes immediately.
/// </summary>
public static class BarcodeScannerManager
{
    // 定义一个事件来处理扫描结果
    public static event Action<string> OnBarcodeResult;

    public static void OnHandleBarcodeResult(string result)
    {
        OnBarcodeResult?.Invoke(result);
    }

    // 启动扫描
    public static Task StartScan()
    {
        // 显示提示
        Application.Current?.MainPage?.DisplayAlert("Alert", "This platform is not supported", "Ok");
        return Task.CompletedTask;
    }
}
