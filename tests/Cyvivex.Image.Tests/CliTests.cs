/*
 * Checks the CLI surface: the info command, the usage text, the per-command help pages, early
 * argument checks in scratch, the F# argument parsers and the text of each ImageError case.
 * Parsers are called directly with F# lists. Whole commands go through Cli.Run, which returns the
 * exit code, stdout and stderr.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Xunit;

namespace Cyvivex.Image.Tests
{
    public class CliTests
    {
        /// <summary>
        /// The Config parsers take an F# list, so C# string arrays are converted here first.
        /// </summary>
        static FSharpList<string> Args(params string[] args) => ListModule.OfArray(args);

        [Fact]
        public void Info_PrintsTheModelFileOrTheModelNotFoundMessage()
        {
            string dir = Cli.Workspace();
            string model = Path.Combine(dir, "m.gguf");
            var (code, output, _) = Cli.Run("info", "--model", model);
            Assert.Equal(0, code);
            Assert.Contains("Model: " + model, output);
            Assert.Contains("  File: m.gguf", output);
            // The workspace model is small enough that its size prints as 0.0 MB at one decimal.
            Assert.Contains("  Size: 0.0 MB", output);
            // The modification time is printed in local time as yyyy-MM-dd HH:mm:ss, the same as
            // File.GetLastWriteTime gives.
            Assert.Contains("  Modified: " + File.GetLastWriteTime(model).ToString("yyyy-MM-dd HH:mm:ss"), output);

            var missing = Cli.Run("info", "--model", Path.Combine(dir, "nope.gguf"));
            Assert.Equal(1, missing.Code);
            Assert.StartsWith("Error: Model not found at '" + Path.Combine(dir, "nope.gguf") + "'", missing.Err);
            // With no --model at all, the path in the message is empty, which gives the two quotes
            // with nothing between them.
            Assert.StartsWith("Error: Model not found at ''", Cli.Run("info").Err);
        }

        [Fact]
        public void Usage_HelpAndUnknownCommands()
        {
            // With no arguments the program prints usage to stdout and exits with 0.
            var none = Cli.Run();
            Assert.Equal(0, none.Code);
            foreach (string command in new[] { "txt2img", "img2img", "txt2video", "img2video", "vid2vid", "caption", "scratch", "info", "--mcp-server", "--help" })
                Assert.Contains(command, none.Out);
            Assert.Equal(none.Out, Cli.Run("-h").Out);

            var bogus = Cli.Run("bogus");
            Assert.Equal(1, bogus.Code);
            Assert.StartsWith("Error: Unknown command 'bogus'", bogus.Err);
            // An unknown command puts the error on stderr but still prints the full usage to
            // stdout, and exits with 1.
            Assert.Equal(none.Out, bogus.Out);
        }

        [Theory]
        [InlineData("txt2img", "--model --prompt --negative --width --height --steps --cfg --seed --sampler --batch --clip-skip --quantization --threads --vae --lora --output --format --gpu --verbose")]
        [InlineData("img2img", "--model --prompt --source --strength --negative --steps --cfg --seed --sampler --quantization --threads --output --format --gpu --verbose")]
        [InlineData("txt2video", "--model --prompt --negative --width --height --steps --cfg --seed --sampler --frames --fps --quantization --threads --vae --output --format --audio --gpu --verbose")]
        [InlineData("img2video", "--model --prompt --source --negative --width --height --steps --cfg --seed --sampler --frames --fps --quantization --threads --vae --output --format --audio --gpu --verbose")]
        [InlineData("vid2vid", "--model --prompt --source --negative --width --height --steps --cfg --seed --sampler --frames --fps --vace-strength --quantization --threads --vae --output --format --audio --gpu --verbose")]
        [InlineData("caption", "--model --image --video --audio --frame-samples --detail --max-tokens --prompt --gpu --verbose")]
        [InlineData("scratch", "--model --clip-tokenizer --prompt --negative --steps --cfg --seed --width --height --image --strength --sampler --preview-every --output --gpu --verbose")]
        [InlineData("info", "--model")]
        public void HelpPage_ListsExactlyTheFlagsItsParserReads_AndRunsNothing(string command, string flags)
        {
            // The missing model and exit code 0 together show that --help is handled before the
            // model is checked.
            var (code, output, err) = Cli.Run(command, "--model", "missing.gguf", "--help");
            Assert.Equal(0, code);
            Assert.Equal("", err);
            // Every line that begins with "--" after trimming counts as a listed flag, taking its
            // first word. Comparing sets means a flag the parser reads but help omits fails, and
            // so does the reverse.
            var listed = output.Split('\n').Select(l => l.TrimStart()).Where(l => l.StartsWith("--")).Select(l => l.Split(' ')[0]).ToHashSet();
            Assert.Equal(flags.Split(' ').ToHashSet(), listed);
        }

        [Fact]
        public void Scratch_ChecksItsArgumentsAndModelBeforeLoading()
        {
            string dir = Cli.Workspace();
            var sampler = Cli.Run("scratch", "--model", Path.Combine(dir, "m.gguf"), "--clip-tokenizer", dir, "--sampler", "foo");
            Assert.Equal(1, sampler.Code);
            // Exact equality with one trailing newline means the bad sampler gives a single line,
            // before the model or tokenizer is touched.
            Assert.Equal("Error: Unknown scratch sampler: foo (expected ddim or ddpm)\n", sampler.Err);
            var model = Cli.Run("scratch", "--model", Path.Combine(dir, "sd15.safetensors"), "--clip-tokenizer", dir, "--prompt", "a cat");
            Assert.Equal(1, model.Code);
            Assert.StartsWith("Error: Model not found at '" + Path.Combine(dir, "sd15.safetensors") + "'", model.Err);
            Assert.StartsWith("Error: Tokenizer folder not found", Cli.Run("scratch", "--model", Path.Combine(dir, "m.gguf"), "--clip-tokenizer", Path.Combine(dir, "none")).Err);
        }

        [Fact]
        public void TextToImageParser_AppliesFlagsLaterOnesWinAndClampsThreads()
        {
            // Traces several rules: --steps 5 then 9 gives 9, so a later flag wins. --height comes
            // before --width but still fills the height. A seed of 3000000000, above int range, is
            // kept as a long. "EULER_A" maps to EulerA and "q8" maps to Q8_0. --threads -4 ends up
            // as 1.
            var parsed = Config.parseTextToImageArgs(Types.DiffusionModelConfigs.defaultCpu, Types.TextToImageDefaults.sd15, Config.CliDefaults.standard,
                Args("--model", "a.gguf", "--height", "768", "--width", "640", "--steps", "5", "--steps", "9", "--cfg", "4.5", "--seed", "3000000000",
                     "--sampler", "EULER_A", "--quantization", "q8", "--threads", "-4", "--lora", "l.safetensors", "--batch", "2", "--clip-skip", "2",
                     "--format", "jpeg", "--gpu", "--verbose"));
            var (model, p, cli) = (parsed.Item1, parsed.Item2, parsed.Item3);
            Assert.Equal(new Types.DiffusionModelConfig("a.gguf", null, Microsoft.FSharp.Core.FSharpOption<string>.Some("l.safetensors"), Types.Quantization.Q8_0, 1, true, true), model);
            // The prompt and negative prompt stay empty because neither flag is given; no prompt
            // is required at parse time.
            Assert.Equal(new Types.TextToImageParams("", "", new Types.ImageSize(640, 768), 9, 4.5f, 3000000000L, Types.Sampler.EulerA, 2, 2), p);
            // The output folder is not given, so it comes from CliDefaults.standard, while
            // --format jpeg replaces the default format.
            Assert.Equal(new Config.CliConfig("output", "jpeg", true, null), cli);
        }

        [Fact]
        public void Parsers_RejectUnknownNames()
        {
            // The name is lowercased in the message: "DDIM" is reported as "ddim".
            Assert.Equal("Unknown sampler: ddim", Assert.Throws<Exception>(() => Config.parseSampler("DDIM")).Message);
            Assert.Equal("Unknown quantization: q2", Assert.Throws<Exception>(() => Config.parseQuantization("q2")).Message);
            Assert.Equal("Unknown detail level: huge", Assert.Throws<Exception>(() => Config.parseCaptionDetail("huge")).Message);
            // The CLI reports the same parser message with an "Error: " prefix.
            Assert.StartsWith("Error: Unknown sampler: foo", Cli.Run("txt2img", "--model", "m.gguf", "--sampler", "foo").Err);
        }

        [Fact]
        public void FormatImageError_NamesEachCase()
        {
            // Each case is pinned word for word, including number formatting: 1.5f prints as 1.5
            // and 0f as 0.
            Assert.Equal("Invalid dimensions 513x512: must be a multiple of 8", Program.formatImageError(Types.ImageError.NewInvalidDimensions(513, 512, "must be a multiple of 8")));
            Assert.Equal("Invalid strength value: 1.5. Must be between 0.0 and 1.0", Program.formatImageError(Types.ImageError.NewInvalidStrength(1.5f)));
            Assert.Equal("Invalid CFG scale value: 0. Must be positive", Program.formatImageError(Types.ImageError.NewInvalidCfgScale(0f)));
            Assert.Equal("Invalid step count: 0. Must be at least 1", Program.formatImageError(Types.ImageError.NewInvalidSteps(0)));
            Assert.Equal("Source image 'a.png' is invalid: bad", Program.formatImageError(Types.ImageError.NewSourceImageInvalid("a.png", "bad")));
            Assert.Equal("Failed to load model: bad", Program.formatImageError(Types.ImageError.NewModelLoadFailed("bad")));
            Assert.Equal("Image generation failed: bad", Program.formatImageError(Types.ImageError.NewGenerationFailed("bad")));
            Assert.Equal("Captioning failed: bad", Program.formatImageError(Types.ImageError.NewCaptionFailed("bad")));
            Assert.Equal("Unsupported image format '.bmp' for file 'a.bmp'", Program.formatImageError(Types.ImageError.NewUnsupportedImageFormat("a.bmp", ".bmp")));
            Assert.Equal("Output directory does not exist: 'dir'", Program.formatImageError(Types.ImageError.NewOutputDirectoryMissing("dir")));
            Assert.StartsWith("The loaded model 'x.gguf' does not support video generation.", Program.formatImageError(Types.ImageError.NewVideoNotSupported("x.gguf")));
        }
    }
}
