using Microsoft.Xna.Framework;
using System.Windows.Forms;

namespace OverlayWindow;

/// <summary>
/// Game whose window is laid over the desktop: borderless, top-most, out of the taskbar, at the
/// top-left of the primary monitor, and see-through wherever nothing is drawn.
/// </summary>
public class OverlayGame : Game
{
    /// <summary>
    /// The form's background, shown wherever the back buffer stays transparent; as the
    /// transparency key it is not shown at all. Near black, so half-transparent pixels darken.
    /// </summary>
    static readonly System.Drawing.Color transparencyKey = System.Drawing.Color.FromArgb(1, 0, 1);

    public OverlayGame()
    {
        Form form = (Form)Form.FromHandle(Window.Handle);
        form.FormBorderStyle = FormBorderStyle.None;
        form.TopMost = true;
        form.ShowInTaskbar = false;
        form.StartPosition = FormStartPosition.Manual;
        form.Location = Screen.PrimaryScreen.Bounds.Location;
        form.BackColor = transparencyKey;
        form.TransparencyKey = transparencyKey;
    }
}
