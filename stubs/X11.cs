// Shared libX11 calls for the stand-ins in this folder (DeepWindows, and the MonoGame presenter's
// window shape): each thread opens its own display connection, and X errors are ignored instead
// of ending the process.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Stubs;

internal static class X11
{
    const string libX11 = "libX11.so.6";

    [StructLayout(LayoutKind.Sequential)]
    public struct XWindowAttributes
    {
        public int x, y, width, height, border_width, depth;
        public IntPtr visual, root;
        public int c_class, bit_gravity, win_gravity, backing_store;
        public IntPtr backing_planes, backing_pixel;
        public int save_under;
        public IntPtr colormap;
        public int map_installed, map_state;
        public IntPtr all_event_masks, your_event_mask, do_not_propagate_mask;
        public int override_redirect;
        public IntPtr screen;
    }

    public const int IsViewable = 2;

    delegate int ErrorHandler(IntPtr display, IntPtr errorEvent);
    static readonly ErrorHandler ignoreErrors = (d, e) => 0;

    static readonly ThreadLocal<IntPtr> display = new(() =>
    {
        XSetErrorHandler(ignoreErrors);
        return XOpenDisplay(IntPtr.Zero);
    });

    /// <summary>This thread's connection, or IntPtr.Zero when there is no display.</summary>
    public static IntPtr Display => display.Value;

    [DllImport(libX11)] static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport(libX11)] static extern IntPtr XSetErrorHandler(ErrorHandler handler);
    [DllImport(libX11)] public static extern IntPtr XDefaultRootWindow(IntPtr display);
    [DllImport(libX11)] public static extern int XGetWindowAttributes(IntPtr display, IntPtr w, out XWindowAttributes attributes);
    [DllImport(libX11)] public static extern bool XTranslateCoordinates(IntPtr display, IntPtr src, IntPtr dest, int x, int y, out int destX, out int destY, out IntPtr child);
    [DllImport(libX11)] public static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
    [DllImport(libX11)] public static extern int XFlush(IntPtr display);
    [DllImport(libX11)] static extern int XFree(IntPtr data);
    [DllImport(libX11)] static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);
    [DllImport(libX11)] static extern int XGetWindowProperty(IntPtr display, IntPtr w, IntPtr property, IntPtr offset, IntPtr length, bool delete, IntPtr type,
        out IntPtr actualType, out int actualFormat, out IntPtr itemCount, out IntPtr bytesAfter, out IntPtr data);

    [DllImport(libX11)] static extern int XChangeWindowAttributes(IntPtr display, IntPtr w, IntPtr valueMask, long[] attributes);

    /// <summary>Asks the server to keep the window's contents (backing store: always).</summary>
    public static void KeepContents(IntPtr display, IntPtr w)
    {
        const int CWBackingStore = 1 << 6, Always = 2;
        var attributes = new long[14]; // XSetWindowAttributes; backing_store is at byte 40
        attributes[5] = Always;
        XChangeWindowAttributes(display, w, (IntPtr)CWBackingStore, attributes);
    }

    [DllImport(libX11)] static extern bool XQueryPointer(IntPtr display, IntPtr w, out IntPtr root, out IntPtr child,
        out int rootX, out int rootY, out int winX, out int winY, out uint mask);

    /// <summary>Where the pointer is on the screen, and whether its left button is down.</summary>
    public static bool QueryPointer(IntPtr display, out int x, out int y, out bool leftButton)
    {
        const uint Button1Mask = 1 << 8;
        bool found = XQueryPointer(display, XDefaultRootWindow(display), out _, out _, out x, out y, out _, out _, out uint mask);
        leftButton = (mask & Button1Mask) != 0;
        return found;
    }

    /// <summary>The window's parent and its children, bottom of the stack first; false when it is gone.</summary>
    public static bool QueryTree(IntPtr display, IntPtr w, out IntPtr parent, out IntPtr[] children)
    {
        children = new IntPtr[0];
        if (XQueryTree(display, w, out _, out parent, out IntPtr list, out uint count) == 0)
            return false;
        if (list != IntPtr.Zero)
        {
            children = new IntPtr[count];
            Marshal.Copy(list, children, 0, (int)count);
            XFree(list);
        }
        return true;
    }

    /// <summary>A property of 32-bit items (C longs on the wire), or null when the window has none.</summary>
    public static long[] GetLongProperty(IntPtr display, IntPtr w, string name)
    {
        IntPtr atom = XInternAtom(display, name, true);
        if (atom == IntPtr.Zero)
            return null;
        if (XGetWindowProperty(display, w, atom, IntPtr.Zero, (IntPtr)16, false, IntPtr.Zero,
                out _, out int format, out IntPtr count, out _, out IntPtr data) != 0 || data == IntPtr.Zero)
            return null;
        long[] values = new long[(int)count];
        for (int i = 0; i < values.Length; i++)
            values[i] = Marshal.ReadIntPtr(data, i * IntPtr.Size).ToInt64();
        XFree(data);
        return format == 32 ? values : null;
    }
}
