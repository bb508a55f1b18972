/*
 * Keeps a list of the desktop's visible application windows and their screen rectangles. A
 * background thread rebuilds back-buffer lists about every 33 ms. It walks all top-level windows
 * and their descendants and keeps only visible, non-minimized, uncloaked ones taller than 2
 * pixels. The main thread calls RefreshWindowList, which swaps the back and front references when
 * a finished pass is waiting, then re-reads each front window's rectangle. Back-buffer access and
 * the swap both happen under updatingBGWindowsObject, so the front list is never the one being
 * filled.
 */
using DesktopMeadow.Properties;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;

namespace DesktopMeadow.PlatformSpecifics
{
    //XPF Stands for "Cross Platform Features"
    //This way the PlatformSpecific code can be a breeze rather than a hassle through abstraction
    class Windows : IWindows
    {
        /// <summary>
        /// This is the initial capacity only; the lists and dictionaries grow past it.
        /// </summary>
        const int MaxOpenWindows = 64;
        const bool SINGLE_THREAD = false;

        //given library is not threadsafe, populate temporarily on another list because DeepWin library cannot run on separate threads
        List<XPFWindow> IWindows.openWindows => openWindows;
        /// <summary>
        /// Maps a window handle to its index in openWindows. Each list and its lookup are swapped
        /// together, so the indices stay matched.
        /// </summary>
        Dictionary<IntPtr, int> IWindows.openWindowsLookup => openWindowsLookup;

        public List<XPFWindow> openWindows = new List<XPFWindow>(MaxOpenWindows);
        public Dictionary<IntPtr, int> openWindowsLookup = new Dictionary<IntPtr, int>(MaxOpenWindows);


        /// <summary>
        /// Back buffers, written only by the background pass while it holds
        /// updatingBGWindowsObject.
        /// </summary>
        List<XPFWindow> BG_openWindows = new List<XPFWindow>(MaxOpenWindows);
        Dictionary<IntPtr, int> BG_openWindowsLookup = new Dictionary<IntPtr, int>(MaxOpenWindows);

        /// <summary>
        /// Set after a complete pass and cleared by the swap, so half-built data is never swapped
        /// in.
        /// </summary>
        bool BG_NewWindowData = false;
        object updatingBGWindowsObject = new object();


        public Windows()
        {

            // Being a background thread, it does not keep the process alive on exit. It starts as
            // soon as this object is built.
            System.Threading.Thread windowDetectionThread = new System.Threading.Thread(ThreadRefreshWindows) { IsBackground = true };//class for defining a thread using your events
            windowDetectionThread.Start();
        }

        private void ThreadRefreshWindows()
        {
            //ugly
            while (true)
            {
                System.Threading.Thread.Sleep(33);
                BG_RefreshWindowList();
            }
        }
        void IWindows.RefreshWindowList()
        {
            // TryEnter returns false at once while a pass is running, and the frame then keeps the
            // previous front lists.
            if (System.Threading.Monitor.TryEnter(updatingBGWindowsObject)) //non-blocking
            {
                //We won't wait, for the program's framework (particularly for black outline hit-test) 
                //rather prefers windows to appear failry milliseconds later rather than resulting in a crash of sudden freeze.

                if (BG_NewWindowData)
                {
                    BG_NewWindowData = false;

                    //Switch references cheaply
                    var temp1 = openWindows;
                    openWindows = BG_openWindows;
                    // After the swap the old front lists become the back buffers, which the next
                    // pass clears before refilling.
                    BG_openWindows = temp1;

                    var temp2 = openWindowsLookup;
                    openWindowsLookup = BG_openWindowsLookup;
                    BG_openWindowsLookup = temp2;
                }

                System.Threading.Monitor.Exit(updatingBGWindowsObject);
            }

            //Update window rects
            for (int i = 0; i < openWindows.Count; i++)
            {
                var win = openWindows[i];

                IntPtr handle = win.XPFHandle;
                // If the rectangle can't be read, the entry keeps its old rectangle. XPFWindow is
                // a struct, so the new value must be written back into the list.
                if (DeepWindows.User32.GetWindowRect(new HandleRef(null, handle), out DeepWindows.User32.RECT structData))
                {
                    int x = structData.Left;
                    int y = structData.Top;
                    int w = structData.Right - structData.Left;
                    int h = structData.Bottom - structData.Top;

                    var newElement = new XPFWindow(handle, x, y, w, h);

                    openWindows[i] = newElement;
                }

            }
        }



