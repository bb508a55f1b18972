/*
 * Exposes the platform services as static fields, which one static constructor sets to the Windows
 * implementations. Also defines XPFWindow, a window handle with its screen rectangle.
 */
using System;
using System.Runtime.ExceptionServices;





//Cross Platform Toolkit
namespace DesktopMeadow.PlatformSpecifics
{
    public static class XPF //definition
    {
        public static IProgramPaths Paths;
        public static IAlerts Alert;
        public static IWindows Windows;
        public static IShell Shell;

        /// <summary>
        /// Runs on first use of XPF, and building Windows starts its window-detection thread.
        /// </summary>
        static XPF()//Init member variables 
        {
            Paths = new ProgramPaths();
            Alert = new Alerts();
            Windows = new Windows();
            Shell = new Shell();
        }
    }


    public struct XPFWindow
    {
        public IntPtr XPFHandle;
        public int x;
        public int y;
        public int w;
        public int h;
        public XPFWindow(IntPtr _Handle, int _x, int _y, int _w, int _h)
        {
            XPFHandle = _Handle;
            x = _x;
            y = _y;
            w = _w;
            h = _h;
        }
    }
}
