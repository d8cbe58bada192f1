namespace MauiWebApi;

/// <summary>
/// 配置页：编辑 NativeApi.Option，保存到应用数据目录
/// </summary>
public partial class ConfigPage : BasePage
{
    public ConfigPage()
    {
        InitializeComponent();
        BindingContext = this;
        PlayList.Text = string.Join("\n", NativeApi.Option.PlayList);
    }

    void OnSaveClicked(object sender, EventArgs e)
    {
        // One entry a line; blank lines are dropped.
        NativeApi.Option.PlayList = PlayList.Text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        NativeApi.Save();
    }
}
