using System;
using System.IO;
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
            // An empty directory part means a bare file name, written relative to the current
            // directory, so only a named but absent folder is rejected.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                throw new Types.ImageException(Types.ImageError.NewOutputDirectoryMissing(dir));
            }
            // Lowercasing lets ".PNG" match; a path without extension yields "" and is rejected.
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (!supportedExtensions.Contains(ext))
            {
                throw new Types.ImageException(Types.ImageError.NewUnsupportedImageFormat(path, ext));
            }
            File.WriteAllBytes(path, data);
        }
    }
}
