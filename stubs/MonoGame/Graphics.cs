// Stand-in for MonoGame's renderer (Microsoft.Xna.Framework.Graphics): sprites are drawn with
// System.Drawing onto a back buffer bitmap, nearest-neighbour, which is shown stretched over the
// game's form. Only the members the program calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Stubs;

namespace Microsoft.Xna.Framework.Graphics;

public enum SpriteSortMode { Deferred }

/// <summary>
/// Only horizontal flipping exists here, while MonoGame's SpriteEffects also has FlipVertically.
/// </summary>
[Flags]
public enum SpriteEffects { None = 0, FlipHorizontally = 1 }

public class BlendState
{
    /// <summary>Writes the source pixels as they are, alpha included.</summary>
    public static readonly BlendState Opaque = new();
}

public class SamplerState
{
    public static readonly SamplerState PointClamp = new();
}

public class SpriteFont
{
    internal readonly Font font;

    internal SpriteFont(Font font) { this.font = font; }
}

public class Texture2D
{
    internal readonly Bitmap bitmap;

    Texture2D(Bitmap bitmap) { this.bitmap = bitmap; }

    public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
    {
        var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        using var image = Image.FromStream(buffer);
        var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
        using (var g = System.Drawing.Graphics.FromImage(bitmap))
            g.DrawImage(image, 0, 0, image.Width, image.Height);
        return new Texture2D(bitmap);
    }
}

public class GraphicsDevice
{
    internal Bitmap backBuffer;
    Bitmap frame;
    int[] pixels = new int[0];
    IntPtr shapedWindow;

    internal void Resize(int width, int height)
    {
        if (backBuffer == null || backBuffer.Width != width || backBuffer.Height != height)
            backBuffer = new Bitmap(Math.Max(width, 1), Math.Max(height, 1), PixelFormat.Format32bppArgb);
    }

    public void Clear(Color color)
    {
        using var g = System.Drawing.Graphics.FromImage(backBuffer);
        g.Clear(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
    }

    /// <summary>
    /// Shows the back buffer stretched over the form's background colour, composed off screen
    /// first so the form never shows half a frame.
    /// </summary>
    internal void Present(Form form, System.Drawing.Graphics target)
    {
        Size size = form.ClientSize;
        if (frame == null || frame.Size != size)
            frame = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1), PixelFormat.Format32bppArgb);
        using (var g = System.Drawing.Graphics.FromImage(frame))
        {
            g.Clear(form.BackColor);
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.DrawImage(backBuffer, new System.Drawing.Rectangle(0, 0, size.Width, size.Height));
        }
        target.DrawImageUnscaled(frame, 0, 0);
    }

    /// <summary>
    /// Under X11, which ignores a form's TransparencyKey, the form's window is shaped to the back
    /// buffer's drawn (non-transparent) pixels, so the desktop shows and takes clicks elsewhere.
    /// </summary>
    internal void UpdateWindowShape(Form form)
    {
        if (form.TransparencyKey.IsEmpty || Environment.OSVersion.Platform != PlatformID.Unix)
            return;
        IntPtr display = X11.Display;
        if (display == IntPtr.Zero || !X11.QueryTree(display, form.Handle, out IntPtr window, out _))
            return;
        if (window != shapedWindow)
        {
            // Kept by the server, so a growing shape shows the old pixels instead of asking the
            // form to repaint from the toolkit's event threads.
            X11.KeepContents(display, window);
            X11.KeepContents(display, form.Handle);
            shapedWindow = window;
        }

        int width = backBuffer.Width, height = backBuffer.Height;
        if (pixels.Length != width * height)
            pixels = new int[width * height];
        BitmapData data = backBuffer.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        for (int y = 0; y < height; y++)
            Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
        backBuffer.UnlockBits(data);

        float scaleX = (float)form.ClientSize.Width / width, scaleY = (float)form.ClientSize.Height / height;
        var rects = new List<short>();
        for (int y = 0; y < height; y++)
        {
            short top = (short)(y * scaleY), rowHeight = (short)((int)((y + 1) * scaleY) - top);
            for (int x = 0; x < width; x++)
            {
                if ((pixels[y * width + x] >> 24) == 0)
                    continue;
                int start = x;
                while (x < width && (pixels[y * width + x] >> 24) != 0)
                    x++;
                short left = (short)(start * scaleX);
                rects.AddRange(new[] { left, top, (short)((int)(x * scaleX) - left), rowHeight });
            }
        }
        XShapeCombineRectangles(display, window, 0, 0, 0, rects.ToArray(), rects.Count / 4, 0, 0);
        X11.XFlush(display);
    }

    [DllImport("libXext.so.6")]
    static extern void XShapeCombineRectangles(IntPtr display, IntPtr window, int destKind, int xOffset, int yOffset, short[] rectangles, int count, int op, int ordering);
}

