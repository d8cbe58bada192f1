/*
 * Shows a product, or a plain text message, pushed through _displayService, and reads it aloud.
 * OnAppearing subscribes to the service events and starts the IP task; OnDisappearing unsubscribes
 * and cancels that task. When a product arrives, it becomes Product, gets a currency prefix, and
 * loads its image. Then, on the main thread, the image column is sized and the price or name is
 * spoken. A command either sets the shown address or displays text with no image. Size changes
 * rescale the fonts.
 */
using CommunityToolkit.Maui.Views;
using MauiWebApi.Models;
using MauiWebApi.Services;

namespace MauiWebApi;
public partial class MainPage : BasePage
{
    #region 属性
    public Product Product
    {
        get => product;
        set
        {
            // Skips PropertyChanged when the incoming value equals the current one.
            if (Equals(product, value))
                return;
            product = value;
            OnPropertyChanged(nameof(Product));
        }
    }
    private Product product = new();

    #endregion
    public MainPage()
    {
        InitializeComponent();
        BindingContext = this;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _displayService.ProductReceived += OnProductReceived;
        _displayService.CommandReceived += OnCommandReceived;
        SizeChanged += OnSizeChanged;
        StartMyIPTask();
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _displayService.ProductReceived -= OnProductReceived;
        _displayService.CommandReceived -= OnCommandReceived;
        SizeChanged -= OnSizeChanged;
        // The null-conditional call tolerates the case where no token was ever created.
        CtsMyIP?.Cancel();
    }

    void OnCommandReceived((string content, EnumCommand command) commandData)
    {
        if (commandData.command == EnumCommand.IpAddress)
        {
            this.MyIP = commandData.content + ":5000";
        }
        else if (commandData.content != null)
        {
            // Any other command with non-null content is shown as a product that has only a name;
            // null content is ignored.
            Product = new Product { Name = commandData.content };
            ImageSource = null;
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // A width of 0 collapses the image column, so the text fills the star column.
                DynamicFrame.ColumnDefinitions = new()
                {
                    new ColumnDefinition { Width = 0 },//图片
                    new ColumnDefinition { Width = GridLength.Star } // 其他
                };
                await Ultis.Speak(commandData.content, NativeApi, mediaElement, false, true);
            });
        }
    }
    async void OnProductReceived(Product product)
    {
        Product = product;
        // The currency is prefixed only when it is not already in the price: with CurrencyChar
        // "€", "3.50" becomes "€ 3.50", while "€ 3.50" is left unchanged.
        if (product.Price != null && NativeApi.Option.CurrencyChar != null
            && !product.Price.Contains(NativeApi.Option.CurrencyChar))
        {
            product.Price = NativeApi.Option.CurrencyChar + " " + product.Price;
        }
        // Image is tried before Url; when both are empty, any previous image is cleared.
        if (!string.IsNullOrEmpty(product.Image))
        {
            ImageSource = await Ultis.SetImageWithMemoryCacheAsync(product.Image, true);
        }
        else if (!string.IsNullOrEmpty(product.Url))
        {
            ImageSource = await Ultis.SetImageWithMemoryCacheAsync(product.Url, false);
        }
        else
        {
            ImageSource = null;
        }
        if (product.Price != null)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // With an image, its column takes a third of the page width; for example, a Width
                // of 900 gives 300.
                if (ImageSource != null)
                {
                    DynamicFrame.ColumnDefinitions = new()
                    {
                        new ColumnDefinition { Width = Width / 3 },//图片
                        new ColumnDefinition { Width = GridLength.Star } // 其他
                    };
                }
                else
                {
                    DynamicFrame.ColumnDefinitions = new()
                    {
                        new ColumnDefinition { Width = 0 },//图片
                        new ColumnDefinition { Width = GridLength.Star } // 其他
                    };

                }
                await Ultis.Speak(product.Price, NativeApi, mediaElement, true, false);
            });
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {

                DynamicFrame.ColumnDefinitions = new()
                {
                    new ColumnDefinition { Width = 0 },//图片
                    new ColumnDefinition { Width = GridLength.Star } // 其他
                };
                // When there is no price, the name is spoken, or the fixed fallback text when Name
                // is null.
                await Ultis.Speak(product.Name ?? "No se encontró el producto", NativeApi, mediaElement, true, false);
            });
        }


    }

    void OnSizeChanged(object sender, EventArgs e)
    {
        // Width stays at 0 or below until layout, so the fonts change only for a real size. At 840
        // wide: head 42, subhead 20, name ≈44.2, price ≈46.7, foot ≈19.1.
        if (Width > 0)
        {
            HeadFontSize = Width / 20;
            SubHeadFontSize = Width / 42;
            NameFontSize = Width / 19;
            PriceFontSize = Width / 18;
            FootFontSize = Width / 44;
        }
    }
}
