/*
 * Code-behind for a modal scanning page. The constructor loads the markup and turns on the iOS
 * safe area, and the cancel handler stops scanning before popping the page off the modal stack.
 */
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace MauiWebApi;
public partial class BarcodeScannerPage : ContentPage
{
    public BarcodeScannerPage()
    {
        InitializeComponent();
        On<iOS>().SetUseSafeArea(true);
    }
    private async void CancelButton_Clicked(object sender, EventArgs e)
    {
        Console.WriteLine("取消扫码结果");
        SetScanning(false);
        await Navigation.PopModalAsync();
    }
    private void FlashlightButton_Clicked(object sender, EventArgs e)
    {
   
    }
  
    private void SwitchCameraButton_Clicked(object sender, EventArgs e)
    {
     
    }
    public void SetScanning(bool isScanning)
    {

    }
}
