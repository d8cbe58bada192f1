/*
 * A Product extended with optional command, total and message text.
 */
namespace MauiWebApi.Models;

/// <summary>
/// 商品行：带命令、合计与消息
/// </summary>
public class Products : Product
{
    public string? Command { get; set; }
    public string? Total { get; set; }
    public string? Message { get; set; }
}