public class SpriteBatch
{
    readonly GraphicsDevice device;
    System.Drawing.Graphics g;

    public SpriteBatch(GraphicsDevice graphicsDevice) { device = graphicsDevice; }

    /// <summary>
    /// The sort mode and sampler state are ignored: each Draw goes straight onto the back buffer,
    /// always nearest-neighbour, whereas MonoGame queues deferred sprites until End. End here only
    /// releases the Graphics object.
    /// </summary>
    public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState)
    {
        g = System.Drawing.Graphics.FromImage(device.backBuffer);
        g.CompositingMode = blendState == BlendState.Opaque ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
        g.InterpolationMode = InterpolationMode.NearestNeighbor;
        g.PixelOffsetMode = PixelOffsetMode.Half;
    }

    /// <summary>Position, origin, rotation and scale place the source rectangle; callers pass no destination rectangle.</summary>
    public void Draw(Texture2D texture, Vector2 position, Rectangle? destinationRectangle, Rectangle? sourceRectangle, Vector2 origin,
        float rotation, Vector2 scale, Color color, SpriteEffects effects, float layerDepth)
    {
        Rectangle source = sourceRectangle ?? new Rectangle(0, 0, texture.bitmap.Width, texture.bitmap.Height);
        GraphicsState state = g.Save();
        g.TranslateTransform(position.X, position.Y);
        g.RotateTransform(rotation * 180 / (float)Math.PI);
        g.ScaleTransform(scale.X, scale.Y);
        g.TranslateTransform(-origin.X, -origin.Y);
        if ((effects & SpriteEffects.FlipHorizontally) != 0)
        {
            g.TranslateTransform(source.Width, 0);
            g.ScaleTransform(-1, 1);
        }
        DrawTinted(texture, new System.Drawing.Rectangle(0, 0, source.Width, source.Height), source, color);
        g.Restore(state);
    }

    public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle sourceRectangle, Color color)
    {
        DrawTinted(texture, new System.Drawing.Rectangle(destinationRectangle.X, destinationRectangle.Y, destinationRectangle.Width, destinationRectangle.Height), sourceRectangle, color);
    }

    /// <summary>The texels times the tint; an empty source stretches its corner texel over the destination.</summary>
    void DrawTinted(Texture2D texture, System.Drawing.Rectangle destination, Rectangle source, Color tint)
    {
        if (source.Width == 0 || source.Height == 0)
        {
            System.Drawing.Color texel = texture.bitmap.GetPixel(source.X, source.Y);
            using var brush = new SolidBrush(System.Drawing.Color.FromArgb(texel.A * tint.A / 255, texel.R * tint.R / 255, texel.G * tint.G / 255, texel.B * tint.B / 255));
            g.FillRectangle(brush, destination);
            return;
        }
        using var attributes = new ImageAttributes();
        attributes.SetColorMatrix(new ColorMatrix { Matrix00 = tint.R / 255f, Matrix11 = tint.G / 255f, Matrix22 = tint.B / 255f, Matrix33 = tint.A / 255f });
        g.DrawImage(texture.bitmap, destination, source.X, source.Y, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
    }

    public void End()
    {
        g.Dispose();
        g = null;
    }
}
