/*
 * Moves the real X pointer and fakes left-button clicks through libX11 and libXtst to drive the
 * lower-left menu of the running game, reading its private lowerLeftMenuY by reflection to see it
 * rise and sink. The corner hover must come first, because the buttons are clicked only once the
 * menu has risen. The first button opens the letter writer, which the test closes again, and the
 * second brings up the quit question. Moving the pointer away then lets the menu sink.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DesktopMeadow.Tests;

[Collection("Meadow")]
public class LowerLeftMenuTests
{
    [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
    [DllImport("libX11.so.6")] static extern int XWarpPointer(IntPtr display, IntPtr src, IntPtr dest, int srcX, int srcY, uint srcWidth, uint srcHeight, int x, int y);
    [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
    [DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, IntPtr delay);

    /// <summary>
    /// One display connection, opened for each test instance on the default display, serves every
    /// pointer move and click.
    /// </summary>
    readonly IntPtr display = XOpenDisplay(IntPtr.Zero);
    readonly int height = Screen.PrimaryScreen.WorkingArea.Height;

    public LowerLeftMenuTests(MeadowFixture meadow) { }

    static float MenuY => (float)typeof(Game1).GetField("lowerLeftMenuY", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Game1.instance);

    void PointerTo(int x, int y)
    {
        XWarpPointer(display, IntPtr.Zero, XDefaultRootWindow(display), 0, 0, 0, 0, x, y);
        XFlush(display);
    }

    void Click()
    {
        // Button 1 is the left button; the 300 ms hold between press and release gives the game's
        // frame loop time to see the press.
        XTestFakeButtonEvent(display, 1, true, IntPtr.Zero);
        XFlush(display);
        Thread.Sleep(300);
        XTestFakeButtonEvent(display, 1, false, IntPtr.Zero);
        XFlush(display);
    }

    [Fact]
    public void CornerRaisesTheButtonsWhichOpenTheWriterAndTheSettings()
    {
        PointerTo(20, height - 20);
        // The menu counts as raised once its top is more than 49 pixels above the bottom of the
        // working area, and as lowered again when it comes within 8.5 pixels of it.
        Wait.Until(() => MenuY < height - 49);
        Click();
        LetterWriteForm writer = LetterWriteTests.OpenedWriter();
        writer.Invoke(new Action(writer.Close));

        // The pointer goes 50 pixels to the right of the first button, and the pause lets the
        // hover register before the click.
        PointerTo(70, height - 20);
        Thread.Sleep(300);
        Click();
        Assert.Contains("Would you like to quit", Dialogs.WaitFor("Would you like to quit"));

        PointerTo(600, 300);
        Wait.Until(() => MenuY > height - 8.5f);
    }
}
