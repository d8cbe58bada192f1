/*
 * Shows a product list that a display service keeps updating: single product messages are queued
 * and applied one at a time to a bound ObservableCollection, while full-list messages replace the
 * collection outright. OnAppearing subscribes to the service events and starts a background loop
 * that polls the queue every 100 ms, and OnDisappearing unsubscribes and cancels that loop, so
 * each appearance runs its own loop with a fresh token. Each queued item is a command (reset,
 * demo, or any other text shown as the total), an add, a quantity merge, an update or a delete.
 * After each item, Total and Message are refreshed and a debounced picture load starts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using MauiWebApi.Models;
using CommunityToolkit.Maui.Core.Extensions;
using NativeApi = MauiWebApi.Services.NativeApi;
using MauiWebApi.Services;

namespace MauiWebApi;

public partial class DispalyPage : BasePage
{
    private string total;
    private string message;

    /// <summary>
    /// The setter compares references, so assigning a new collection, even an empty one, always
    /// notifies the view, while adds and removes on the same instance are reported by the
    /// collection itself.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<Product> ProductList
    {
        get => productList;
        set
        {
            if (Equals(productList, value))
            {
                return;
            }
            productList = value;
            OnPropertyChanged(nameof(ProductList));
        }
    }

    public string Total
    {
        get => total;
        set
        {
            // Ordinal comparison skips the change notification when the same text arrives again.
            if (string.Equals(total, value, StringComparison.Ordinal))
            {
                return;
            }
            total = value;
            OnPropertyChanged(nameof(Total));
        }
    }

    public string Message
    {
        get => message;
        set
        {
            if (string.Equals(message, value, StringComparison.Ordinal))
            {
                return;
            }
            message = value;
            OnPropertyChanged(nameof(Message));
        }
    }

    #region 字段
    private System.Collections.ObjectModel.ObservableCollection<Product> productList = [];
    /// <summary>
    /// Filled by OnProductListReceived on the service's thread and drained only by
    /// ProcessProductQueueAsync.
    /// </summary>
    private readonly ConcurrentQueue<Products> _productQueue = new();
    /// <summary>
    /// Replaced on every OnAppearing and cancelled in OnDisappearing, so it always belongs to the
    /// loop of the current appearance.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource =new();
    private Task _backgroundTask = null!;
    /// <summary>
    /// Held around each write to ProductList so list changes do not overlap.
    /// </summary>
    private readonly SemaphoreSlim _semaphore= new(1, 1);    // 初始值和最大值都为 1
    private string _lastImageKey;                 // 上一次设置的 image 或 url
    /// <summary>
    /// Each new picture key cancels the previous source, so only the latest request within the
    /// debounce window loads.
    /// </summary>
    private CancellationTokenSource _debounceCts; // 用于 image 设置防抖的 CTS
    /// <summary>
    /// Set while the demo loop runs, so a second demo command does not start another loop.
    /// </summary>
    private bool _isBusy;
    #endregion

    #region 构造函数和事件处理
    public DispalyPage()
    {
        InitializeComponent();
        // The item template is built in code, because each row's background depends on a converter
        // looked up at run time.
        MyCollectionView.ItemTemplate = CreateProductItemTemplate();
        BindingContext = this;

        StartMyIPTask();  //获取本机IP
    }


    protected override void OnAppearing()
    {
        base.OnAppearing();
        _displayService.ProductListReceived += OnProductListReceived;
        _displayService.OnAllProductListReceived += OnAllProductListReceived;
        SizeChanged += OnSizeChanged;
        _cancellationTokenSource = new CancellationTokenSource();
        // The loop captures the token of this appearance's source, so cancelling it later stops
        // only this loop.
        _backgroundTask = Task.Run(() => ProcessProductQueueAsync(_cancellationTokenSource.Token));
        StartMyIPTask();  //获取本机IP
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _displayService.ProductListReceived -= OnProductListReceived;
        _displayService.OnAllProductListReceived -= OnAllProductListReceived;
        SizeChanged -= OnSizeChanged;
        // Cancellation ends the loop at its next check or delay, but the task is not awaited, so
        // an item already being applied can still finish after the page has gone.
        _cancellationTokenSource.Cancel();
        _backgroundTask = null;
        CtsMyIP?.Cancel();
    }

    /// <summary>
    /// The collection is replaced first, so an empty message clears the display while Total keeps
    /// its old text. The total comes from the last item, and only when that item's total is not
    /// blank.
    /// </summary>
    private void OnAllProductListReceived(List<Products> products)
    {
        // Clear the existing list if needed
        ProductList = [];

        // Update the collection with the new product(s)
        products.ForEach(ProductList.Add);

        if (products.Count == 0)
        {
            return;
        }

        // Scroll the collection view to the specified item
        MainThread.BeginInvokeOnMainThread(() =>
        {
            MyCollectionView.ScrollTo(ProductList.Last(), null, ScrollToPosition.End, false);
        });

        // Update the total value if needed
        if (!string.IsNullOrWhiteSpace(products.Last().Total))
        {
            Total = $"Total {products.Last().Total}";
        }
    }

    /// <summary>
    /// ConcurrentQueue lets the service add items from its own thread while the background loop
    /// removes them.
    /// </summary>
    private void OnProductListReceived(Products product)
    {
        // 将图片数据和商品信息放入队列中
        _productQueue.Enqueue(product);
    }

    /// <summary>
    /// Awaiting the main-thread call means each item is fully applied before the next is dequeued,
    /// so items are handled in arrival order. If cancellation comes during the delay, the loop
    /// breaks. Any other error is logged and the loop goes on.
    /// </summary>
    private async Task ProcessProductQueueAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                if (_productQueue.IsEmpty)
                {
                    await Task.Delay(100, cancellationToken);
                    continue;
                }

                if (_productQueue.TryDequeue(out var product))
                {
                    // The bound list and properties are changed on the main thread.
                    await MainThread.InvokeOnMainThreadAsync(() => ProcessProductAsync(product));
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in background queue processing: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// A non-blank Command takes precedence over all product fields. "reset" clears everything,
    /// "demo" starts the sample feed, and any other text is shown verbatim as the total.
    /// </summary>
    private async Task ProcessProductAsync(Products product)
    {
        try
        {
            // 处理命令部分
            if (!string.IsNullOrWhiteSpace(product.Command))
            {
                if (product.Command == "reset")
                {
                    await _semaphore.WaitAsync();
                    try { ProductList = []; }
                    finally { _semaphore.Release(); }

                    Total = "";
                    Message = "";
                    // A reset also clears the picture and forgets its key, so the same key sent
                    // right after loads it again.
                    ImageSource = null;
                    _lastImageKey = null;
                    return;
                }

                if (product.Command == "demo")
                {
                    await _semaphore.WaitAsync();
                    try { ProductList = []; }
                    finally { _semaphore.Release(); }

                    Total = "";
                    // Not awaited, because it is async void. It runs on while this method returns,
                    // and it feeds items back through the queue.
                    StartAddingProductsAsync();
                    return;
                }

                Total = product.Command;
                return;
            }

            if (product != null)
            {
                // 确保价格包含货币符号
                if (product.Price != null &&
                    NativeApi.Option.CurrencyChar != null &&
                    !product.Price.Contains(NativeApi.Option.CurrencyChar))
                {
                    product.Price = NativeApi.Option.CurrencyChar + " " + product.Price;
                }

                // 检查数量合并（ProductList 有写操作，用信号量保护）
                Product matchedItem = (product.ID == 0 && NativeApi.Option.QuantityMerger)
                    ? ProductList.FirstOrDefault(a => a.Name == product.Name && a.Price == product.Price)
                    : null;

                if (matchedItem != null)
                {
                    // A missing quantity counts as 1 on both sides. An existing null plus an
                    // incoming 2 gives 3.
                    matchedItem.Quantity = (matchedItem.Quantity ?? 1) + (product.Quantity ?? 1);

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        MyCollectionView.ScrollTo(matchedItem, null, ScrollToPosition.End, false);
                    });
                }
                else
                {
                    if (product.ID == 0)
                    {
                        // The new ID is the highest ID plus one. For example, with lines 1, 2 and 4
                        // in the list, the new line gets ID 5.
                        product.ID = ProductList.Where(a => a is not null).Select(a => a.ID).DefaultIfEmpty().Max() + 1;
                        await _semaphore.WaitAsync();
                        try { ProductList.Add(product); }
                        finally { _semaphore.Release(); }
                    }
                    else
                    {
                        // A non-zero ID names an existing line to update or delete. An unknown ID
                        // is added as a new line unless it is marked as a delete.
                        matchedItem = ProductList.Where(a => a is not null).FirstOrDefault(x => x.ID == product.ID);

                        if (matchedItem != null)
                        {
                            if (product.IsDelete)
                            {
                                await _semaphore.WaitAsync();
                                try { ProductList.Remove(matchedItem); }
                                finally { _semaphore.Release(); }
                                // A delete still carries the new total and message.
                                if (!string.IsNullOrWhiteSpace(product.Total)) Total = $"Total {product.Total}";
                                Message = product.Message ?? Message;
                                return;
                            }

                            // The fields are copied onto the existing instance, so the line keeps
                            // its place in the list and its ID.
                            matchedItem.BarCode = product.BarCode;
                            matchedItem.Name = product.Name;
                            matchedItem.Price = product.Price;
                            matchedItem.Remark = product.Remark;
                            matchedItem.Quantity = product.Quantity;
                            matchedItem.Url = product.Url;
                            matchedItem.Image = product.Image;
                        }
                        else if (!product.IsDelete)
                        {
                            await _semaphore.WaitAsync();
                            try { ProductList.Add(product); }
                            finally { _semaphore.Release(); }
                        }
                    }

                    // Scrolls to the updated line if one matched, or else to the newly added
                    // product.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        MyCollectionView.ScrollTo(matchedItem ?? product, null, ScrollToPosition.End, false);
                    });
                }

                // 图片加载 fire-and-forget, started on this (main) thread so the key and debounce
                // fields change in arrival order
                _ = SetProductImageAsync(product);
            }

            // 更新总价和消息
            if (product != null && !string.IsNullOrWhiteSpace(product.Total))
            {
                Total = $"Total {product.Total}";
            }
            // A null message keeps the previous text, while an empty one clears it.
            Message = product?.Message ?? Message;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error processing product: " + ex.Message);
            Message = "Failed to process product: " + ex.Message;
        }
    }

    /// <summary>
    /// The key prefers Image over Url. When there is no Url but there is a barcode and a PhotoUrl,
    /// a URL is built; for example, PhotoUrl "P" and barcode "123" give "P/123.jpg".
    /// </summary>
    private async Task SetProductImageAsync(Products product)
    {
        // 决定 imageKey
        if (string.IsNullOrWhiteSpace(product.Url) &&
            !string.IsNullOrWhiteSpace(product.BarCode) &&
            !string.IsNullOrWhiteSpace(NativeApi.Option.PhotoUrl))
        {
            product.Url = NativeApi.Option.PhotoUrl + "/" + product.BarCode + ".jpg";
        }

        var key = product.Image ?? product.Url ?? string.Empty;

        // 如果和上一次相同则跳过（解决重复请求）
        if (_lastImageKey == key)
        {
            return;
        }

        // The key is recorded before the delay, so a later request with a different key cancels
        // this one, and one with the same key is skipped.
        _lastImageKey = key;

        // 取消上一次防抖计时，创建新的 CTS
        _debounceCts?.Cancel();
        _debounceCts = new CancellationTokenSource();
        var token = _debounceCts.Token;

        try
        {
            // 稍微延迟以合并快速连续的 update（防抖）
            await Task.Delay(300, token);
            if (token.IsCancellationRequested) return;

            if (!string.IsNullOrEmpty(product.Image))
            {
                var image = await Ultis.SetImageWithMemoryCacheAsync(product.Image, true);
                // The token is checked again after loading, so a load that finishes late cannot
                // overwrite a newer picture.
                if (!token.IsCancellationRequested) ImageSource = image;
            }
            else if (!string.IsNullOrEmpty(product.Url))
            {
                var image = await Ultis.SetImageWithMemoryCacheAsync(product.Url, false);
                if (!token.IsCancellationRequested) ImageSource = image;
            }
            else
            {
                // Neither an image nor a URL means the key is empty, so the picture is cleared.
                ImageSource = null;
            }
        }
        catch (TaskCanceledException)
        {
            // 防抖被取消：忽略
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error updating ImageSource: " + ex.Message);
        }
    }
    #endregion

    #region 辅助方法
    /// <summary>
    /// Produces 99 sample items, IDs 1 to 99, one every 300 ms. The items go through the normal
    /// queue, so each one is added as a line with an unknown ID.
    /// </summary>
    private async void StartAddingProductsAsync()
    {
        try
        {
            if (_isBusy) return;
            _isBusy = true;
            int counter = 1;
            while (counter < 100)
            {
                var dummyProduct = new Products
                {
                    Name = $"商品 {counter}",
                    Price = $"{NativeApi.Option.CurrencyChar} {counter * 10}",
                    Remark = $"这是商品 {counter} 的备注",
                    ID = counter,
                    BarCode = counter.ToString()
                };

                OnProductListReceived(dummyProduct);

                // Sums the prices in the list as it stands. "$ 10" loses its leading "$", and "
                // 10" parses as 10. A price that cannot be parsed ends the demo through the catch
                // below.
                Total = $"Total {NativeApi.Option.CurrencyChar} {ProductList.Sum(p => decimal.Parse(p.Price?.TrimStart(NativeApi.Option.CurrencyChar?.ToCharArray()) ?? "0"))}";
                Message = $"Son {ProductList.Count} productos.";

                counter++;
                await Task.Delay(300);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error in demo: " + ex.Message);
        }
        // Cleared after both normal completion and an error, so the demo can be started again.
        _isBusy = false;
    }

    private void OnSizeChanged(object sender, EventArgs e)
    {
        double width = this.Width;
        // Width is not positive until the page has been laid out. A width of 1200 gives font sizes
        // of 40, about 54.5 and 30.
        if (width > 0)
        {
            HeadFontSize = width / 30;
            PriceFontSize = width / 22;
            FootFontSize = width / 40;
        }
    }
    #endregion

    #region 商品列表项模板
    /// <summary>
    /// Each row is a framed four-column grid: ID (30), name (the remaining width), quantity (60)
    /// and price (100). The frame's background is bound to ID through ZebraStripeConverter.
    /// </summary>
    private DataTemplate CreateProductItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var frame = new Frame
            {
                Padding = new Thickness(3),
                CornerRadius = 10,
                HasShadow = false,
                BorderColor = Colors.LightGray
            };
            // 按 ID 交替背景色
            frame.SetBinding(VisualElement.BackgroundColorProperty, "ID",
                converter: FindResource("ZebraStripeConverter") as IValueConverter);

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(30)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(60)),
                    new ColumnDefinition(new GridLength(100))),
                Padding = new Thickness(5)
            };

            var idLabel = new Label
            {
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Colors.DarkBlue
            };
            idLabel.SetBinding(Label.TextProperty, "ID");
            Grid.SetColumn(idLabel, 0);
            grid.Children.Add(idLabel);

            var nameLabel = new Label
            {
                FontSize = 18,
                VerticalOptions = LayoutOptions.Center,
                TextColor = new Color(0.2f, 0.2f, 0.2f, 1f)
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetColumn(nameLabel, 1);
            grid.Children.Add(nameLabel);

            var quantityLabel = new Label
            {
                FontSize = 18,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Colors.DarkGreen
            };
            quantityLabel.SetBinding(Label.TextProperty, "Quantity");
            Grid.SetColumn(quantityLabel, 2);
            grid.Children.Add(quantityLabel);

            var priceLabel = new Label
            {
                FontSize = 18,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Colors.DarkBlue,
                Margin = new Thickness(0, 0, 10, 0)
            };
            priceLabel.SetBinding(Label.TextProperty, "Price");
            Grid.SetColumn(priceLabel, 3);
            grid.Children.Add(priceLabel);

            frame.Content = grid;
            return frame;
        });
    }

    /// <summary>
    /// Looks in the page's resources first, then in the application's, and returns null when
    /// neither has the key.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }
        return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value) ? value : null;
    }
    #endregion
}
