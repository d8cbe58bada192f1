using System.Net;
using Microsoft.Maui.Controls;
using Xunit;
using static MauiWebApi.Tests.On;

namespace MauiWebApi.Tests;

public class WebApiTests
{
    [Fact]
    public void ProductIsShownAndSpokenOnMainPageWithTheCurrencyOnce()
    {
        Go("MainPage");
        Assert.Equal(HttpStatusCode.OK, Post("product", new { name = "Queso", remark = "curado", price = "4.50" }));
        Shows("label: Queso\nlabel: curado\nlabel: € 4.50\n");
        // A bare price gets the currency prefix; the next product's price already carries it, and
        // the screen shows it once, not twice.
        Eventually(() => Speech.ToString().Contains("say: € 4.50"));

        Post("product", new { name = "Vino", price = "€ 7.00", image = Convert.ToBase64String("GIF89a"u8.ToArray()) });
        Shows("image: StreamImageSource\nlabel: Vino\nlabel: \nlabel: € 7.00\n");
        var frame = (Grid)Phone.Run(() => Phone.Shell.CurrentPage.FindByName("DynamicFrame"));
        // With an image, the frame's first column takes a third of the page width.
        Eventually(() => Phone.Run(() => frame.ColumnDefinitions[0].Width.Value) == Phone.Shell.CurrentPage.Width / 3);

        Post("product", new { name = "Sin precio" });
        // Without a price, the product name is what gets spoken.
        Shows("image: (none)\nlabel: Sin precio\n");
        Eventually(() => Speech.ToString().Contains("say: Sin precio"));
    }

    [Fact]
    public void TextCommandIsShownAndSpokenAndAddressCommandFillsTheFooter()
    {
        Go("MainPage");
        Post("command?content=Bienvenido&command=Text");
        Shows("label: Bienvenido\n");
        Eventually(() => Speech.ToString().Contains("say: Bienvenido"));
        Post("command?content=127.0.0.9&command=IpAddress");
        Shows("label: 127.0.0.9:5000\n");
    }

    [Fact]
    public void ProductsAddALineWithTotalAndMessage()
    {
        Go("DispalyPage");
        Post("products", new { command = "reset" });
        Post("products", new { command = "listo" });
        Shows("label: listo\n");
        var lines = Phone.Run(() => ((DispalyPage)Phone.Shell.CurrentPage).ProductList);
        var onMainThread = new List<bool>();
        lines.CollectionChanged += (_, _) => onMainThread.Add(!Phone.IsDispatchRequired);
        Post("products", new { name = "Pan", price = "0.80", quantity = 2, total = "€ 1.60", message = "Gracias" });
        Shows("item: 1 | Pan | 2 | € 0.80\n");
        Shows("label: Total € 1.60\nlabel: Gracias\n");
        // Exactly one change to the line collection, made on the main thread.
        Assert.Equal([true], onMainThread);
    }

    [Fact]
    public void DisplayLinesMergeReplaceDeleteAndReset()
    {
        Go("DispalyPage");
        Post("products", new { command = "reset" });
        NativeApi.Option.QuantityMerger = true;
        try
        {
            Post("products", new { name = "Agua", price = "0.50" });
            Post("products", new { name = "Agua", price = "0.50", quantity = 2 });
            Post("products", new { name = "Sal", price = "0.30" });
            // With QuantityMerger on, a repeated name adds to the first line: no quantity counts
            // as one, so 1 + 2 gives 3, while a line posted without a quantity shows an empty
            // column.
            Shows("item: 1 | Agua | 3 | € 0.50\nitem: 2 | Sal |  | € 0.30\n");

            Post("products", new { id = 2, name = "Azúcar", price = "1.10", quantity = 4 });
            Shows("item: 2 | Azúcar | 4 | € 1.10\n");
            Post("products", new { id = 1, isDelete = true, total = "€ 4.40", message = "Borrado" });
            Shows("label: Total € 4.40\nlabel: Borrado\n");
            Post("products", new { name = "Miel", price = "2.00" });
            Shows("item: 2 | Azúcar | 4 | € 1.10\nitem: 3 | Miel |  | € 2.00\n");
            Post("products", new { id = 9, isDelete = true, name = "Fantasma" });
            // A delete for an id that has no line adds nothing, not even its name.
            Post("products", new { command = "€ 4.40" });
            Shows("label: € 4.40\n");
            var screen = Screen;
            Assert.DoesNotContain("Agua", screen);
            Assert.DoesNotContain("Fantasma", screen);

            Post("products", new { command = "reset" });
            // Reset clears both the lines and the command label.
            Eventually(() => !Screen.Contains("item:") && !Screen.Contains("€ 4.40"));
        }
        finally
        {
            NativeApi.Option.QuantityMerger = false;
        }
    }

