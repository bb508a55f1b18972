/*
 * Declares two lookups that turn a relative path into a platform-specific full path.
 */
namespace DesktopMeadow.PlatformSpecifics
{
    public interface IProgramPaths
    {
        string GetPathToFileInAssembly(string relativePath);
        string GetPathToAppData(string relativePath);
    }
}
