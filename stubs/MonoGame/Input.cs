// Stand-in for MonoGame's mouse input (Microsoft.Xna.Framework.Input): like the engine's Windows
// build, the state is the global mouse, its position relative to the game window. Under X11 it is
// asked of the X server, since Mono's Control.MousePosition and MouseButtons only follow the
// pointer over Mono's own windows.
using System;
using System.Windows.Forms;
using Stubs;

namespace Microsoft.Xna.Framework.Input;

public enum ButtonState { Released, Pressed }

public struct MouseState
{
    public MouseState(int x, int y, ButtonState leftButton)
    {
        X = x;
        Y = y;
        LeftButton = leftButton;
    }

    public int X { get; }
    public int Y { get; }
    public ButtonState LeftButton { get; }
    public Point Position => new(X, Y);
}

public static class Mouse
{
    internal static Form window;

    public static MouseState GetState()
    {
        System.Drawing.Point position;
        bool left;
        IntPtr display = X11.Display;
        if (display != IntPtr.Zero && X11.QueryPointer(display, out int x, out int y, out left))
        {
            position = new System.Drawing.Point(x, y);
        }
        else
        {
            position = Control.MousePosition;
            left = (Control.MouseButtons & MouseButtons.Left) != 0;
        }
        if (window != null)
            position = window.PointToClient(position);
        return new MouseState(position.X, position.Y, left ? ButtonState.Pressed : ButtonState.Released);
    }
}
