using System;
using System.Diagnostics;

namespace DesktopMeadow.PlatformSpecifics
{
    public class Shell : IShell
    {
        /// <summary>
        /// Opens a folder or link with the desktop's own program. Mono on Unix cannot shell-execute
        /// one, so there xdg-open is started with it as its argument.
        /// </summary>
        void IShell.Open(string pathOrLink)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + pathOrLink + "\"") { UseShellExecute = false });
            else
                Process.Start(pathOrLink);
        }
    }
}