        public void BG_RefreshWindowList()
        {
            // The lock is held for the whole enumeration, so RefreshWindowList skips its swap
            // until the pass ends.
            System.Threading.Monitor.Enter(updatingBGWindowsObject);
            BG_openWindows.Clear();
            BG_openWindowsLookup.Clear();


            int windowsDebugCounted = 0;
            int windowsDebugOnscreen = 0;





            DeepWindows.User32.RECT structData;

            DeepWindows.User32.EnumWindows((hwnd, lParam) =>
            {
                windowsDebugCounted++;

                if (IsAppWindow(hwnd, true))
                {
                    if (DeepWindows.User32.GetWindowRect(new HandleRef(null, hwnd), out structData))
                    {
                        int x = structData.Left;
                        int y = structData.Top;
                        int w = structData.Right - structData.Left;
                        int h = structData.Bottom - structData.Top;


                        var newElement = new XPFWindow(hwnd, x, y, w, h);



                        //might not be visible through normal APIs, as the window is hidden off screen
                        if (structData.Bottom - structData.Top > 2)
                        {
                            BG_openWindows.Add(newElement);
                            // The lookup stores the index just added. Dictionary.Add throws if a
                            // handle appears twice in one pass.
                            BG_openWindowsLookup.Add(hwnd, BG_openWindows.Count - 1);
                            windowsDebugOnscreen++;
                        }
                    }
                }
                // Descendants are enumerated for every top-level window, even one rejected above.
                DeepWindows.User32.EnumChildWindows(hwnd, (_cHwnd, _cLparam) =>
                {
                    windowsDebugCounted++;

                    if (IsAppWindow(_cHwnd, false))
                    {
                        if (DeepWindows.User32.GetWindowRect(new HandleRef(null, _cHwnd), out structData))
                        {
                            int _x = structData.Left;
                            int _y = structData.Top;
                            int _w = structData.Right - structData.Left;
                            int _h = structData.Bottom - structData.Top;


                            var _newElement = new XPFWindow(_cHwnd, _x, _y, _w, _h);



                            //might not be visible through normal APIs, as the window is hidden off screen
                            if (structData.Bottom - structData.Top > 2)
                            {
                                BG_openWindows.Add(_newElement);
                                BG_openWindowsLookup.Add(_cHwnd, BG_openWindows.Count - 1);
                                windowsDebugOnscreen++;
                            }
                        }
                    }

                    return true;
                }, IntPtr.Zero);

                return true;// <-- continue enumeration
            }, 0);

            BG_NewWindowData = true;
            System.Threading.Monitor.Exit(updatingBGWindowsObject);
        }


        private static bool IsAppWindow(IntPtr hWnd, bool skipAppFrameHost)
        {
            // Every bit of the mask must be set in the value read at index -16, or the window is
            // rejected.
            if ((DeepWindows.User32.GetWindowLong(hWnd, -16) & 281018368) != 281018368)
                return false;

            if (!IsAltTabWindow(hWnd, skipAppFrameHost))
                return false;

            return true;
        }

        private static bool IsAltTabWindow(IntPtr hwnd, bool skipAppFrameHost)
        {
            var titleBarInfo = new DeepWindows.User32.TITLEBARINFO();

            if (!DeepWindows.User32.IsWindowVisible(hwnd))
                return false;

            // cbSize must be set before the call for GetTitleBarInfo to fill the structure.
            titleBarInfo.cbSize = (uint)Marshal.SizeOf(typeof(DeepWindows.User32.TITLEBARINFO));
            DeepWindows.User32.GetTitleBarInfo(hwnd, ref titleBarInfo);
            // rgstate[0] describes the title bar itself.
            if ((titleBarInfo.rgstate[0] & (uint)DeepWindows.User32.TitleBarInfoFlags.STATE_SYSTEM_INVISIBLE) > 0)
                return false;

            if (DeepWindows.User32.IsIconic(hwnd))
                return false;

            bool cloaked = false;
            // The compositor hides cloaked windows even though they may still report as visible.
            DeepWindows.DwmAPI.DwmGetWindowAttribute(hwnd, DeepWindows.DwmAPI.DWMWINDOWATTRIBUTE.Cloaked, out cloaked, Marshal.SizeOf(typeof(bool)));
            if (cloaked)
                return false;

            return true;
        }

        private static StringBuilder tempStringBuilder = new StringBuilder();

    }
}
