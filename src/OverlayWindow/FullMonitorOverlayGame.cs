using Microsoft.Win32;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OverlayWindow;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OverlayWindow;

/// <summary>
/// Fullscreen overlay that allows a window to overlay all other windows. Keeps the game window size up to date
/// with the screen size even if the primary monitor is changed.
/// </summary>
public class FullMonitorOverlayGame : OverlayGame
{
    protected GraphicsDeviceManager graphics;
    static IntPtr blockingWindowStyle;
    static IntPtr passthruWindowStyle;

    [DllImport("user32.dll")]
    static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);
    [DllImport("user32.dll")]
    static extern int SetLayeredWindowAttributes(IntPtr hwnd, int crKey, byte bAlpha, int dwFlags);

    protected float renderScale = 1.0f;

    public FullMonitorOverlayGame()
    {
        graphics = new GraphicsDeviceManager(this);
        Content.RootDirectory = "Content";
        // Back buffer starts at 90% of the working area, e.g. a 1920x1040 working area gives
        // 1728x936.
        SetRenderScale(0.9f);

        SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
    }

    private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
    {
        // Reapplying the stored scale recomputes the back buffer from the new working area after a
        // monitor or resolution change.
        SetRenderScale(renderScale);
        graphics.ApplyChanges();
    }

    protected override void OnExiting(object sender, EventArgs args)
    {
        base.OnExiting(sender, args);

        // SystemEvents is static and holds the handler, so it must be removed or it keeps this
        // game referenced and called.
        SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
    }

    protected override void Update(GameTime gameTime)
    {
        Form.FromHandle(Window.Handle).Size = GetMonitorArea().Size;
        base.Update(gameTime);
    }

    /// <summary>
    /// Gets the area of the primary monitor (the working area, excluded the taskbar).
    /// </summary>
    protected System.Drawing.Rectangle GetMonitorArea()
    {
        return Screen.PrimaryScreen.WorkingArea;
    }

    /// <summary>
    /// Sets the scale at which stuff should be rendered. Also functions to strech the game over the entire monitor.
    /// </summary>
    public void SetRenderScale(float _renderScale)
    {
        renderScale = _renderScale;
        System.Drawing.Rectangle r = GetMonitorArea();
        // The int cast truncates, so fractional pixels are dropped.
        graphics.PreferredBackBufferWidth = (int)(r.Width * renderScale);
        graphics.PreferredBackBufferHeight = (int)(r.Height * renderScale);

        graphics.ApplyChanges();
    }

    public void SetWindowBlocking(bool shouldBlock)
    {
    }
}
