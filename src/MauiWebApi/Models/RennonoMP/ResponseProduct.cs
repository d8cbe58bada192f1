/*
 * Response shapes carrying a Guid token: a bare token, or a message with optional items of
 * barcode, name and decimal unit price.
 */
namespace MauiWebApi.Models.RennonoMP;

public class ResponseToken
{
    public Guid Token { get; set; }
}

public class ResponseProduct
{
    public string? Message { get; set; }
    public Guid Token { get; set; }
    public List<ResponseProductItem>? Items { get; set; }
}

public class ResponseProductItem
{
    public string? BarCode { get; set; }
    public string? ProductName { get; set; }
    public decimal UnitPrice { get; set; }
}
