/*
 * Binding converter that turns a color string into a MAUI Color. It tries, in order, "#" hex of
 * length 7 or 9, rgba(r, g, b, a) text, and a case-insensitive name table. Null, blank,
 * non-string, unmatched input and any exception from parsing all give Transparent. It is one-way;
 * ConvertBack throws.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace MauiWebApi;
public class StringToColorConverter : IValueConverter
{

    /// <summary>
    /// Uses a case-insensitive comparer, so "red", "Red" and "RED" all match.
    /// </summary>
    private static readonly Dictionary<string, Color> NamedColors = new(StringComparer.OrdinalIgnoreCase)
    {
        {"Transparent", Colors.Transparent},
        {"Black", Colors.Black},
        {"White", Colors.White},
        {"Red", Colors.Red},
        {"Green", Colors.Green},
        {"Blue", Colors.Blue},
        {"Yellow", Colors.Yellow},
        {"Purple", Colors.Purple},
        {"Gray", Colors.Gray},
        {"Orange", Colors.Orange},
        {"Pink", Colors.Pink},
        {"Brown", Colors.Brown},
        {"Cyan", Colors.Cyan},
        {"Lime", Colors.Lime},
        {"Magenta", Colors.Magenta},
        {"Teal", Colors.Teal},
        {"Navy", Colors.Navy},
        {"Olive", Colors.Olive},
        {"Maroon", Colors.Maroon},
        {"Silver", Colors.Silver}
    };

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string colorString && !string.IsNullOrWhiteSpace(colorString))
        {
            try
            {
                // Hex is checked first, by length only: "#FF0000" (7) and "#80FF0000" (9) pass,
                // while "#F00" falls through to the later checks.
                if (IsArgbFormat(colorString))
                {
                    return Color.FromArgb(colorString);
                }
                else if (IsRgbaFormat(colorString))
                {
                    return ParseRgba(colorString);
                }
                else if (NamedColors.TryGetValue(colorString, out var namedColor))
                {
                    return namedColor;
                }
            }
            catch
            {
                // Any exception thrown while parsing yields Transparent, the same result as
                // unmatched input.
                return Colors.Transparent;
            }
        }
        return Colors.Transparent; // 默认颜色
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException("ConvertBack is not implemented.");
    }

    /// <summary>
    /// 判断是否为 #ARGB 格式的颜色字符串
    /// </summary>
    private bool IsArgbFormat(string colorString)
    {
        // #ARGB 格式，长度为 7 或 9
        return colorString.StartsWith("#") &&
               (colorString.Length == 7 || colorString.Length == 9);
    }

    /// <summary>
    /// 判断是否为 rgba(r, g, b, a) 格式的颜色字符串
    /// </summary>
    private bool IsRgbaFormat(string colorString)
    {
        // Alpha must be 0, 1, or a fraction such as .5 or 0.25, so "1.0" and the three-value
        // rgb(...) form do not match. Components may have up to three digits, so 999 passes here
        // and is clamped later.
        var rgbaRegex = new Regex(@"^rgba\(\s*\d{1,3}\s*,\s*\d{1,3}\s*,\s*\d{1,3}\s*,\s*(0|1|0?\.\d+)\s*\)$", RegexOptions.IgnoreCase);
        return rgbaRegex.IsMatch(colorString);
    }

    /// <summary>
    /// 解析 rgba(r, g, b, a) 格式的颜色字符串为 Maui Color
    /// </summary>
    private Color ParseRgba(string colorString)
    {
        // 提取数值
        var rgbaRegex = new Regex(@"rgba\(\s*(\d{1,3})\s*,\s*(\d{1,3})\s*,\s*(\d{1,3})\s*,\s*(0|1|0?\.\d+)\s*\)", RegexOptions.IgnoreCase);
        // The pattern is unanchored, but it runs only after IsRgbaFormat has matched the whole
        // string.
        var match = rgbaRegex.Match(colorString);
        if (match.Success)
        {
            int r = int.Parse(match.Groups[1].Value);
            int g = int.Parse(match.Groups[2].Value);
            int b = int.Parse(match.Groups[3].Value);
            // Invariant culture makes "." the decimal separator whatever the device locale is.
            float a = float.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture);

            // 确保数值在有效范围内
            r = Math.Clamp(r, 0, 255);
            // For example, rgba(300, 128, 0, .5) clamps r to 255, giving FromRgba(1, ≈0.502, 0,
            // 0.5).
            g = Math.Clamp(g, 0, 255);
            b = Math.Clamp(b, 0, 255);
            a = Math.Clamp(a, 0.0f, 1.0f);
            // FromRgba takes components from 0 to 1, so each byte value is divided by 255f.
            return Color.FromRgba(r / 255f, g / 255f, b / 255f, a);
        }
        return Colors.Transparent;
    }
}
