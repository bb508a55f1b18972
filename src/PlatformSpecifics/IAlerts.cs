/*
 * Declares a platform-specific way to show an error with a title and a message.
 */
namespace DesktopMeadow.PlatformSpecifics
{
    public interface IAlerts
    {
        void ShowTerminalError(string title, string message);
    }
}
