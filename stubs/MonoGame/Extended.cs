// Stand-in for the few MonoGame.Extended members the program calls.
using System;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended;

/// <summary>A linear congruential generator: the same seed always gives the same sequence.</summary>
public class FastRandom
{
    static int unseededCount;
    uint state;

    public FastRandom() : this(Environment.TickCount ^ (System.Threading.Interlocked.Increment(ref unseededCount) * 7919)) { }

    public FastRandom(int seed) { state = (uint)seed; }

    /// <summary>A number from min up to (not including) max.</summary>
    public float NextSingle(float min, float max)
    {
        state = state * 1664525 + 1013904223;
        return min + (max - min) * ((state >> 8) / 16777216f);
    }
}

public struct Point2
{
    public float X, Y;

    public Point2(float x, float y) { X = x; Y = y; }

    public static implicit operator Point2(Point point) => new(point.X, point.Y);
}

public struct RectangleF
{
    public float X, Y, Width, Height;

    public RectangleF(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }

    public bool Contains(Point2 point) => point.X >= X && point.X < X + Width && point.Y >= Y && point.Y < Y + Height;
}

public static class Vector2Extensions
{
    public static Vector2 NormalizedCopy(this Vector2 vector)
    {
        float length = Vector2.Distance(vector, Vector2.Zero);
        return length == 0 ? vector : vector * (1 / length);
    }
}
