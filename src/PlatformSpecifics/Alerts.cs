/*
 * Shows fatal errors as a modal Windows Forms message box with an error icon and OK button.
 */
namespace DesktopMeadow.PlatformSpecifics
{
    public class Alerts : IAlerts
    {
        void IAlerts.ShowTerminalError(string title, string message)
        {
            System.Windows.Forms.MessageBox.Show(message, title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

    }
}
