/*
 * Maps an int to a row background: even values, e.g. 4, give WhiteSmoke; odd values and anything
 * not an int give White; converting back throws.
 */
using System.Globalization;

namespace MauiWebApi;

/// <summary>
/// 按行 ID 交替背景色：奇数行与偶数行各一种浅色
/// </summary>
public class ZebraStripeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is int id && id % 2 == 0 ? Colors.WhiteSmoke : Colors.White;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException("ConvertBack is not implemented.");
    }
}
