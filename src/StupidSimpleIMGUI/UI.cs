/*
 * Immediate-mode buttons drawn over the desktop. Each frame, BeginNewFrame must come first. It
 * clears the draw queue, turns the last two mouse states into press and release edges, and marks
 * the mouse blocked when it lies over any detected desktop window. Each Button call then resolves
 * hover, press and click for that frame and queues a record, and Draw renders the queue.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DesktopMeadow.StupidSimpleIMGUI
{
    static class UI
    {
        public static Rectangle sendIconSrcRect = new Rectangle(86, 78, 16, 16);
        public static Rectangle settingsIconSrcRect = new Rectangle(102, 78, 16, 16);

        static List<ButtonDraw> buttonsToDraw = new List<ButtonDraw>(16);//allocate 16

        /// <summary>
        /// Indexed by (int)ButtonDraw.State, so the order must stay Normal, Hover, Pressed,
        /// Disabled.
        /// </summary>
        static Color[] UIButtonColors = new Color[] {
                new Color(Color.White, 64),//Active
				new Color(220, 240, 255, 255),//Hover
				Color.Gray,//Press
				new Color(Color.Gray, 48)//Disable
		};

        struct ButtonDraw
        {
            public Rectangle imageSourceBGRect;
            public Rectangle buttonRect;

            public enum State
            {
                Normal,
                Hover,
                Pressed,
                Disabled
            }
            public State visualState;
        }


        static MouseState lastMouseState;
        static MouseState curMouseState;
        static bool mouseLeftClicked;//JUST clicked, clean signal
        static bool mouseLeftReleased;

        /// <summary>
        /// Set when the cursor is over another application's window; buttons then neither hover nor
        /// click.
        /// </summary>
        static bool mouseBlocked = false;

        public static void BeginNewFrame(MouseState state)
        {
            buttonsToDraw.Clear();

            // On the first frame lastMouseState is the default, with the button released, so a
            // press already held counts as just clicked.
            lastMouseState = curMouseState;
            curMouseState = state;
            
            mouseLeftReleased = (lastMouseState.LeftButton == ButtonState.Pressed && curMouseState.LeftButton == ButtonState.Released);
            mouseLeftClicked = (lastMouseState.LeftButton == ButtonState.Released && curMouseState.LeftButton == ButtonState.Pressed);
            mouseBlocked = false;

            // The raw mouse position is compared directly with each window's screen rectangle.
            for (int i = 0; i < PlatformSpecifics.XPF.Windows.openWindows.Count; i++)
            {
                PlatformSpecifics.XPFWindow win = PlatformSpecifics.XPF.Windows.openWindows[i];
                Rectangle r = new Microsoft.Xna.Framework.Rectangle(win.x, win.y, win.w, win.h);
                if (r.Contains(curMouseState.X, curMouseState.Y))
                {
                    mouseBlocked = true;
                    break;
                }
            }
        }

        public static bool IsMouseBlocked() { return mouseBlocked; }
        public static void Draw(SpriteBatch sb, Texture2D uiTexture, float renderScale)
        {
            for (int i = 0; i < buttonsToDraw.Count; i++)
            {
                ButtonDraw draw = buttonsToDraw[i];
                // Rectangles are queued in unscaled units and scaled only here. For renderScale 2,
                // (10, 10, 16, 16) draws at (20, 20, 32, 32). Hit tests in Button use the unscaled
                // rectangle.
                draw.buttonRect.X = (int)(draw.buttonRect.X * renderScale);
                draw.buttonRect.Y = (int)(draw.buttonRect.Y * renderScale);
                draw.buttonRect.Width = (int)(draw.buttonRect.Width * renderScale);
                draw.buttonRect.Height = (int)(draw.buttonRect.Height * renderScale);

                sb.Draw(uiTexture, draw.buttonRect, draw.imageSourceBGRect, UIButtonColors[(int)draw.visualState]);
            }
        }

        //substitute with your frame image coords
        public static bool Button(Rectangle buttonRect, Rectangle imageSourceBGRect, bool enabled = true)
        {
            bool clicked = false;

            ButtonDraw btn = new ButtonDraw();
            btn.imageSourceBGRect = imageSourceBGRect;
            btn.buttonRect = buttonRect;
            if (enabled)
            {
                btn.visualState = ButtonDraw.State.Normal;

                if (buttonRect.Contains(curMouseState.X, curMouseState.Y) && !mouseBlocked)
                {
                    btn.visualState = ButtonDraw.State.Hover;


                    // A click fires on release while over the button, so a press begun elsewhere
                    // and released on it also counts.
                    if (mouseLeftReleased)
                    {
                        clicked = true;
                    }
                    else if (curMouseState.LeftButton == ButtonState.Pressed)
                    {
                        btn.visualState = ButtonDraw.State.Pressed;
                    }
                }
            }
            else
            {
                btn.visualState = ButtonDraw.State.Disabled;
            }

            // Disabled buttons are still queued and drawn with their faded tint.
            buttonsToDraw.Add(btn);
            return clicked;
        }
    }
}
