/*
 * Exercises two helper areas without any screen: the NorneZaConfig site list, with its Base64 and
 * JSON round trips and their fallback to the default sites, and the colour converters that turn
 * text into colours and row numbers into stripes. Each test builds its own objects, so no state is
 * shared between them.
 */
using System.Globalization;
using MauiPlus;
using Microsoft.Maui.Graphics;
using Xunit;

namespace MauiWebApi.Tests;

public class NorneZaConfigTests
{
    [Fact]
    public void Base64KeepsAnAddedSiteAndBadTextGivesTheDefaults()
    {
        var config = new NorneZaConfig();
        config.SetUrl("Shop", "shop.example");
        var back = NorneZaConfig.FromBase64String(config.ToBase64String());
        Assert.Equal("shop.example", back.GetUrl("Shop"));
        // The count check shows the round trip neither added a site nor dropped one.
        Assert.Equal(config.Sites.Count, back.Sites.Count);

        var defaults = NorneZaConfig.FromBase64String("not base64!");
        Assert.Equal(new NorneZaConfig().Sites.Select(s => s.Name), defaults.Sites.Select(s => s.Name));
    }

    [Fact]
    public void SitesAreChangedAddedAndRemovedByName()
    {
        var config = new NorneZaConfig();
        var count = config.Sites.Count;
        config.SetUrl("Default", "b.example");
        config.SetUrl("New", "new.example");
        config.RemoveSite("Dev");
        Assert.Equal("b.example", config.GetUrl("Default"));
        Assert.Equal("new.example", config.GetUrl("New"));
        Assert.Null(config.GetUrl("Dev"));
        // Changing Default adds nothing, New adds one and removing Dev takes one away, so the
        // count ends where it began.
        Assert.Equal(count, config.Sites.Count);
    }

    [Fact]
    public void BadJsonGivesTheDefaults()
    {
        Assert.Equal("a.apps.example", NorneZaConfig.FromString("{ not json").GetUrl("Default"));
    }
}

public class ConverterTests
{
    static Color ToColor(string text) =>
        (Color)new StringToColorConverter().Convert(text, typeof(Color), null, CultureInfo.InvariantCulture);

    [Fact]
    public void StringToColorReadsHexRgbaAndNamesElseTransparent()
    {
        Assert.Equal(Colors.Red, ToColor("#FF0000"));
        // With eight hex digits the first pair is alpha: 0x80 is 128, giving an alpha of 128/255,
        // about 0.502, over pure red.
        Assert.Equal(new Color(1f, 0f, 0f, 0x80 / 255f), ToColor("#80FF0000"));
        Assert.Equal(new Color(1f, 0f, 0f, 0.5f), ToColor("rgba(255, 0, 0, 0.5)"));
        Assert.Equal(Colors.Navy, ToColor("nAvY"));
        Assert.Equal(Colors.Transparent, ToColor("no colour"));
    }

    [Fact]
    public void ZebraStripeGivesOddAndEvenLinesTwoColours()
    {
        var zebra = new ZebraStripeConverter();
        // Only parity counts: rows 1 and 3 must match and row 2 must differ.
        var odd = zebra.Convert(1, typeof(Color), null, CultureInfo.InvariantCulture);
        Assert.Equal(odd, zebra.Convert(3, typeof(Color), null, CultureInfo.InvariantCulture));
        Assert.NotEqual(odd, zebra.Convert(2, typeof(Color), null, CultureInfo.InvariantCulture));
    }
}
