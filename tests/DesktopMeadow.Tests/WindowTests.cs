/*
 * Opens plain WinForms windows on their own threads and waits for the game's window tracker to
 * list them with a matching position and size. It also drives the immediate-mode UI's Button
 * between two game frames to check when it reports a click. The tracker's list is refreshed on the
 * game thread, so reads that race with that refresh are retried. The UI calls run on the game
 * window's thread because they share its per-frame state.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DesktopMeadow.PlatformSpecifics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static DesktopMeadow.StupidSimpleIMGUI.UI;
using XnaRectangle = Microsoft.Xna.Framework.Rectangle;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace DesktopMeadow.Tests;

[Collection("Meadow")]
public class WindowTests
{
    public WindowTests(MeadowFixture meadow) { }

    /// <summary>A titled window at the given place, shown on its own thread until disposed.</summary>
    internal sealed class AppWindow : IDisposable
    {
        /// <summary>
        /// A manual start position keeps the form at the bounds it is given, so the rectangle the
        /// tracker should report can be predicted.
        /// </summary>
        readonly Form form = new() { StartPosition = FormStartPosition.Manual, Text = "app window" };

        public AppWindow(Rectangle bounds)
        {
            form.Bounds = bounds;
            // Application.Run gives the form its own message loop, and as a background thread it
            // does not keep the test process alive.
            new Thread(() => Application.Run(form)) { IsBackground = true }.Start();
            Wait.Until(() => form.IsHandleCreated && form.Visible);
        }

        /// <summary>
        /// Where it stands on screen: with no window manager to frame it, the toolkit's window is
        /// the client area, at the form's location.
        /// </summary>
        public Rectangle OnScreen => new(form.Location, form.ClientSize);

        public void Dispose() => form.Invoke(new Action(form.Close));
    }

    /// <summary>The tracked windows as the game thread last refreshed them.</summary>
    static XPFWindow[] Tracked(Func<XPFWindow, bool> match)
    {
        // Copying the list can throw ArgumentException when the game thread changes it at the same
        // moment, so the read is repeated until a copy succeeds.
        while (true)
        {
            try { return XPF.Windows.openWindows.ToArray().Where(match).ToArray(); }
            catch (ArgumentException) { }
        }
    }

    [Fact]
    public void OpenAppWindowIsTrackedWithItsRectangleUntilClosed()
    {
        Rectangle bounds = Rectangle.Empty;
        // The match reads bounds each time it runs, so it uses the on-screen rectangle taken once
        // the window is open.
        Func<XPFWindow, bool> atBounds = w => w.x == bounds.X && w.y == bounds.Y && w.w == bounds.Width && w.h == bounds.Height;

        using (var window = new AppWindow(new Rectangle(130, 150, 320, 210)))
        {
            bounds = window.OnScreen;
            Wait.Until(() => Tracked(atBounds).Length == 1);
            IntPtr handle = Tracked(atBounds)[0].XPFHandle;
            // The handle's lookup entry must give an index that is still inside the list and
            // points at the same window, so the lookup and the list agree.
            Wait.Until(() => XPF.Windows.openWindowsLookup.TryGetValue(handle, out int index) && index < XPF.Windows.openWindows.Count
                && XPF.Windows.openWindows[index].XPFHandle == handle);
        }

        // Once the window is closed, no tracked window may remain at those bounds.
        Wait.Until(() => Tracked(atBounds).Length == 0);
    }

    /// <summary>Runs the body between two frames of the running game, which shares the UI state.</summary>
    internal static void BetweenFrames(Action body)
    {
        // The game window's handle is turned back into its Form, so Invoke runs the body on that
        // window's thread and waits for it to finish.
        var window = (Form)Control.FromHandle(Game1.instance.Window.Handle);
        window.Invoke(body);
    }

    [Fact]
    public void ButtonClicksOnReleaseOverItAndNotOverAWindow()
    {
        var button = new XnaRectangle(10, 20, 48, 48);
        BetweenFrames(() =>
        {
            // Button reports true only for a release over it that follows a press. At (30, 40),
            // inside the square from 10 to 58 across and 20 to 68 down, a lone release gives
            // false, a press gives false, and the next release gives true. A press and release at
            // x 90, outside the square, gives false.
            BeginNewFrame(new MouseState(30, 40, ButtonState.Released));
            Assert.False(Button(button, sendIconSrcRect));
            BeginNewFrame(new MouseState(30, 40, ButtonState.Pressed));
            Assert.False(Button(button, sendIconSrcRect));
            BeginNewFrame(new MouseState(30, 40, ButtonState.Released));
            Assert.True(Button(button, sendIconSrcRect));
            BeginNewFrame(new MouseState(90, 40, ButtonState.Pressed));
            BeginNewFrame(new MouseState(90, 40, ButtonState.Released));
            Assert.False(Button(button, sendIconSrcRect));
        });

        using (new AppWindow(new Rectangle(0, 0, 200, 200)))
        {
            // The app window covering (0, 0) to (200, 200) lies over the button once the tracker
            // lists it.
            Wait.Until(() => Tracked(w => w.x == 0 && w.y == 0).Length == 1);
            BetweenFrames(() =>
            {
                BeginNewFrame(new MouseState(30, 40, ButtonState.Pressed));
                BeginNewFrame(new MouseState(30, 40, ButtonState.Released));
                // With the pointer over that window the mouse counts as blocked, and the same
                // press and release no longer click the button.
                Assert.True(IsMouseBlocked());
                Assert.False(Button(button, sendIconSrcRect));
            });
        }
    }
}
