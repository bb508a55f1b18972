using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DesktopMeadow.PlatformSpecifics;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DesktopMeadow.Tests;

[CollectionDefinition("Meadow")]
public class MeadowCollection : ICollectionFixture<MeadowFixture> { }

/// <summary>Records what the program would show in an error box.</summary>
public class RecordingAlerts : IAlerts
{
    public readonly List<string> Shown = new();

    public void ShowTerminalError(string title, string message)
    {
        lock (Shown)
            Shown.Add(title + ": " + message);
    }
}

/// <summary>
/// Starts the program as its Main does, in a fresh app-data folder, with the stand-in letter
/// server serving a feed that names the program's own version and a system tray (trayer) on the
/// display; answers every modal box it shows and records its texts. Disposing quits through the
/// tray menu.
/// </summary>
public class MeadowFixture : IDisposable
{
    public static readonly RecordingAlerts Alerts = new();
    public static string AppData;
    public static readonly string Version = typeof(Program).Assembly.GetName().Version.ToString();
    public string UpdateOffer;
    Thread program;
    Exception ended;
    Process server, tray;
    readonly string feed = Path.Combine(Path.GetTempPath(), "meadow-feed-" + Guid.NewGuid().ToString("N") + ".xml");

    public MeadowFixture()
    {
        AppData = Path.Combine(Path.GetTempPath(), "meadow-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        XPF.Alert = Alerts;
        ServeFeed(Version);
        StartServer();
        tray = Process.Start(new ProcessStartInfo("trayer") { UseShellExecute = false });
        try
        {
            Wait.Until(() => Desktop.HasTray);
            StartProgram();
        }
        catch
        {
            StopServer();
            tray.Kill();
            throw;
        }
    }

    void StartProgram()
    {
        new Thread(Dialogs.Watch) { IsBackground = true }.Start();

        program = new Thread(() =>
        {
            try { typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null); }
            catch (TargetInvocationException e) { ended = e.InnerException; }
        });
        program.SetApartmentState(ApartmentState.STA);
        program.Start();
        Wait.Until(() => ended == null
            ? ResourcePackLoader.instance?.natureSpritesheet != null && ExtraForms.instance != null
            : throw new Exception("the program ended", ended));
        Thread.Sleep(500);
        UpdateOffer = Dialogs.Find("Update available");
    }

    public bool Running => program.IsAlive;

    /// <summary>Has the update feed name this version; the server reads it at each request.</summary>
    public void ServeFeed(string version)
    {
        File.WriteAllText(feed, $"<item><version>{version}</version><url>http://localhost:8765/new.zip</url></item>");
    }

    public void StartServer()
    {
        string script = Path.Combine(RepositoryRoot(), "stubs", "postal_server.py");
        server = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" --port 8765 --feed \"{feed}\"") { UseShellExecute = false });
        Wait.Until(() =>
        {
            try { using var client = new TcpClient("localhost", 8765); return !server.HasExited; }
            catch (SocketException) { return false; }
        });
    }

    public void StopServer()
    {
        server.Kill();
        server.WaitForExit();
    }

    static string RepositoryRoot()
    {
        var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "postal_server.py")))
            dir = dir.Parent;
        return dir.FullName;
    }

    /// <summary>
    /// Clicks a tray menu item, by its path of captions, on the thread that owns the tray icon's
    /// window (Mono's NotifyIcon keeps one), where a real click is dispatched.
    /// </summary>
    public static void ClickTray(params string[] captions)
    {
        var head = (UIThreadForm)Field(ExtraForms.instance, "uiThreadHead");
        Menu menu = (ContextMenu)Field(head.taskbarMenuForm, "contextMenu");
        foreach (string caption in captions)
            menu = menu.MenuItems.Cast<MenuItem>().Single(item => item.Text == caption);
        var trayWindow = (Control)Field(Field(head.taskbarMenuForm, "notifyIcon"), "window");
        trayWindow.BeginInvoke(new Action(((MenuItem)menu).PerformClick));
    }

    public static object Field(object owner, string name)
    {
        return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner);
    }

    public void Dispose()
    {
        Dialogs.Answer = "Yes";
        ClickTray("Quit Desktop Meadow");
        bool quit = program.Join(TimeSpan.FromSeconds(20));
        StopServer();
        tray.Kill();
        if (!quit)
            throw new TimeoutException("the program did not quit from its tray menu");
    }
}

