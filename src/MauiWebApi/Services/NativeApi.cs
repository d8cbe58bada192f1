/*
 * Settings live in one Option object: the constructor reads option.json from the app data folder,
 * or uses defaults if it is absent, and Save overwrites that file.
 */
using System.Text;

namespace MauiWebApi.Services;

/// <summary>
/// 本机设置：启动时从应用数据目录的 JSON 文件读取，配置页保存
/// </summary>
public class NativeApi
{
    static string OptionPath => Path.Combine(FileSystem.AppDataDirectory, "option.json");

    public Option Option { get; set; }

    public NativeApi()
    {
        Option = File.Exists(OptionPath) ? JsonSerializer.Deserialize<Option>(File.ReadAllText(OptionPath)) : new Option();
    }

    public void Save() => File.WriteAllText(OptionPath, JsonSerializer.Serialize(Option));

    public static string EncodeToBase64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    public static string DecodeFromUtf8Bytes(byte[] bytes) => Encoding.UTF8.GetString(bytes);
}

public class Option
{
    public string? RennonoID { get; set; }
    public string? CurrencyChar { get; set; } = "€";
    public string? PhotoUrl { get; set; }
    public bool QuantityMerger { get; set; }
    public bool DispatchKeyEvent { get; set; }
    /// <summary>
    /// Stays empty, not null, when a saved file lacks this field, since the deserializer keeps
    /// initialized values it has nothing to set for.
    /// </summary>
    public List<string> PlayList { get; set; } = [];
}
