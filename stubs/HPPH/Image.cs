// Stand-in for the HPPH image library (not served by NuGet here): only the members Cyvivex.Image
// and the other stand-ins call. An image is a row-major array of pixels.
using System;

namespace HPPH;

public readonly struct ColorRGB
{
    public byte R { get; }
    public byte G { get; }
    public byte B { get; }

    public ColorRGB(byte r, byte g, byte b)
    {
        R = r;
        G = g;
        B = b;
    }
}

public sealed class Image<T> where T : struct
{
    private readonly T[] _pixels;

    public int Width { get; }
    public int Height { get; }

    public T this[int x, int y] => _pixels[(y * Width) + x];

    private Image(T[] pixels, int width, int height)
    {
        _pixels = pixels;
        Width = width;
        Height = height;
    }

    /// <summary>Wraps a row-major pixel array of width * height entries.</summary>
    public static Image<T> Create(T[] pixels, int width, int height)
    {
        if (width <= 0 || height <= 0 || pixels.Length != width * height)
            throw new ArgumentException($"{pixels.Length} pixels do not make a {width}x{height} image.");
        return new Image<T>(pixels, width, height);
    }
}
