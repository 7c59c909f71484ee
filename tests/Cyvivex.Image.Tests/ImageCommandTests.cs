/*
 * Runs the image commands end to end and checks the files they write, the statistics on stdout,
 * the progress on stderr and one error line for each kind of bad input. The last test drives the
 * model cache in Diffusion directly, using its lock, flag and cached handle, and resets them
 * afterwards.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Cyvivex.Image.Tests
{
    public class ImageCommandTests
    {
        [Fact]
        public void Txt2Img_WritesPngsOfTheAskedSize_AndSeedsGiveDifferentPictures()
        {
            string dir = Cli.Workspace();
            string output = Path.Combine(dir, "out");
            // Two pictures come from one --seed of 7, and the test asserts they differ in bytes
            // while stdout still reports Seed: 7.
            var (code, stdout, stderr) = Cli.Run("txt2img", "--model", Path.Combine(dir, "m.gguf"), "--prompt", "a red fox", "--width", "256", "--height", "192",
                "--steps", "4", "--seed", "7", "--batch", "2", "--output", output);
            Assert.Equal(0, code);
            string[] files = Directory.GetFiles(output, "txt2img_*.png");
            Assert.Equal(2, files.Length);
            Assert.All(files, f => Assert.Equal((256, 192), Cli.SizeOf(f)));
            Assert.NotEqual(File.ReadAllBytes(files[0]), File.ReadAllBytes(files[1]));
            Assert.Contains("Image saved: " + output, stdout);
            Assert.Contains("  Size: 256x192\n  Seed: 7\n  Steps: 4\n  Time: ", stdout);
            // Progress goes to stderr, and the last step is shown as "Step 4/4".
            Assert.Contains("Step 4/4", stderr);
        }

        [Fact]
        public void Txt2Img_JpegFormatWritesARealJpeg()
        {
            string dir = Cli.Workspace();
            Assert.Equal(0, Cli.Run("txt2img", "--model", Path.Combine(dir, "m.gguf"), "--prompt", "p", "--width", "64", "--height", "64", "--steps", "1", "--format", "jpeg", "--output", dir).Code);
            byte[] jpeg = File.ReadAllBytes(Directory.GetFiles(dir, "txt2img_*.jpg").Single());
            // FF D8 FF is the JPEG start marker, so the file is real JPEG data and not PNG bytes
            // under a .jpg name.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, jpeg.Take(3));
            byte[] png = { 0x89, 0x50 };
            // For png, prepareOutputData hands back the very same array, with no copy or
            // re-encoding.
            Assert.Same(png, Program.prepareOutputData("png", png));
        }

        [Fact]
        public void Img2Img_KeepsTheSourceSize()
        {
            string dir = Cli.Workspace();
            // No --width or --height is given, so the output takes the 64x48 size of in.png.
            var (code, stdout, _) = Cli.Run("img2img", "--model", Path.Combine(dir, "m.gguf"), "--source", Path.Combine(dir, "in.png"), "--prompt", "p", "--strength", "0.5", "--steps", "2", "--output", dir);
            Assert.Equal(0, code);
            Assert.Contains("  Size: 64x48", stdout);
            Assert.Equal((64, 48), Cli.SizeOf(Directory.GetFiles(dir, "img2img_*.png").Single()));
        }

        [Theory]
        [InlineData("txt2img --steps 0", "Error: Invalid step count: 0. Must be at least 1")]
        [InlineData("txt2img --cfg 0", "Error: Invalid CFG scale value: 0. Must be positive")]
        [InlineData("txt2img --width 100", "Error: Invalid dimensions 100x512: must be a multiple of 8")]
        [InlineData("txt2img --height -8", "Error: Invalid dimensions 512x-8: must be positive")]
        [InlineData("img2img --strength 1.5", "Error: Invalid strength value: 1.5. Must be between 0.0 and 1.0")]
        [InlineData("img2img --source missing.png", "Error: Source image not found at 'missing.png'")]
        [InlineData("img2img --source m.gguf", "Error: Source image 'm.gguf' is invalid: ")]
        [InlineData("txt2img --model missing.gguf", "Error: Model not found at 'missing.gguf'")]
        [InlineData("txt2img --model empty.gguf", "Error: Failed to load model: ")]
        public void BadInput_EndsInOneErrorLine(string command, string error)
        {
            string dir = Cli.Workspace();
            File.WriteAllText(Path.Combine(dir, "empty.gguf"), "");
            string cwd = Directory.GetCurrentDirectory();
            // Relative names such as m.gguf and in.png resolve in the workspace only while it is
            // the current directory. The current directory belongs to the whole process, so the
            // finally block must restore it.
            Directory.SetCurrentDirectory(dir);
            try
            {
                string[] words = command.Split(' ');
                // The case's own flags come after the defaults, so they replace them, for example
                // "--model missing.gguf" replaces m.gguf. Flags the case omits keep the defaults,
                // so "--width 100" reports 100x512.
                var (code, _, stderr) = Cli.Run(new[] { words[0], "--model", "m.gguf", "--source", "in.png", "--prompt", "p", "--output", "out" }.Concat(words.Skip(1)).ToArray());
                Assert.Equal(1, code);
                // Only the last line that starts with "Error" is checked, because progress lines
                // may come before it on stderr.
                Assert.StartsWith(error, stderr.Split('\n').Last(l => l.StartsWith("Error")));
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void ModelCache_SharesAHandlePerConfigWhileOn()
        {
            string dir = Cli.Workspace();
            var config = new Types.DiffusionModelConfig(Path.Combine(dir, "m.gguf"), null, null, Types.Quantization.Native, 1, true, false);
            var other = new Types.DiffusionModelConfig(Path.Combine(dir, "m.gguf"), null, null, Types.Quantization.F16, 1, true, false);
            // With caching off, each load gives its own handle.
            Assert.NotSame(Diffusion.loadModel(config), Diffusion.loadModel(config));
            lock (Diffusion.cacheLock)
                Diffusion.cachingEnabled = true;
            try
            {
                var first = Diffusion.loadModel(config);
                // Disposing the cached handle leaves it usable: the next load returns it and
                // textToImage still gives a picture.
                first.Dispose();
                // A fresh config with equal values finds the cached handle, so the match is by
                // value, not by reference.
                Assert.Same(first, Diffusion.loadModel(new Types.DiffusionModelConfig(config.modelPath, null, null, Types.Quantization.Native, 1, true, false)));
                Assert.NotNull(Diffusion.textToImage(first, Types.TextToImageDefaults.sd15));
                // A different quantization counts as another config and gets a new handle.
                Assert.NotSame(first, Diffusion.loadModel(other));
            }
            finally
            {
                lock (Diffusion.cacheLock)
                {
                    // Turns caching off and drops the cached handle, so later tests start with no
                    // shared model.
                    Diffusion.cachingEnabled = false;
                    Diffusion.cachedModel = null;
                }
            }
        }
    }
}
