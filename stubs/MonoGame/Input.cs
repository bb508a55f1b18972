// Stand-in for MonoGame's mouse input (Microsoft.Xna.Framework.Input): like the engine's Windows
// build, the state is the global mouse, its position relative to the game window.
using System.Windows.Forms;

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
        System.Drawing.Point position = Control.MousePosition;
        if (window != null)
            position = window.PointToClient(position);
        return new MouseState(position.X, position.Y,
            (Control.MouseButtons & MouseButtons.Left) != 0 ? ButtonState.Pressed : ButtonState.Released);
    }
}
