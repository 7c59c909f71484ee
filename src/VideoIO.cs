using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex.Image
{
  /// <summary>
  /// Writes generated videos with ffmpeg (the path in CYVIVEX_FFMPEG, else ffmpeg on PATH), or as
  /// a folder of PNG frames, and decodes source videos into PNG frames.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class VideoIO
  {
    [Serializable]
    public sealed class VideoFormat : Types.FieldlessUnion<VideoFormat>
    {
      VideoFormat(int _tag) : base(_tag)
      {
      }

      public static VideoFormat Mp4 { get; } = new VideoFormat(0);
      public static VideoFormat Gif { get; } = new VideoFormat(1);
      public static VideoFormat Webp { get; } = new VideoFormat(2);
      public static VideoFormat ImageSequence { get; } = new VideoFormat(3);
    }

    [Serializable]
    public abstract class VideoWriteResult
    {
      [Serializable]
      public sealed class WroteFile : VideoWriteResult
      {
        internal readonly string _path;

        internal WroteFile(string _path)
        {
          this._path = _path;
        }
      }

      /// <summary>
      /// A folder of PNG frames; fellBack is true when a video file was asked for but no ffmpeg
      /// could be found.
      /// </summary>
      [Serializable]
      public sealed class WroteSequence : VideoWriteResult
      {
        internal readonly string _dir;

        internal readonly bool _fellBack;

        internal WroteSequence(string _dir, bool _fellBack)
        {
          this._dir = _dir;
          this._fellBack = _fellBack;
        }
      }
    }

    /// <summary>
    /// "png", the default --format, names the PNG frame sequence. Unknown text throws, as the other
    /// parsers do.
    /// </summary>
    public static VideoFormat parseVideoFormat(string s)
    {
      string lowered = s.ToLowerInvariant();
      if (lowered == "mp4")
        return VideoFormat.Mp4;
      if (lowered == "gif")
        return VideoFormat.Gif;
      if (lowered == "webp")
        return VideoFormat.Webp;
      if (lowered == "png")
        return VideoFormat.ImageSequence;
      throw new Exception("Unknown video format: " + lowered + " (expected mp4, gif, webp or png)");
    }

    /// <summary>
    /// CYVIVEX_FFMPEG wins when set, even when it points at nothing; otherwise the first ffmpeg on
    /// PATH. None when neither exists.
    /// </summary>
    internal static FSharpOption<string> findFfmpeg()
    {
      string configured = Environment.GetEnvironmentVariable("CYVIVEX_FFMPEG");
      if (!string.IsNullOrEmpty(configured))
        return File.Exists(configured) ? FSharpOption<string>.Some(configured) : null;
      string found = (Environment.GetEnvironmentVariable("PATH") ?? "")
        .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
        .Select(dir => Path.Combine(dir, "ffmpeg"))
        .FirstOrDefault(File.Exists);
      return found is null ? null : FSharpOption<string>.Some(found);
    }

    static void runFfmpeg(string ffmpeg, FSharpList<string> args)
    {
      var psi = new ProcessStartInfo(ffmpeg) { RedirectStandardError = true, RedirectStandardOutput = true, RedirectStandardInput = true };
      foreach (string a in ListModule.Append(ListModule.OfArray(new[] { "-hide_banner", "-loglevel", "error", "-nostdin", "-y" }), args))
        psi.ArgumentList.Add(a);
      using Process proc = Process.Start(psi);
      proc.StandardInput.Close();
      var stdout = proc.StandardOutput.ReadToEndAsync();
      string err = proc.StandardError.ReadToEnd();
      stdout.Wait();
      proc.WaitForExit();
      if (proc.ExitCode != 0)
        throw new Types.ImageException(Types.ImageError.NewGenerationFailed("ffmpeg failed: " + err.Trim()));
    }

    static string writeFrames(FSharpList<byte[]> frames, string dir)
    {
      Directory.CreateDirectory(dir);
      int i = 0;
      foreach (byte[] png in frames)
      {
        i = i + 1;
        File.WriteAllBytes(Path.Combine(dir, $"frame_{i:D6}.png"), png);
      }
      return Path.Combine(dir, "frame_%06d.png");
    }

    /// <summary>
    /// Mp4, Gif and Webp go to &lt;outputDir&gt;/&lt;stem&gt;.&lt;ext&gt; at the video's fps;
    /// only mp4 carries the audio. The image sequence, and the fallback when no ffmpeg exists, is
    /// the folder &lt;outputDir&gt;/&lt;stem&gt;.
    /// </summary>
    public static VideoWriteResult writeVideo(VideoFormat format, Types.GeneratedVideo video, string outputDir, string stem, FSharpOption<string> audio)
    {
      FSharpOption<string> ffmpeg = format.Equals(VideoFormat.ImageSequence) ? null : findFfmpeg();
      if (ffmpeg == null)
      {
        string dir = Path.Combine(outputDir, stem);
        writeFrames(video.frames, dir);
        return new VideoWriteResult.WroteSequence(dir, !format.Equals(VideoFormat.ImageSequence));
      }

      string tmp = Path.Combine(Path.GetTempPath(), $"cyvivex-frames-{Guid.NewGuid():N}");
      try
      {
        string pattern = writeFrames(video.frames, tmp);
        FSharpList<string> input = ListModule.OfArray(new[] { "-framerate", video.fps.ToString(), "-i", pattern });
        string outPath;
        FSharpList<string> encode;
        if (format.Equals(VideoFormat.Mp4))
        {
          outPath = Path.Combine(outputDir, stem + ".mp4");
          encode = audio is { } a
            ? ListModule.OfArray(new[] { "-i", a.Value, "-c:v", "libx264", "-pix_fmt", "yuv420p", "-c:a", "aac", "-shortest" })
            : ListModule.OfArray(new[] { "-c:v", "libx264", "-pix_fmt", "yuv420p" });
        }
        else if (format.Equals(VideoFormat.Gif))
        {
          outPath = Path.Combine(outputDir, stem + ".gif");
          encode = ListModule.OfArray(new[] { "-loop", "0" });
        }
        else
        {
          outPath = Path.Combine(outputDir, stem + ".webp");
          encode = ListModule.OfArray(new[] { "-c:v", "libwebp_anim", "-loop", "0" });
        }
        runFfmpeg(ffmpeg.Value, ListModule.Append(input, ListModule.Append(encode, FSharpList<string>.Cons(outPath, FSharpList<string>.Empty))));
        return new VideoWriteResult.WroteFile(outPath);
      }
      finally
      {
        try { Directory.Delete(tmp, true); }
        catch (Exception) { /* best effort */ }
      }
    }

    /// <summary>
    /// Decodes every frame of the video into PNG bytes, in order; the caller keeps n of them with
    /// sampleEvenly, so n below 1 decodes nothing.
    /// </summary>
    public static FSharpList<byte[]> extractFrames(string path, int n)
    {
      if (!File.Exists(path))
        throw new FileNotFoundException("Source video not found: " + path);
      if (n < 1)
        return FSharpList<byte[]>.Empty;
      FSharpOption<string> ffmpeg = findFfmpeg();
      if (ffmpeg == null)
        throw new Exception("ffmpeg not found: reading a video needs ffmpeg (install it, or set CYVIVEX_FFMPEG=<path>)");
      string tmp = Path.Combine(Path.GetTempPath(), $"cyvivex-extract-{Guid.NewGuid():N}");
      Directory.CreateDirectory(tmp);
      try
      {
        runFfmpeg(ffmpeg.Value, ListModule.OfArray(new[] { "-i", path, Path.Combine(tmp, "frame_%06d.png") }));
        return ListModule.OfSeq(Directory.GetFiles(tmp, "frame_*.png").OrderBy(f => f, StringComparer.Ordinal).Select(File.ReadAllBytes));
      }
      finally
      {
        try { Directory.Delete(tmp, true); }
        catch (Exception) { /* best effort */ }
      }
    }

    /// <summary>
    /// At most n frames, evenly spaced and in order, starting with the first; all of them when
    /// there are no more than n. For 10 frames and n = 3 that is frames 0, 3 and 6.
    /// </summary>
    public static FSharpList<T> sampleEvenly<T>(int n, FSharpList<T> frames)
    {
      int count = frames.Length;
      if (count <= n)
        return frames;
      if (n < 1)
        return FSharpList<T>.Empty;
      T[] all = ListModule.ToArray(frames);
      return ListModule.OfSeq(Enumerable.Range(0, n).Select(i => all[(int)((long)i * count / n)]));
    }
  }
}
