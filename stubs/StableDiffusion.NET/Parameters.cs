// Stand-in for StableDiffusion.NET, the .NET binding of the native stable-diffusion.cpp engine:
// NuGet does not serve it here and no model weights can be had. Only the members Cyvivex.Image
// calls: the enums it maps to, and the parameter objects it builds.
using System.Collections.Generic;
using HPPH;

namespace StableDiffusion.NET;

/// <summary>
/// Enums and parameter holders that only store what they are given: each With method sets one
/// property and returns the same instance so calls chain, and none of them checks sizes, steps,
/// strengths or frame counts.
/// </summary>
public enum Sampler { Euler, Euler_A, Heun, DPM2, DPMPP2SA, LCM }

public enum Quantization { Unspecified, F32, F16, Q8_0, Q5_1, Q4_0 }

public sealed class DiffusionModelParameter
{
    public string ModelPath { get; set; } = "";
    public string VaePath { get; set; } = "";
    public int ThreadCount { get; set; } = 1;
    public bool FlashAttention { get; set; }
    public Quantization Quantization { get; set; } = Quantization.Unspecified;
}

public sealed class Lora
{
    public string Path { get; }

    public Lora(string path) => Path = path;
}

public sealed class ImageGenerationParameter
{
    public string Prompt { get; private set; } = "";
    public string NegativePrompt { get; private set; } = "";
    /// <summary>0 means the size of the init image.</summary>
    public int Width { get; private set; }
    public int Height { get; private set; }
    public long Seed { get; private set; } = -1;
    public int ClipSkip { get; private set; } = -1;
    public Sampler Sampler { get; private set; }
    public int Steps { get; private set; } = 20;
    public float Cfg { get; private set; } = 7f;
    public Image<ColorRGB> InitImage { get; private set; }
    public float Strength { get; private set; } = 0.75f;
    public List<Lora> Loras { get; } = new();

    public static ImageGenerationParameter TextToImage(string prompt) => new() { Prompt = prompt };

    public ImageGenerationParameter WithNegativePrompt(string negativePrompt) { NegativePrompt = negativePrompt; return this; }
    public ImageGenerationParameter WithSize(int width, int height) { Width = width; Height = height; return this; }
    public ImageGenerationParameter WithSeed(long seed) { Seed = seed; return this; }
    public ImageGenerationParameter WithClipSkip(int clipSkip) { ClipSkip = clipSkip; return this; }
    public ImageGenerationParameter WithSampler(Sampler sampler) { Sampler = sampler; return this; }
    public ImageGenerationParameter WithSteps(int steps) { Steps = steps; return this; }
    public ImageGenerationParameter WithCfg(float cfg) { Cfg = cfg; return this; }
    public ImageGenerationParameter WithInitImage(Image<ColorRGB> initImage) { InitImage = initImage; return this; }
    public ImageGenerationParameter WithStrength(float strength) { Strength = strength; return this; }
}

public sealed class VideoGenerationParameter
{
    public string Prompt { get; private set; } = "";
    public string NegativePrompt { get; private set; } = "";
    public int Width { get; private set; } = 512;
    public int Height { get; private set; } = 512;
    public long Seed { get; private set; } = -1;
    public Sampler Sampler { get; private set; }
    public int Steps { get; private set; } = 20;
    public float Cfg { get; private set; } = 6f;
    public int FrameCount { get; private set; } = 16;
    public Image<ColorRGB> InitImage { get; private set; }
    public List<Image<ColorRGB>> ControlFrames { get; private set; } = new();
    public float VaceStrength { get; private set; } = 1f;

    public static VideoGenerationParameter TextToVideo(string prompt) => new() { Prompt = prompt };

    public VideoGenerationParameter WithNegativePrompt(string negativePrompt) { NegativePrompt = negativePrompt; return this; }
    public VideoGenerationParameter WithSize(int width, int height) { Width = width; Height = height; return this; }
    public VideoGenerationParameter WithSeed(long seed) { Seed = seed; return this; }
    public VideoGenerationParameter WithSampler(Sampler sampler) { Sampler = sampler; return this; }
    public VideoGenerationParameter WithSteps(int steps) { Steps = steps; return this; }
    public VideoGenerationParameter WithCfg(float cfg) { Cfg = cfg; return this; }
    public VideoGenerationParameter WithFrameCount(int frameCount) { FrameCount = frameCount; return this; }
    public VideoGenerationParameter WithInitImage(Image<ColorRGB> initImage) { InitImage = initImage; return this; }
    public VideoGenerationParameter WithControlFrames(List<Image<ColorRGB>> controlFrames) { ControlFrames = controlFrames; return this; }
    public VideoGenerationParameter WithVaceStrength(float vaceStrength) { VaceStrength = vaceStrength; return this; }
}
