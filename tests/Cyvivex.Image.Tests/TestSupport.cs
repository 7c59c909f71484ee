using System;
using System.IO;
using Xunit;

// Commands print to the process-wide Console and share the model cache, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyvivex.Image.Tests
{
    internal static class Cli
    {
        /// <summary>Runs the program as its users do, capturing what it prints.</summary>
        internal static (int Code, string Out, string Err) Run(params string[] args)
        {
            TextWriter stdout = Console.Out, stderr = Console.Error;
            var o = new StringWriter();
            var e = new StringWriter();
            Console.SetOut(o);
            Console.SetError(e);
            try
            {
                return (Program.main(args), o.ToString(), e.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
        }

        /// <summary>A fresh folder with a stand-in model file and a 64x48 PNG in it.</summary>
        internal static string Workspace()
        {
            string dir = Directory.CreateTempSubdirectory("cyvivex-test-").FullName;
            File.WriteAllText(Path.Combine(dir, "m.gguf"), "model");
            File.WriteAllText(Path.Combine(dir, "wan-t2v.gguf"), "video model");
            Solid(Path.Combine(dir, "in.png"), 64, 48, SkiaSharp.SKColors.Red);
            return dir;
        }

        internal static void Solid(string path, int width, int height, SkiaSharp.SKColor color)
        {
            using var bitmap = new SkiaSharp.SKBitmap(width, height);
            bitmap.Erase(color);
            using var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(path, data.ToArray());
        }

        internal static (int Width, int Height) SizeOf(string path)
        {
            using var bitmap = SkiaSharp.SKBitmap.Decode(path);
            return (bitmap.Width, bitmap.Height);
        }
    }
}
