/*
 * Declares a platform hook that opens a path or link given as one string.
 */
namespace DesktopMeadow.PlatformSpecifics
{
    public interface IShell
    {
        void Open(string pathOrLink);
    }
}
