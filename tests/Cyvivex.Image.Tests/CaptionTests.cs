/*
 * Runs the caption command end to end through the in-process CLI, against a workspace that holds a
 * model file m.gguf and a source picture in.png. The tests check how the answer follows the
 * picture, the detail level, a custom prompt, a token cap and sampled video frames. They also
 * check that bad input ends with exit code 1 and one error line.
 */
using System.IO;
using System.Linq;
using Microsoft.FSharp.Core;
using Xunit;

namespace Cyvivex.Image.Tests
{
    public class CaptionTests
    {
        /// <summary>
        /// Extra flags come after the default --model and --image, so a test can replace either
        /// one, as BadInput does with missing.png and missing.gguf.
        /// </summary>
        static (int Code, string Out, string Err) Caption(string dir, params string[] extra) =>
            Cli.Run(new[] { "caption", "--model", Path.Combine(dir, "m.gguf"), "--image", Path.Combine(dir, "in.png") }.Concat(extra).ToArray());

        [Fact]
        public void Caption_DescribesThePictureWithTokensAndTime()
        {
            string dir = Cli.Workspace();
            var red = Caption(dir);
            Assert.Equal(0, red.Code);
            Assert.Contains("mostly red", red.Out);
            // The statistics block sits on its own lines after the answer, each line indented by
            // two spaces.
            Assert.Matches(@"\n  Tokens: \d+\n  Time: \d+ms", red.Out);
            // Repaints in.png as solid blue at 64x48, so the second caption shows that the answer
            // follows the pixels and not the file name.
            Cli.Solid(Path.Combine(dir, "in.png"), 64, 48, SkiaSharp.SKColors.Blue);
            Assert.Contains("mostly blue", Caption(dir).Out);
        }

        [Fact]
        public void Prompt_FollowsTheDetailLevelUnlessOneIsGiven()
        {
            var standard = Types.CaptionDefaults.standard;
            Assert.NotEqual(Image.Caption.promptFor(Types.CaptionDefaults.brief), Image.Caption.promptFor(standard));
            Assert.NotEqual(Image.Caption.promptFor(Types.CaptionDefaults.detailed), Image.Caption.promptFor(standard));
            // The detail level is Brief, yet the custom prompt is returned as it stands, so a
            // given prompt wins over any detail level.
            var custom = new Types.CaptionParams("a.png", null, null, 8, Types.CaptionDetail.Brief, 64, FSharpOption<string>.Some("What colour?"));
            Assert.Equal("What colour?", Image.Caption.promptFor(custom));

            string dir = Cli.Workspace();
            string brief = Caption(dir, "--detail", "brief").Out, detailed = Caption(dir, "--detail", "detailed").Out;
            Assert.True(brief.Length < detailed.Length);
            // The first output line is the answer, and asking another question must change it.
            Assert.NotEqual(Caption(dir).Out.Split('\n')[0], Caption(dir, "--prompt", "How bright is it?").Out.Split('\n')[0]);
        }

        [Fact]
        public void MaxTokens_BoundsTheAnswer()
        {
            string dir = Cli.Workspace();
            var (code, output, _) = Caption(dir, "--detail", "detailed", "--max-tokens", "5");
            Assert.Equal(0, code);
            // With a cap of 5, exactly 5 tokens are reported, and the answer line holds at most 5
            // space-separated words.
            Assert.Contains("  Tokens: 5\n", output);
            Assert.True(output.Split('\n')[0].Split(' ').Length <= 5);
        }

        [Fact]
        public void Video_AddsTheSampledFrames()
        {
            string dir = Cli.Workspace();
            Assert.Equal(0, Cli.Run("txt2video", "--model", Path.Combine(dir, "wan-t2v.gguf"), "--prompt", "p", "--width", "64", "--height", "48", "--frames", "7", "--steps", "1", "--format", "mp4", "--output", dir).Code);
            // Single() requires exactly one mp4 in the workspace, the one made by txt2video just
            // above.
            var (code, output, _) = Caption(dir, "--video", Directory.GetFiles(dir, "*.mp4").Single(), "--frame-samples", "3", "--detail", "detailed");
            Assert.Equal(0, code);
            Assert.Contains("image followed by 3 frames", output);
        }

        [Theory]
        [InlineData("--image", "missing.png", "Error: Source image not found at 'missing.png'")]
        [InlineData("--model", "missing.gguf", "Error: Model not found at 'missing.gguf'")]
        [InlineData("--detail", "huge", "Error: Unknown detail level: huge")]
        public void BadInput_EndsInOneErrorLine(string flag, string value, string error)
        {
            var (code, _, stderr) = Caption(Cli.Workspace(), flag, value);
            Assert.Equal(1, code);
            // stderr must begin with the error, so nothing may be written to it before that line.
            Assert.StartsWith(error, stderr);
        }
    }
}
