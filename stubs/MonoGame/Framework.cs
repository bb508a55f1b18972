// Stand-in for the MonoGame engine (Microsoft.Xna.Framework): only the members the program calls.
// The game window is a Windows Forms form and sprites are drawn with System.Drawing (Graphics.cs).
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework;

public struct Vector2
{
    public float X, Y;

    public Vector2(float x, float y) { X = x; Y = y; }

    public static Vector2 Zero => new(0, 0);
    public static Vector2 One => new(1, 1);
    public static Vector2 UnitX => new(1, 0);
    public static Vector2 UnitY => new(0, 1);

    public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2 operator *(Vector2 v, float f) => new(v.X * f, v.Y * f);
}

public struct Point
{
    public int X, Y;

    public Point(int x, int y) { X = x; Y = y; }
}

public struct Rectangle
{
    public int X, Y, Width, Height;

    public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

    public static Rectangle Empty => new();
    public int Left => X;
    public int Top => Y;
    public int Right => X + Width;
    public int Bottom => Y + Height;

    public bool Contains(int x, int y) => x >= X && x < Right && y >= Y && y < Bottom;
}

public struct Color
{
    public byte R, G, B, A;

    public Color(int r, int g, int b, int alpha) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)alpha; }
    public Color(Color color, int alpha) : this(color.R, color.G, color.B, alpha) { }

    public static Color Transparent => new(0, 0, 0, 0);
    public static Color White => new(255, 255, 255, 255);
    public static Color Gray => new(128, 128, 128, 255);
}

public class GameTime
{
    public TimeSpan TotalGameTime { get; internal set; }
    public TimeSpan ElapsedGameTime { get; internal set; }
}

public class GameWindow
{
    internal readonly Form form;

    internal GameWindow(Form form) { this.form = form; }

    public IntPtr Handle => form.Handle;
}

public class GraphicsDeviceManager
{
    readonly Game game;

    public GraphicsDeviceManager(Game game)
    {
        this.game = game;
    }

    public int PreferredBackBufferWidth { get; set; } = 800;
    public int PreferredBackBufferHeight { get; set; } = 480;

    /// <summary>Creates the device on first use, else gives it a back buffer of the preferred size.</summary>
    public void ApplyChanges()
    {
        if (game.graphicsDevice == null)
            game.graphicsDevice = new Graphics.GraphicsDevice();
        game.graphicsDevice.Resize(PreferredBackBufferWidth, PreferredBackBufferHeight);
    }
}

/// <summary>
/// Runs the game on its form's thread: Initialize (which loads content), then Update and Draw
/// about 60 times a second until Exit, then OnExiting.
/// </summary>
public class Game : IDisposable
{
    internal Graphics.GraphicsDevice graphicsDevice;
    readonly GameForm form = new();
    readonly Timer timer = new() { Interval = 16 };
    readonly Stopwatch clock = new();
    readonly GameTime gameTime = new();
    bool exitRequested;

    public Game()
    {
        Window = new GameWindow(form);
        Content = new Content.ContentManager();
        Input.Mouse.window = form;
        form.Paint += (s, e) => graphicsDevice?.Present(form, e.Graphics);
        timer.Tick += (s, e) => Tick();
    }

    public GameWindow Window { get; }
    public Content.ContentManager Content { get; }
    public Graphics.GraphicsDevice GraphicsDevice => graphicsDevice;

    public void Run()
    {
        Initialize();
        if (!exitRequested)
        {
            form.Show();
            clock.Start();
            timer.Start();
            Application.Run(form);
        }
        timer.Stop();
        OnExiting(this, EventArgs.Empty);
        UnloadContent();
    }

    /// <summary>Ends the loop; may be called from any thread.</summary>
    public void Exit()
    {
        exitRequested = true;
        if (form.IsHandleCreated)
            form.BeginInvoke(new Action(form.Close));
    }

    void Tick()
    {
        TimeSpan now = clock.Elapsed;
        gameTime.ElapsedGameTime = now - gameTime.TotalGameTime;
        gameTime.TotalGameTime = now;
        Update(gameTime);
        if (exitRequested)
            return;
        Draw(gameTime);
        if (graphicsDevice == null)
            return;
        graphicsDevice.UpdateWindowShape(form);
        // Drawn straight onto the window rather than through a repaint: under Mono a repaint
        // clears the window's pending areas while the dialogs' thread may be adding to them.
        using var g = form.CreateGraphics();
        graphicsDevice.Present(form, g);
    }

    protected virtual void Initialize() => LoadContent();
    protected virtual void LoadContent() { }
    protected virtual void UnloadContent() { }
    protected virtual void Update(GameTime gameTime) { }
    protected virtual void Draw(GameTime gameTime) { }
    protected virtual void OnExiting(object sender, EventArgs args) { }

    public void Dispose()
    {
        timer.Dispose();
        form.Dispose();
    }

    class GameForm : Form
    {
        public GameForm()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
        }
    }
}
