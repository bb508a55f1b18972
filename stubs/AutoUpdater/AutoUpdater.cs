// Stand-in for the AutoUpdater.NET library: reads the update feed (an XML item with version and
// url), and when it names a newer version than the running program's, offers to open the download.
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace AutoUpdaterDotNET;

public static class AutoUpdater
{
    /// <summary>When true, Start finishes the check before it returns.</summary>
    public static bool Synchronous;

    /// <summary>Compares the feed's version with the calling program's.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Start(string appCast)
    {
        Assembly program = Assembly.GetCallingAssembly();
        if (Synchronous)
            Check(appCast, program);
        else
            new Thread(() => Check(appCast, program)) { IsBackground = true }.Start();
    }

    static void Check(string appCast, Assembly program)
    {
        Version latest, installed = program.GetName().Version;
        string downloadUrl;
        try
        {
            var feed = new XmlDocument();
            feed.LoadXml(new WebClient().DownloadString(appCast));
            latest = new Version(feed.SelectSingleNode("//item/version").InnerText.Trim());
            downloadUrl = feed.SelectSingleNode("//item/url").InnerText.Trim();
        }
        catch (Exception)
        {
            return; // no feed: the program starts as it is
        }
        if (latest <= installed)
            return;
        if (MessageBox.Show($"A new version ({latest}) is available; you are using version {installed}. Download it now?",
                "Update available", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            Process.Start(Environment.OSVersion.Platform == PlatformID.Unix
                ? new ProcessStartInfo("xdg-open", "\"" + downloadUrl + "\"") { UseShellExecute = false }
                : new ProcessStartInfo(downloadUrl));
    }
}