/// <summary>Asks the X server of the test display about what is on it, through the stand-ins' libX11 calls.</summary>
public static class Desktop
{
    [DllImport("libX11.so.6")] static extern IntPtr XGetSelectionOwner(IntPtr display, IntPtr selection);
    [DllImport("libX11.so.6")] static extern int XFetchName(IntPtr display, IntPtr w, out IntPtr name);

    public static bool HasTray => XGetSelectionOwner(X11.Display, X11.XInternAtom(X11.Display, "_NET_SYSTEM_TRAY_S0", false)) != IntPtr.Zero;

    public static bool HasWindowNamed(string name)
    {
        X11.QueryTree(X11.Display, X11.XDefaultRootWindow(X11.Display), out _, out IntPtr[] windows);
        return windows.Any(w => XFetchName(X11.Display, w, out IntPtr found) != 0 && Marshal.PtrToStringAnsi(found) == name);
    }
}

public static class Wait
{
    public static void Until(Func<bool> condition, int seconds = 20)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
                throw new TimeoutException("condition not met in " + seconds + " s");
            Thread.Sleep(50);
        }
    }
}

/// <summary>
/// Answers each modal box the program shows (the button named by Answer, else No, else OK, else
/// closing it) and keeps its caption and texts. The letter writer is left to the test.
/// </summary>
public static class Dialogs
{
    public static string Answer = "No";
    static readonly List<string> seen = new();
    static readonly HashSet<Form> handled = new();

    public static void Watch()
    {
        while (true)
        {
            Thread.Sleep(50);
            Form[] forms;
            try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
            catch (InvalidOperationException) { continue; }
            foreach (Form form in forms)
            {
                if (!form.Visible || !form.Modal || form is LetterWriteForm || !handled.Add(form))
                    continue;
                form.BeginInvoke(new Action(() =>
                {
                    // A message box draws its text itself; Mono keeps it in this field.
                    object message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                    lock (seen)
                        seen.Add(form.Text + "\n" + message + Texts(form));
                    Button button = Controls(form).OfType<Button>()
                        .FirstOrDefault(b => b.Text.Replace("&", "") == Answer)
                        ?? Controls(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") is "No" or "OK");
                    if (button != null)
                        button.PerformClick();
                    else
                        form.Close();
                }));
            }
        }
    }

    public static IEnumerable<Control> Controls(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
    }

    static string Texts(Control parent) => string.Join("\n", Controls(parent).Select(c => c.Text));

    /// <summary>The first box shown since the last wait whose caption or text holds the words.</summary>
    public static string WaitFor(string words)
    {
        string found = null;
        try
        {
            Wait.Until(() => (found = Find(words)) != null);
        }
        catch (TimeoutException)
        {
            string open = string.Join(" | ", Application.OpenForms.Cast<Form>().Select(f => $"{f.GetType().Name} '{f.Text}' visible {f.Visible} modal {f.Modal}"));
            lock (seen)
                throw new TimeoutException($"no box with \"{words}\"; shown: {string.Join(" | ", seen)}; open: {open}; alerts: {string.Join(" | ", MeadowFixture.Alerts.Shown)}");
        }
        return found;
    }

    public static string Find(string words)
    {
        lock (seen)
        {
            int index = seen.FindIndex(s => s.Contains(words));
            if (index < 0)
                return null;
            string found = seen[index];
            seen.RemoveRange(0, index + 1);
            return found;
        }
    }
}
