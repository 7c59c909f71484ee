/*
 * Runs the txt2video, img2video and vid2vid commands through the command-line entry in a fresh
 * workspace and checks exit codes, printed messages and the files written to the output folder.
 * Some tests call ffmpeg and ffprobe directly, to make an audio track and to inspect the result.
 * One test points CYVIVEX_FFMPEG at a missing path to check the fallback to PNG frames. The last
 * two tests cover VideoIO format parsing and even sampling.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Xunit;

namespace Cyvivex.Image.Tests
{
    public class VideoCommandTests
    {
        /// <summary>
        /// Shared arguments: 64x48, 6 frames at 4 fps and 2 steps, written into the workspace; any
        /// extra arguments come after these.
        /// </summary>
        static string[] Video(string dir, params string[] extra) =>
            new[] { "--model", Path.Combine(dir, "wan-t2v.gguf"), "--prompt", "waves", "--width", "64", "--height", "48", "--frames", "6", "--fps", "4", "--steps", "2", "--output", dir }.Concat(extra).ToArray();

        [Fact]
        public void Txt2Video_WritesAnMp4WithItsFrames_AndAudio()
        {
            string dir = Cli.Workspace();
            string wav = Path.Combine(dir, "a.wav");
            // Uses ffmpeg's lavfi sine source to make a one-second WAV, which needs ffmpeg on
            // PATH, and fails if it takes longer than 60 seconds.
            Assert.True(System.Diagnostics.Process.Start("ffmpeg", $"-v error -f lavfi -i sine=duration=1 -y {wav}").WaitForExit(60000));
            var (code, stdout, _) = Cli.Run(new[] { "txt2video" }.Concat(Video(dir, "--format", "mp4", "--audio", wav)).ToArray());
            Assert.Equal(0, code);
            // Single also checks that exactly one file with the command's name prefix was written.
            string mp4 = Directory.GetFiles(dir, "txt2video_*.mp4").Single();
            Assert.Contains("Video saved: " + mp4 + "\n  Size: 64x48\n  Frames: 6 @ 4 fps", stdout);
            // Decodes the 6 frames back and writes the first one out as a PNG to check its size.
            var frames = VideoIO.extractFrames(mp4, 6);
            Assert.Equal(6, frames.Length);
            File.WriteAllBytes(Path.Combine(dir, "f.png"), frames.Head);
            Assert.Equal((64, 48), Cli.SizeOf(Path.Combine(dir, "f.png")));
            // ffprobe prints one codec type per stream, so "audio" shows that the WAV was muxed
            // in.
            var probe = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffprobe", $"-v error -show_entries stream=codec_type -of csv=p=0 {mp4}") { RedirectStandardOutput = true });
            Assert.Contains("audio", probe.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void Txt2Video_WritesGifWebpAndPngFrames()
        {
            string dir = Cli.Workspace();
            Assert.Equal(0, Cli.Run(new[] { "txt2video" }.Concat(Video(dir, "--format", "gif")).ToArray()).Code);
            Assert.Equal(0, Cli.Run(new[] { "txt2video" }.Concat(Video(dir, "--format", "webp")).ToArray()).Code);
            var (code, stdout, _) = Cli.Run(new[] { "txt2video" }.Concat(Video(dir)).ToArray());
            Assert.Equal(0, code);
            Assert.Equal("GIF8", File.ReadAllText(Directory.GetFiles(dir, "txt2video_*.gif").Single())[..4]);
            // A WebP file is a RIFF container, so the "WEBP" tag sits at bytes 8 to 11, after
            // "RIFF" and the size field.
            Assert.Equal("WEBP", File.ReadAllText(Directory.GetFiles(dir, "txt2video_*.webp").Single())[8..12]);
            // With no --format the command writes a folder of PNG frames rather than a single
            // file.
            string folder = Directory.GetDirectories(dir, "txt2video_*").Single();
            Assert.Equal(6, Directory.GetFiles(folder, "*.png").Length);
            Assert.Contains("Frames saved: " + folder + " (6 PNG frames)", stdout);
        }

        [Fact]
        public void Img2VideoAndVid2Vid_WriteTheirVideos()
        {
            string dir = Cli.Workspace();
            var i2v = Cli.Run(new[] { "img2video", "--source", Path.Combine(dir, "in.png") }.Concat(Video(dir, "--format", "mp4")).ToArray());
            Assert.Equal(0, i2v.Code);
            string mp4 = Directory.GetFiles(dir, "img2video_*.mp4").Single();
            // vid2vid uses the MP4 that img2video just wrote as its source, so it depends on the
            // first run succeeding.
            var v2v = Cli.Run(new[] { "vid2vid", "--source", mp4, "--vace-strength", "0.8" }.Concat(Video(dir, "--format", "gif")).ToArray());
            Assert.Equal(0, v2v.Code);
            Assert.Contains("Frames: 6 @ 4 fps", v2v.Out);
            Assert.Single(Directory.GetFiles(dir, "vid2vid_*.gif"));
        }

        [Fact]
        public void VideoCommands_RefuseStillModelsAndNoFrames()
        {
            string dir = Cli.Workspace();
            // The second --model comes after the shared one, and the expected error names m.gguf,
            // so the later value is the one used.
            var still = Cli.Run(new[] { "txt2video" }.Concat(Video(dir, "--model", Path.Combine(dir, "m.gguf"))).ToArray());
            Assert.Equal(1, still.Code);
            Assert.Contains("Error: The loaded model '" + Path.Combine(dir, "m.gguf") + "' does not support video generation.", still.Err);
            var none = Cli.Run(new[] { "img2video", "--source", Path.Combine(dir, "in.png") }.Concat(Video(dir, "--frames", "0")).ToArray());
            Assert.Equal(1, none.Code);
            Assert.Contains("Error: Image generation failed: FrameCount must be positive (got 0)", none.Err);
        }

        [Fact]
        public void WithoutFfmpeg_AVideoFormatFallsBackToFrames()
        {
            string dir = Cli.Workspace();
            // Points the ffmpeg lookup at a path that does not exist; the finally block clears it
            // again because every test runs in the same process.
            Environment.SetEnvironmentVariable("CYVIVEX_FFMPEG", Path.Combine(dir, "no-ffmpeg"));
            try
            {
                var (code, stdout, stderr) = Cli.Run(new[] { "txt2video" }.Concat(Video(dir, "--format", "mp4")).ToArray());
                Assert.Equal(0, code);
                Assert.Contains("(6 PNG frames)", stdout);
                Assert.Contains("Note: ffmpeg not found", stderr);
                Assert.Empty(Directory.GetFiles(dir, "*.mp4"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("CYVIVEX_FFMPEG", null);
            }
        }

        [Fact]
        public void ParseVideoFormat_NamesTheFourFormats()
        {
            // Matching ignores case, and Same works because these cases without fields compare as
            // the same instance.
            Assert.Same(VideoIO.VideoFormat.Mp4, VideoIO.parseVideoFormat("MP4"));
            Assert.Same(VideoIO.VideoFormat.Gif, VideoIO.parseVideoFormat("gif"));
            Assert.Same(VideoIO.VideoFormat.Webp, VideoIO.parseVideoFormat("webp"));
            Assert.Same(VideoIO.VideoFormat.ImageSequence, VideoIO.parseVideoFormat("png"));
            Assert.Throws<Exception>(() => VideoIO.parseVideoFormat("avi"));
        }

        [Fact]
        public void SampleEvenly_KeepsAtMostNInOrder()
        {
            var ten = ListModule.OfSeq(Enumerable.Range(0, 10));
            // The expected picks fit a stride of 10 / n rounded down, starting at 0; asking for
            // more items than the list holds returns it whole, and 0 returns nothing.
            Assert.Equal(new[] { 0, 3, 6 }, VideoIO.sampleEvenly(3, ten));
            Assert.Equal(new[] { 0, 2, 4, 6, 8 }, VideoIO.sampleEvenly(5, ten));
            Assert.Equal(ten, VideoIO.sampleEvenly(12, ten));
            Assert.Empty(VideoIO.sampleEvenly(0, ten));
        }
    }
}