    [Fact]
    public void AllProductsReplaceTheListAndShowTheLastTotal()
    {
        Go("DispalyPage");
        Post("products", new { name = "Viejo", price = "1" });
        Shows("| Viejo |");
        Post("allproducts", new[] { new { id = 1, name = "Leche", price = "€ 1.15", total = "" }, new { id = 2, name = "Café", price = "€ 3.45", total = "€ 4.60" } });
        Shows("item: 1 | Leche |  | € 1.15\nitem: 2 | Café |  | € 3.45\n");
        // The total shown is the last item's.
        Shows("label: Total € 4.60\n");
        Assert.DoesNotContain("Viejo", Screen);
    }

    [Fact]
    public void PlayListPlaysInOrderSkippingMissingFilesThenTheSavedPlayList()
    {
        Go("PlayerPage");
        var clip = Path.Combine(Phone.AppDataDirectory, "clip.mp4");
        // An empty file is enough: the relative name clip.mp4 is played from the app data folder
        // by its full path, as the skip below shows.
        File.WriteAllText(clip, "");
        NativeApi.Option.PlayList = ["http://127.0.0.1/bucle.mp4"];
        try
        {
            Post("playlist", new[] { "http://127.0.0.1/uno.mp4", "/no/such/file.mp4", "clip.mp4" });
            Shows("media: http://127.0.0.1/uno.mp4 (Playing)");
            Post("playcontrol/Skip");
            Shows($"media: {clip} (Playing)");
            Post("playcontrol/Skip");
            // Once the posted list runs out, the saved play list plays.
            Shows("media: http://127.0.0.1/bucle.mp4 (Playing)");

            // A saved play list with nothing playable is tried once, not without end.
            NativeApi.Option.PlayList = ["/no/such/saved.mp4"];
            // This list and the saved one both hold only missing files; the next post playing at
            // once shows the player did not keep cycling through them.
            Post("playlist", new[] { "/no/such/file.mp4" });
            Post("playlist", new[] { "http://127.0.0.1/dos.mp4" });
            Shows("media: http://127.0.0.1/dos.mp4 (Playing)");
        }
        finally
        {
            NativeApi.Option.PlayList = [];
        }
    }

    [Fact]
    public void PlayControlAndThePageButtonsActOnThePlayer()
    {
        Go("PlayerPage");
        Post("playlist", new[] { "http://127.0.0.1/uno.mp4" });
        Shows("(Playing)");
        Post("playcontrol/Pause");
        Shows("media: http://127.0.0.1/uno.mp4 (Paused)");
        Post("playcontrol/Resume");
        Shows("(Playing)");
        Phone.Command("tap");
        Phone.Command("tap Pause");
        Shows("(Paused)");
        Phone.Command("tap");
        // The Pause button flips between pausing and playing, so the second tap resumes.
        Phone.Command("tap Pause");
        Shows("(Playing)");
        Post("playcontrol/Mute");
        Shows("(Playing, muted)");
        Phone.Command("tap");
        Phone.Command("tap Mute");
        Post("playcontrol/Stop");
        Shows("media: http://127.0.0.1/uno.mp4 (Stopped)");
    }

    [Fact]
    public void NavigateShowsThePageAndARepeatChangesNothing()
    {
        Go("MainPage");
        Assert.Equal(HttpStatusCode.OK, Post("navigate/PlayerPage"));
        Shows("(PlayerPage)");
        Assert.Equal(HttpStatusCode.OK, Post("navigate/PlayerPage"));
        Shows("(PlayerPage)");
    }

    [Fact]
    public void ScanIsLookedUpLikeAScannedCode()
    {
        NativeApi.Option.RennonoID = "127.0.0.1";
        Go("MainPage");
        Post("scan?code=8410000000031");
        Shows("label: Agua mineral 1,5L\nlabel: \nlabel: € 0.60\n");
    }

    [Fact]
    public void BadRequestsAnswer400AndChangeNothing()
    {
        Go("MainPage");
        Post("command?content=Quieto&command=Text");
        Shows("label: Quieto\n");
        var before = Screen;
        Assert.Equal(HttpStatusCode.BadRequest, Post("playcontrol/Rewind"));
        Assert.Equal(HttpStatusCode.BadRequest, Post("command?content=Otro&command=Shout"));
        Assert.Equal(HttpStatusCode.BadRequest, Post("product"));
        // The wait gives any update queued by mistake time to reach the screen before it is
        // compared.
        Thread.Sleep(300);
        Assert.Equal(before, Screen);
    }
}
