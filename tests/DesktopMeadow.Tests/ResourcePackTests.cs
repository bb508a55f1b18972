/*
 * Loads resource packs into the running program's shared loader. The default pack must replace the
 * nature spritesheet, set the stationery and letter font, share that font with the message boxes,
 * and be recorded in the save data. A zip without a manifest must raise an error alert and leave
 * both the art and the record unchanged.
 */
using System.IO;
using System.IO.Compression;
using Xunit;

namespace DesktopMeadow.Tests;

[Collection("Meadow")]
public class ResourcePackTests
{
    public ResourcePackTests(MeadowFixture meadow) { }

    [Fact]
    public void DefaultPackLoadsItsArtAndLetterFontAndIsRecorded()
    {
        ResourcePackLoader loader = ResourcePackLoader.instance;
        var spritesheet = loader.natureSpritesheet;
        // Blanking the record first proves that this load is what writes it.
        SaveData.SetVal(SaveData.LastLoadedResourcePack, "");

        loader.LoadResourcePack(Game1.defaultPackPath);

        Assert.NotSame(spritesheet, loader.natureSpritesheet);
        Assert.NotNull(loader.forms_stationery);
        Assert.Equal("OpenDyslexic", loader.forms_letterFont.FontFamily.Name);
        Assert.Same(loader.forms_letterFont, EhDependencies.FlexibleMessageBox.FONT);
        Assert.Equal(Game1.defaultPackPath, SaveData.CheckVal<string>(SaveData.LastLoadedResourcePack));
    }

    [Fact]
    public void PackWithoutManifestIsRefusedAndLoadsNothing()
    {
        string pack = Path.Combine(MeadowFixture.AppData, "NoManifest.zip");
        // The zip holds a font file stored under a sprite's name, so the pack has content but no
        // manifest.
        using (var zip = ZipFile.Open(pack, ZipArchiveMode.Create))
            zip.CreateEntryFromFile(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Content", "Arial.spritefont"), "natureSpritesheet.png");
        ResourcePackLoader loader = ResourcePackLoader.instance;
        var spritesheet = loader.natureSpritesheet;
        string recorded = SaveData.CheckVal<string>(SaveData.LastLoadedResourcePack);

        loader.LoadResourcePack(pack);

        Assert.Contains(MeadowFixture.Alerts.Shown, alert => alert.StartsWith("Error loading resource pack"));
        // Clearing the recorded alerts keeps this expected error from showing up in later checks
        // that no alert was shown.
        MeadowFixture.Alerts.Shown.Clear();
        Assert.Same(spritesheet, loader.natureSpritesheet);
        Assert.Equal(recorded, SaveData.CheckVal<string>(SaveData.LastLoadedResourcePack));
    }
}
