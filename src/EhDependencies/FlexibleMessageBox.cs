/*
 * Shows a modal, top-most dialog with the text in FONT, wrapped at half the primary screen's
 * working width, above a right-aligned row of OK or Yes/No buttons. The public overloads pass on
 * to the private one, which builds, sizes and disposes the form on each call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DesktopMeadow.EhDependencies;

/// <summary>
/// Modal message box that shows its text in FONT and grows with the text, up to half the screen
/// wide, then taller.
/// </summary>
public static class FlexibleMessageBox
{
    /// <summary>
    /// The text's font: the system message-box font until a resource pack sets its letter font.
    /// </summary>
    public static Font FONT = SystemFonts.MessageBoxFont;

    public static DialogResult Show(IWin32Window owner, string text)
    {
        return Show(owner, text, string.Empty, MessageBoxButtons.OK);
    }

    public static DialogResult Show(IWin32Window owner, string text, string caption)
    {
        return Show(owner, text, caption, MessageBoxButtons.OK);
    }

    public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
    {
        return Show(null, text, caption, buttons);
    }

    static DialogResult Show(IWin32Window? owner, string text, string caption, MessageBoxButtons buttons)
    {
        const int margin = 12;
        // Any other buttons value, such as OKCancel, still gets only an OK button.
        DialogResult[] results = buttons == MessageBoxButtons.YesNo
            ? new[] { DialogResult.Yes, DialogResult.No }
            : new[] { DialogResult.OK };

        using Form form = new()
        {
            Text = caption,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MinimizeBox = false,
            MaximizeBox = false,
            ShowIcon = false,
            ShowInTaskbar = false,
            TopMost = true,
            StartPosition = owner is null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent,
        };

        // A height of 0 leaves the height unbounded, so text that reaches the width cap wraps and
        // grows taller instead.
        Size textSize = TextRenderer.MeasureText(text, FONT, new Size(Screen.PrimaryScreen.WorkingArea.Width / 2, 0), TextFormatFlags.WordBreak);
        form.Controls.Add(new Label
        {
            Text = text,
            Font = FONT,
            Location = new Point(margin, margin),
            Size = textSize,
        });

        Size buttonSize = new(88, 28);
        // The button row counts gaps only between buttons: Yes/No gives 2 * (88 + 12) - 12 = 188
        // pixels, and OK alone gives 88.
        int buttonsWidth = results.Length * (buttonSize.Width + margin) - margin;
        form.ClientSize = new Size(Math.Max(textSize.Width, buttonsWidth) + margin * 2, textSize.Height + buttonSize.Height + margin * 3);
        for (int i = 0; i < results.Length; i++)
        {
            // The row ends one margin from the right edge: in a 300-wide client, Yes sits at x 100
            // and No at x 200.
            form.Controls.Add(new Button
            {
                Text = results[i].ToString(),
                DialogResult = results[i],
                Size = buttonSize,
                Location = new Point(form.ClientSize.Width - margin - buttonsWidth + i * (buttonSize.Width + margin), textSize.Height + margin * 2),
            });
        }
        // Index 1 is the first button because the label was added first, at index 0.
        form.AcceptButton = (IButtonControl)form.Controls[1];
        // Escape picks the last button: No for Yes/No, or OK when it is the only one.
        form.CancelButton = (IButtonControl)form.Controls[form.Controls.Count - 1];

        return form.ShowDialog(owner);
    }
}
