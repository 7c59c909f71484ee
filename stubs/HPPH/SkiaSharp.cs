// Stand-in for HPPH.SkiaSharp (not served by NuGet here): PNG/JPEG reading and PNG writing of
// HPPH images, handed on to SkiaSharp.
using System;
using System.IO;
using global::SkiaSharp;

namespace HPPH.SkiaSharp;

public static class ImageHelper
{
    /// <summary>Decodes a PNG or JPEG file; throws when SkiaSharp cannot decode it.</summary>
    public static Image<ColorRGB> LoadImage(string path)
    {
        using SKBitmap bitmap = SKBitmap.Decode(path)
            ?? throw new InvalidDataException("not a readable PNG or JPEG image");
        var pixels = new ColorRGB[bitmap.Width * bitmap.Height];
        for (int y = 0; y < bitmap.Height; y++)
            for (int x = 0; x < bitmap.Width; x++)
            {
                SKColor c = bitmap.GetPixel(x, y);
                pixels[(y * bitmap.Width) + x] = new ColorRGB(c.Red, c.Green, c.Blue);
            }
        return Image<ColorRGB>.Create(pixels, bitmap.Width, bitmap.Height);
    }
}

public static class ImageExtension
{
    public static byte[] ToPng(this Image<ColorRGB> image)
    {
        using var bitmap = new SKBitmap(image.Width, image.Height, SKColorType.Rgba8888, SKAlphaType.Opaque);
        for (int y = 0; y < image.Height; y++)
            for (int x = 0; x < image.Width; x++)
            {
                ColorRGB c = image[x, y];
                bitmap.SetPixel(x, y, new SKColor(c.R, c.G, c.B));
            }
        using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
