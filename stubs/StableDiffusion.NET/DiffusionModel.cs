// Stand-in for StableDiffusion.NET's model class and its static progress event. The real one runs
// the native stable-diffusion.cpp engine on model weights that can't be had here; this one reads
// the model file's header, then paints each picture from the request itself: the asked size, a
// pattern from the seed and colours from the prompt, the init image (or VACE control frames)
// blended in by strength, and one progress event per sampling step.
using System;
using System.Diagnostics;
using System.IO;
using HPPH;

namespace StableDiffusion.NET;

public sealed class StableDiffusionProgressEventArgs : EventArgs
{
    public int Step { get; }
    public int Steps { get; }
    public float IterationsPerSecond { get; }
    public TimeSpan Elapsed { get; }

    public StableDiffusionProgressEventArgs(int step, int steps, float iterationsPerSecond, TimeSpan elapsed)
    {
        Step = step;
        Steps = steps;
        IterationsPerSecond = iterationsPerSecond;
        Elapsed = elapsed;
    }
}

public static class StableDiffusionCpp
{
    /// <summary>Raised once per sampling step of any model, as the native engine reports it.</summary>
    public static event EventHandler<StableDiffusionProgressEventArgs> Progress;

    internal static void ReportSteps(int steps)
    {
        var sw = Stopwatch.StartNew();
        for (int step = 1; step <= steps; step++)
        {
            double seconds = Math.Max(sw.Elapsed.TotalSeconds, step * 0.001);
            Progress?.Invoke(null, new StableDiffusionProgressEventArgs(step, steps, (float)(step / seconds), sw.Elapsed));
        }
    }
}

public sealed class DiffusionModel : IDisposable
{
    private readonly int _modelSalt;
    private bool _disposed;

    /// <summary>Video models are told apart by name, as Wan video models are named.</summary>
    public bool SupportsVideoGeneration { get; }

    public DiffusionModel(DiffusionModelParameter parameter)
    {
        var header = new byte[64];
        int read;
        using (FileStream stream = File.OpenRead(parameter.ModelPath))
            read = stream.Read(header, 0, header.Length);
        if (read == 0)
            throw new InvalidDataException($"'{parameter.ModelPath}' is empty, not a model file");
        for (int i = 0; i < read; i++)
            _modelSalt = (_modelSalt * 31) + header[i];
        SupportsVideoGeneration = Path.GetFileName(parameter.ModelPath).Contains("wan", StringComparison.OrdinalIgnoreCase);
    }

    public Image<ColorRGB> GenerateImage(ImageGenerationParameter parameter)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        Image<ColorRGB> init = parameter.InitImage;
        int width = parameter.Width > 0 ? parameter.Width : init?.Width ?? 512;
        int height = parameter.Height > 0 ? parameter.Height : init?.Height ?? 512;
        StableDiffusionCpp.ReportSteps(parameter.Steps);
        return Paint(parameter.Prompt, Seed(parameter.Seed), width, height, 0, init, init is null ? 1f : parameter.Strength);
    }

    public Image<ColorRGB>[] GenerateVideo(VideoGenerationParameter parameter)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        long seed = Seed(parameter.Seed);
        StableDiffusionCpp.ReportSteps(parameter.Steps);
        var frames = new Image<ColorRGB>[parameter.FrameCount];
        for (int i = 0; i < frames.Length; i++)
        {
            // Each control frame guides the frames it spans; the init image guides the first frame
            // fully and fades out over the clip.
            int controls = parameter.ControlFrames.Count;
            Image<ColorRGB> guide = controls > 0 ? parameter.ControlFrames[i * controls / frames.Length] : parameter.InitImage;
            float strength = controls > 0 ? 1f - Math.Clamp(parameter.VaceStrength, 0f, 1f)
                : guide is null ? 1f : (float)i / frames.Length;
            frames[i] = Paint(parameter.Prompt, seed, parameter.Width, parameter.Height, i, guide, strength);
        }
        return frames;
    }

    public void Dispose() => _disposed = true;

    private static long Seed(long seed) => seed < 0 ? Random.Shared.NextInt64(0, int.MaxValue) : seed;

    /// <summary>
    /// Stripes whose angle and spacing come from the seed, drifting with the frame index, in two
    /// colours taken from the prompt; a guide image shows through by 1 - strength.
    /// </summary>
    private Image<ColorRGB> Paint(string prompt, long seed, int width, int height, int frame, Image<ColorRGB> guide, float strength)
    {
        var rng = new Random(unchecked((int)((seed * 31) + _modelSalt)));
        double angle = rng.NextDouble() * Math.PI;
        double spacing = 4 + (rng.NextDouble() * Math.Max(width, height) / 4);
        int tone = StableHash(prompt ?? "");
        ColorRGB a = new((byte)tone, (byte)(tone >> 8), (byte)(tone >> 16));
        ColorRGB b = new((byte)(255 - a.R), (byte)(tone >> 24), (byte)(255 - a.B));
        var pixels = new ColorRGB[width * height];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                double wave = 0.5 + (0.5 * Math.Sin((((x * Math.Cos(angle)) + (y * Math.Sin(angle))) / spacing) + (frame * 0.5)));
                float r = (float)(a.R + ((b.R - a.R) * wave));
                float g = (float)(a.G + ((b.G - a.G) * wave));
                float bl = (float)(a.B + ((b.B - a.B) * wave));
                if (guide is not null)
                {
                    ColorRGB s = guide[x * guide.Width / width, y * guide.Height / height];
                    r = (s.R * (1 - strength)) + (r * strength);
                    g = (s.G * (1 - strength)) + (g * strength);
                    bl = (s.B * (1 - strength)) + (bl * strength);
                }
                pixels[(y * width) + x] = new ColorRGB((byte)r, (byte)g, (byte)bl);
            }
        return Image<ColorRGB>.Create(pixels, width, height);
    }

    /// <summary>FNV-1a, so a prompt gives the same colours in every run.</summary>
    private static int StableHash(string text)
    {
        uint hash = 2166136261;
        foreach (char c in text)
            hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}
