/*
 * Wraps saving and loading image files, plus a size check, so that the failures it looks for are
 * raised as Types.ImageException with a specific ImageError case. saveImage checks the directory
 * before the extension, then writes the given bytes as they are; loadImage checks that the file
 * exists before decoding.
 */
using System;
using System.IO;
using HPPH;
using HPPH.SkiaSharp;
using Microsoft.FSharp.Collections;

namespace Cyvivex.Image
{
    public static class ImageIO
    {
        internal static FSharpSet<string> supportedExtensions { get; } =
            new FSharpSet<string>(new[] { ".png", ".jpg", ".jpeg" });

        public static void saveImage(string path, byte[] data)
        {
            string dir = Path.GetDirectoryName(path);
            // A bare file name such as "out.png" has no directory part, so it is written to the
            // current directory without this check.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                throw new Types.ImageException(Types.ImageError.NewOutputDirectoryMissing(dir));
            }
            // Lowercasing lets ".PNG" or ".JPG" match the lowercase set.
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (!supportedExtensions.Contains(ext))
            {
                throw new Types.ImageException(Types.ImageError.NewUnsupportedImageFormat(path, ext));
            }
            File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// Sizes must be positive multiples of 8, the latent grid the models work on.
        /// </summary>
        public static void validateDimensions(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                throw new Types.ImageException(Types.ImageError.NewInvalidDimensions(width, height, "must be positive"));
            }
            // Zero is already rejected above, since 0 % 8 is 0; for example 512x768 passes, while
            // 500x512 fails because 500 % 8 is 4.
            if (width % 8 != 0 || height % 8 != 0)
            {
                throw new Types.ImageException(Types.ImageError.NewInvalidDimensions(width, height, "must be a multiple of 8"));
            }
        }

        public static Image<ColorRGB> loadImage(string path)
        {
            if (!File.Exists(path))
            {
                throw new Types.ImageException(Types.ImageError.NewSourceImageNotFound(path));
            }
            try
            {
                return ImageHelper.LoadImage(path);
            }
            catch (Exception e)
            {
                // Any decode error is rethrown as SourceImageInvalid, and only its message is
                // carried over.
                throw new Types.ImageException(Types.ImageError.NewSourceImageInvalid(path, e.Message));
            }
        }
    }
}
