// Stand-in for the DeepWindows library (its Win32 User32 and DwmAPI wrappers), answering from this
// machine's X11 desktop instead of the Win32 window API; only the members the program calls.
using System;
using System.Runtime.InteropServices;
using Stubs;

namespace DeepWindows;

public static class User32
{
    public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left, Top, Right, Bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TITLEBARINFO
    {
        public uint cbSize;
        public RECT rcTitleBar;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public uint[] rgstate;
    }

    public enum TitleBarInfoFlags : uint
    {
        STATE_SYSTEM_INVISIBLE = 0x00008000,
    }

    const int GWL_STYLE = -16;
    const int WS_VISIBLE = 0x10000000;
    const int WS_CAPTION = 0x00C00000;
    const long MWM_HINTS_DECORATIONS = 2;
    const long IconicState = 3;

    /// <summary>The top-level windows, front to back, until the callback returns false.</summary>
    public static bool EnumWindows(EnumWindowsProc lpEnumFunc, int lParam)
    {
        IntPtr display = X11.Display;
        if (display == IntPtr.Zero)
            return false;
        return EnumChildren(X11.XDefaultRootWindow(display), lpEnumFunc, (IntPtr)lParam);
    }

    public static bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam)
    {
        if (X11.Display == IntPtr.Zero)
            return false;
        // Only direct children are visited here, unlike Win32's EnumChildWindows, which also walks
        // their descendants.
        return EnumChildren(hWndParent, lpEnumFunc, lParam);
    }

    static bool EnumChildren(IntPtr parent, EnumWindowsProc callback, IntPtr lParam)
    {
        if (!X11.QueryTree(X11.Display, parent, out _, out IntPtr[] children))
            return false;
        for (int i = children.Length - 1; i >= 0; i--)
        {
            if (!callback(children[i], lParam))
                break;
        }
        // Returns true even when the callback stopped early, unlike Win32, which then returns
        // zero.
        return true;
    }

    public static bool GetWindowRect(HandleRef hWnd, out RECT lpRect)
    {
        lpRect = default;
        IntPtr display = X11.Display;
        if (display == IntPtr.Zero || X11.XGetWindowAttributes(display, hWnd.Handle, out var attributes) == 0
            || !X11.XTranslateCoordinates(display, hWnd.Handle, attributes.root, 0, 0, out int x, out int y, out _))
            return false;
        lpRect = new RECT { Left = x, Top = y, Right = x + attributes.width, Bottom = y + attributes.height };
        return true;
    }

    /// <summary>
    /// Only the style (index -16): WS_VISIBLE for a viewable window, WS_CAPTION for a top-level
    /// window that the window manager decorates (not override-redirect, no Motif hint asking for
    /// no decorations, as a borderless WinForms form sets).
    /// </summary>
    public static int GetWindowLong(IntPtr hWnd, int nIndex)
    {
        IntPtr display = X11.Display;
        if (nIndex != GWL_STYLE || display == IntPtr.Zero || X11.XGetWindowAttributes(display, hWnd, out var attributes) == 0)
            return 0;

        int style = attributes.map_state == X11.IsViewable ? WS_VISIBLE : 0;
        if (attributes.override_redirect == 0 && X11.QueryTree(display, hWnd, out IntPtr parent, out _) && parent == attributes.root)
        {
            long[] hints = X11.GetLongProperty(display, hWnd, "_MOTIF_WM_HINTS");
            bool undecorated = hints != null && hints.Length >= 3 && (hints[0] & MWM_HINTS_DECORATIONS) != 0 && hints[2] == 0;
            if (!undecorated)
                style |= WS_CAPTION;
        }
        return style;
    }

    public static bool IsWindowVisible(IntPtr hWnd)
    {
        IntPtr display = X11.Display;
        return display != IntPtr.Zero && X11.XGetWindowAttributes(display, hWnd, out var attributes) != 0
            && attributes.map_state == X11.IsViewable;
    }

    public static bool IsIconic(IntPtr hWnd)
    {
        IntPtr display = X11.Display;
        if (display == IntPtr.Zero)
            return false;
        long[] state = X11.GetLongProperty(display, hWnd, "WM_STATE");
        return state != null && state.Length > 0 && state[0] == IconicState;
    }

    public static bool GetTitleBarInfo(IntPtr hwnd, ref TITLEBARINFO pti)
    {
        pti.rgstate = new uint[6];
        if ((GetWindowLong(hwnd, GWL_STYLE) & WS_CAPTION) == 0)
            pti.rgstate[0] = (uint)TitleBarInfoFlags.STATE_SYSTEM_INVISIBLE;
        // Only rgstate[0] is set and rcTitleBar is left as passed, unlike Win32, which fills in
        // the title bar's rectangle.
        return true;
    }
}

public static class DwmAPI
{
    public enum DWMWINDOWATTRIBUTE
    {
        Cloaked = 14,
    }

    /// <summary>X11 has no cloaking: a window is never cloaked.</summary>
    public static int DwmGetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE dwAttribute, out bool pvAttribute, int cbAttribute)
    {
        pvAttribute = false;
        return 0;
    }
}
