/*
 * Product holds one item's data and raises PropertyChanged each time a setter stores a value that
 * differs from the current one. Every setter compares the new value with its backing field,
 * returns early on a match, and otherwise assigns and then notifies with the property's name, so
 * listeners hear only of real changes. The constructors assign through these setters, but no
 * handler can be subscribed yet, so construction raises no visible events.
 */
using BootstrapBlazor.Components;
using System.ComponentModel;

namespace MauiWebApi.Models;

/// <summary>
/// 产品
/// </summary>
[DisplayName("产品")]
public class Product : INotifyPropertyChanged
{
    /// <summary>
    /// Backing fields are read and written only by their matching properties, and writing one
    /// directly would change state without any notification.
    /// </summary>
    private int _id;
    private string? _barCode;
    private string? _name;
    private string? _remark;
    /// <summary>
    /// Price is kept as text, so change detection is plain string equality: "5" and "5.0" count as
    /// different and switching between them notifies.
    /// </summary>
    private string? _price;
    private string? _image;
    private string? _url;
    private decimal? _quantity;
    private bool _isDelete;

    /// <summary>
    /// 构造函数
    /// </summary>
    public Product()
    {
    }

    /// <summary>
    /// 方法之构造函数
    /// </summary>
    /// <param name="productName"></param>
    /// <param name="price"></param>
    public Product(string productName, string price)
    {
        Name = productName;
        Price = price;
    }

    /// <summary>
    /// 方法之构造函数
    /// </summary>
    /// <param name="productName">商品名称</param>
    /// <param name="remark">商品备注</param>
    /// <param name="price">商品单价</param>
    /// <param name="image">Base64商品小图</param>
    /// <param name="url">商品大图Url</param>
    public Product(string productName, string remark, string price, string image, string url)
    {
        Name = productName;
        Remark = remark;
        Price = price;
        Image = image; Url = url;
    }

    /// <summary>
    /// 序号
    /// </summary>
    [DisplayName("序号")]
    public int ID
    {
        get => _id;
        set
        {
            // The early return skips notification for writes that change nothing, such as a bound
            // control writing back the value it just read.
            if (_id == value) return;
            _id = value;
            OnPropertyChanged(nameof(ID));
        }
    }

    /// <summary>
    /// 条码
    /// </summary>
    [DisplayName("条码")]
    public string? BarCode
    {
        get => _barCode;
        set
        {
            // Ordinal comparison is exact and case-sensitive, and null equals null: "abc" to "ABC"
            // notifies, while setting null twice notifies once.
            if (string.Equals(_barCode, value, StringComparison.Ordinal)) return;
            _barCode = value;
            OnPropertyChanged(nameof(BarCode));
        }
    }

    /// <summary>
    /// 商品名称
    /// </summary>
    [DisplayName("商品名称")]
    public string? Name
    {
        get => _name;
        set
        {
            if (string.Equals(_name, value, StringComparison.Ordinal)) return;
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    /// <summary>
    /// 备注
    /// </summary>
    [DisplayName("备注")]
    public string? Remark
    {
        get => _remark;
        set
        {
            if (string.Equals(_remark, value, StringComparison.Ordinal)) return;
            _remark = value;
            OnPropertyChanged(nameof(Remark));
        }
    }

    /// <summary>
    /// 价格
    /// </summary>
    [DisplayName("价格")]
    public string? Price
    {
        get => _price;
        set
        {
            if (string.Equals(_price, value, StringComparison.Ordinal)) return;
            _price = value;
            OnPropertyChanged(nameof(Price));
        }
    }

    /// <summary>
    /// Base64编码图片
    /// </summary>
    [DisplayName("Base64编码图片")]
    public string? Image
    {
        get => _image;
        set
        {
            if (string.Equals(_image, value, StringComparison.Ordinal)) return;
            _image = value;
            OnPropertyChanged(nameof(Image));
        }
    }

    /// <summary>
    /// 商品图片Url
    /// </summary>
    [DisplayName("商品图片 Url")]
    public string? Url
    {
        get => _url;
        set
        {
            if (string.Equals(_url, value, StringComparison.Ordinal)) return;
            _url = value;
            OnPropertyChanged(nameof(Url));
        }
    }

    /// <summary>
    /// 数量
    /// </summary>
    [DisplayName("数量")]
    public decimal? Quantity
    {
        get => _quantity;
        set
        {
            // Nullable.Equals treats two nulls as equal but null and 0 as different, so moving
            // from null to 0 raises an event.
            if (Nullable.Equals(_quantity, value)) return;
            _quantity = value;
            OnPropertyChanged(nameof(Quantity));
        }
    }

    /// <summary>
    /// 删除
    /// </summary>
    [DisplayName("删除")]
    public bool IsDelete
    {
        get => _isDelete;
        set
        {
            if (_isDelete == value) return;
            _isDelete = value;
            OnPropertyChanged(nameof(IsDelete));
        }
    }

    /// <summary>
    /// The field target puts the attribute on the event's delegate field, which keeps subscriber
    /// lists out of field-based serialization.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Protected so derived types can raise notifications for their own properties.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        // The null-conditional invoke does nothing when there are no subscribers, and it reads the
        // delegate only once.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
