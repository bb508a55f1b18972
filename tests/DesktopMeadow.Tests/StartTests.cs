/*
 * Checks what the program, started once by the shared fixture, did at startup: no update offer
 * when the feed names its own version, its assembly registered under the user's Run key, the
 * default pack loaded and recorded, and the first-run window open. A second copy is launched under
 * mono against a feed that names a newer version. The tray items Quit, Uninstall and the delivery
 * schedule are clicked, and their boxes are read through Dialogs, which answers No, so the program
 * keeps running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace DesktopMeadow.Tests;

[Collection("Meadow")]
public class StartTests
{
    readonly MeadowFixture meadow;

    public StartTests(MeadowFixture meadow) { this.meadow = meadow; }

    [Fact]
    public void StartWithTheSameVersionOffersNoUpdateRunsAtLoginLoadsTheDefaultPackAndShowsTheFirstRunWindow()
    {
        // The fixture keeps any "Update available" box seen at startup; none should appear when
        // the versions match.
        Assert.Null(meadow.UpdateOffer);

        string program = typeof(Program).Assembly.Location;
        // The value named DesktopMeadow must hold this assembly's path.
        using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            Assert.Equal(program, run.GetValue("DesktopMeadow"));

        Assert.True(File.Exists(Game1.defaultPackPath));
        Assert.Equal(Game1.defaultPackPath, SaveData.CheckVal<string>(SaveData.LastLoadedResourcePack));
        Assert.True(SaveData.CheckVal<bool>(SaveData.HasShownFirstRunWindow));
        Form help = Application.OpenForms.Cast<Form>().OfType<StartupHelpForm>().Single();
        // The first-run help window is expected to carry exactly three buttons.
        Assert.Equal(3, Dialogs.Controls(help).OfType<Button>().Count());
        Assert.Empty(MeadowFixture.Alerts.Shown);
    }

    [Fact]
    public void AStartWithANewerVersionInTheFeedOffersIt()
    {
        meadow.ServeFeed("99.0.0.0");
        using Process second = Process.Start(new ProcessStartInfo("mono", $"\"{typeof(Program).Assembly.Location}\"") { UseShellExecute = false });
        try
        {
            // The second copy runs in another process where Dialogs cannot see its forms, so its
            // box is found through the X server by window name.
            Wait.Until(() => Desktop.HasWindowNamed("Update available"));
        }
        finally
        {
            // The finally block kills the second copy and restores the feed, so later starts see a
            // matching version.
            second.Kill();
            meadow.ServeFeed(MeadowFixture.Version);
        }
    }

    [Fact]
    public void QuitFromTheTrayAsksFirst()
    {
        MeadowFixture.ClickTray("Quit Desktop Meadow");

        Assert.Contains("Would you like to quit", Dialogs.WaitFor("Would you like to quit"));
        // The half-second pause gives the No answer time to take effect before the test checks
        // that the program is still alive.
        Thread.Sleep(500);
        Assert.True(meadow.Running);
    }

    [Fact]
    public void UninstallFromTheTrayOpensTheInstallFolderAndSaysWhatToDo()
    {
        // A script named xdg-open, placed first on PATH, writes its first argument into a file, so
        // the test can see which folder the program asked to open.
        string bin = Path.Combine(MeadowFixture.AppData, "bin"), opened = Path.Combine(bin, "opened");
        Directory.CreateDirectory(bin);
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > \"{opened}\"\n");
        Process.Start("chmod", $"+x \"{bin}/xdg-open\"").WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            MeadowFixture.ClickTray("Advanced", "Uninstall the Desktop Meadow");

            Dialogs.WaitFor("If you're having trouble uninstalling, quit the Meadow and delete this folder!");
            // Waiting for the trailing newline makes sure echo has finished writing before the
            // file is read.
            Wait.Until(() => File.Exists(opened) && File.ReadAllText(opened).EndsWith("\n"));
            // The opened path must be the assembly folder as the platform paths report it,
            // followed by echo's newline.
            Assert.Equal(PlatformSpecifics.XPF.Paths.GetPathToFileInAssembly("") + "\n", File.ReadAllText(opened));
            Thread.Sleep(500);
            Assert.True(meadow.Running);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public void TrayShowsTheDeliverySchedule()
    {
        MeadowFixture.ClickTray("View bird delivery schedule");

        // The schedule box must contain the scheduler's own schedule text, and closing it leads on
        // to the box inviting the user to send their own letter.
        Assert.Contains(Scheduler.scheduledDeliveriesText, Dialogs.WaitFor("BIRD DELIVERY SCHEDULE"));
        Dialogs.WaitFor("Send your own letter!");
    }
}
