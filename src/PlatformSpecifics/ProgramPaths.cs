/*
 * Builds absolute paths on Windows, either relative to the running assembly's folder or under a
 * fixed subfolder of the roaming ApplicationData folder.
 */
using System;
using System.IO;
using System.Reflection;

namespace DesktopMeadow.PlatformSpecifics
{
    public class ProgramPaths : IProgramPaths
    {
        string IProgramPaths.GetPathToFileInAssembly(string relativePath)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), relativePath);
        }

        string IProgramPaths.GetPathToAppData(string relativePath)
        {
            // The fixed subfolder uses forward slashes, which Windows path APIs accept.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Belridex/DesktopMeadow/" + relativePath);
        }
    }
}
