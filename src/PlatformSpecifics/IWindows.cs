/*
 * Declares a platform-specific window list, a lookup keyed by window handle, and a call to refresh
 * them.
 */
using System;
using System.Collections.Generic;

namespace DesktopMeadow.PlatformSpecifics
{
    public interface IWindows
    {
        List<XPFWindow> openWindows { get; }
        Dictionary<IntPtr, int> openWindowsLookup { get; }
        void RefreshWindowList();
    }
}
