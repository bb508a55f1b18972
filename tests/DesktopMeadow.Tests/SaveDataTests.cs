/*
 * Builds new SaveData objects in a throwaway config folder, by pointing XDG_CONFIG_HOME at it
 * during the body and back again in finally. It checks that values survive a write and reload, and
 * that a corrupt file gives way to defaults. Constructing a SaveData creates the file if it is
 * missing and reads it, so each new instance sees what the previous one wrote. The running
 * program's shared instance is saved before the body and restored after it.
 */
using System;
using System.IO;
using Xunit;

namespace DesktopMeadow.Tests;

[Collection("Meadow")]
public class SaveDataTests
{
    public SaveDataTests(MeadowFixture meadow) { }

    /// <summary>Runs the body with the app-data folder moved to a fresh one.</summary>
    static void InFreshAppData(Action<string> body)
    {
        SaveData running = SaveData.instance;
        string folder = Path.Combine(MeadowFixture.AppData, Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        try
        {
            // The body receives the path of the save file the program builds under the new config
            // folder, so it can inspect or damage it.
            body(Path.Combine(folder, "Belridex", "DesktopMeadow", "misc", "savedata.dat"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", MeadowFixture.AppData);
            SaveData.instance = running;
        }
    }

    [Fact]
    public void ValuesKeepTheirConvertedTypesThroughTheFile()
    {
        InFreshAppData(file =>
        {
            var save = new SaveData();
            Assert.True(File.Exists(file));
            save.Set<int>(SaveData.UniqueDaysRun, 5);
            save.Set<string>(SaveData.LastLoadedResourcePack, "pack.zip");
            save.Set<int[]>(SaveData.BirdsUnlocked, new[] { 1, 2 });
            save.WriteDataToFile();

            var reloaded = new SaveData();
            // The int written reads back as both a long and an int, so Check converts to the type
            // asked for: 5 stored gives 5L and 5.
            Assert.Equal(5L, reloaded.Check<long>(SaveData.UniqueDaysRun));
            Assert.Equal(5, reloaded.Check<int>(SaveData.UniqueDaysRun));
            reloaded.Set<int>(SaveData.UniqueDaysRun, 6);
            Assert.Equal(6L, reloaded.Check<long>(SaveData.UniqueDaysRun));
            Assert.Equal("pack.zip", reloaded.Check<string>(SaveData.LastLoadedResourcePack));
            // LastOpenedDate was never set in this test, yet it reads as today, so a new file
            // starts with that date.
            Assert.Equal(DateTime.Today, reloaded.Check<DateTime>(SaveData.LastOpenedDate).Date);
            // An unknown key reads as the type's default, here false.
            Assert.False(reloaded.Check<bool>("missing_B"));
            Assert.Equal(new[] { 1, 2 }, reloaded.Check<int[]>(SaveData.BirdsUnlocked));
            reloaded.Set<int[]>(SaveData.BirdsUnlocked, new[] { 1, 2, 3 });
            Assert.Equal(new[] { 1, 2, 3 }, reloaded.Check<int[]>(SaveData.BirdsUnlocked));
        });
    }

    [Fact]
    public void CorruptFileIsReplacedByDefaults()
    {
        InFreshAppData(file =>
        {
            new SaveData();
            // The file is cut off in the middle of a value, so it no longer parses.
            File.WriteAllText(file, "{\"hsfrw_B\": tr");

            var save = new SaveData();

            // The program reports the damage in a box containing "savedata corrupt", which Dialogs
            // answers.
            Dialogs.WaitFor("savedata corrupt");
            Assert.False(save.Check<bool>(SaveData.HasShownFirstRunWindow));
            Assert.Equal("", save.Check<string>(SaveData.LastLoadedResourcePack));
            // A third instance also reads 0, so the defaults were written back to disk and not
            // only held in memory.
            Assert.Equal(0L, new SaveData().Check<long>(SaveData.UniqueDaysRun));
        });
    }
}
