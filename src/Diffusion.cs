/*
 * Turns the app's own generation settings into StableDiffusion.NET calls for text-to-image,
 * image-to-image, text-to-video, image-to-video and VACE video-to-video. Each public entry point
 * follows the same order: validate the parameters, check that the model can do video where needed,
 * load any source image or frames, build the library parameter, time only the GenerateImage or
 * GenerateVideo call, and encode the results as PNG bytes. loadModel produces the
 * DiffusionModelHandle that every generation method needs, and can hand out one cached handle
 * under cacheLock. Progress reporting goes through one library-wide event handler that forwards to
 * a swappable callback guarded by progressSync.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using HPPH;
using HPPH.SkiaSharp;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using StableDiffusion.NET;
using QuantizationType = StableDiffusion.NET.Quantization;
using SamplerType = StableDiffusion.NET.Sampler;

namespace Cyvivex.Image;

/// <summary>
/// Wraps the StableDiffusion.NET DiffusionModel lifecycle.
///
/// Key types from StableDiffusion.NET:
///   StableDiffusion.NET.DiffusionModel
///   StableDiffusion.NET.DiffusionModelParameter
///   StableDiffusion.NET.ImageGenerationParameter
///   StableDiffusion.NET.VideoGenerationParameter
///   StableDiffusion.NET.Quantization   (enum, distinct from Cyvivex.Image.Types.Quantization)
///   StableDiffusion.NET.Sampler        (enum, distinct from Cyvivex.Image.Types.Sampler)
/// </summary>
public static partial class Diffusion
{
    // ------------------------------------------------------------------
    // Type mapping helpers
    // ------------------------------------------------------------------

    public static SamplerType mapSampler(Types.Sampler sampler)
    {
        // The checks run in order and the first matching case wins; DpmPlusPlus2s maps to
        // DPMPP2SA, and any case not listed here falls through to Euler instead of throwing.
        if (sampler.IsEuler) return SamplerType.Euler;
        if (sampler.IsEulerA) return SamplerType.Euler_A;
        if (sampler.IsHeun) return SamplerType.Heun;
        if (sampler.IsDpm2) return SamplerType.DPM2;
        if (sampler.IsDpmPlusPlus2s) return SamplerType.DPMPP2SA;
        if (sampler.IsLcm) return SamplerType.LCM;
        return SamplerType.Euler;
    }

    public static QuantizationType mapQuantization(Types.Quantization quant)
    {
        // Native and any unlisted case both map to Unspecified.
        if (quant.IsNative) return QuantizationType.Unspecified;
        // Each listed precision maps to the library enum member with the matching name.
        if (quant.IsF32) return QuantizationType.F32;
        if (quant.IsF16) return QuantizationType.F16;
        if (quant.IsQ8_0) return QuantizationType.Q8_0;
        if (quant.IsQ5_1) return QuantizationType.Q5_1;
        if (quant.IsQ4_0) return QuantizationType.Q4_0;
        return QuantizationType.Unspecified;
    }

    // ------------------------------------------------------------------
    // Parameter validation
    // ------------------------------------------------------------------

    public static void validateTextToImageParams(Types.TextToImageParams p)
    {
        // Zero and negative step counts are both rejected. Steps are checked before cfg scale, so
        // a value with both wrong reports InvalidSteps.
        if (p.steps <= 0)
            throw new Types.ImageException(Types.ImageError.NewInvalidSteps(p.steps));
        if (p.cfgScale <= 0)
            throw new Types.ImageException(Types.ImageError.NewInvalidCfgScale(p.cfgScale));
        // Dimension checks come last, after the scalar checks have passed.
        ImageIO.validateDimensions(p.size.Width, p.size.Height);
    }

    /// <summary>
    /// Applies the text-to-image checks plus strength. Strength must lie in the closed range 0 to
    /// 1, so 0 and 1 both pass and 1.01 throws InvalidStrength.
    /// </summary>
    public static void validateImageToImageParams(Types.ImageToImageParams p)
    {
        if (p._steps <= 0)
            throw new Types.ImageException(Types.ImageError.NewInvalidSteps(p._steps));
        if (p._cfgScale <= 0)
            throw new Types.ImageException(Types.ImageError.NewInvalidCfgScale(p._cfgScale));
        if (p._strength < 0f || p._strength > 1f)
            throw new Types.ImageException(Types.ImageError.NewInvalidStrength(p._strength));
        // Output size is optional here: with no size nothing is checked, and the init image
        // decides the dimensions.
        if (p._outputSize is { } size)
            ImageIO.validateDimensions(size.Value.Width, size.Value.Height);
    }

    // ------------------------------------------------------------------
    // Sampling & generation (text-to-image)
    // ------------------------------------------------------------------

    public static ImageGenerationParameter buildTextToImageParameter(
        Types.TextToImageParams p) =>
        ImageGenerationParameter.TextToImage(p.prompt)
            .WithNegativePrompt(p.negativePrompt)
            .WithSize(p.size.Width, p.size.Height)
            .WithSeed(p.seed)
            .WithClipSkip(p.clipSkip)
            .WithSampler(mapSampler(p.sampler))
            .WithSteps(p.steps)
            .WithCfg(p.cfgScale);

    /// <summary>
    /// The init image sets the output size unless a size is given, so WithSize is called only then.
    /// </summary>
    public static ImageGenerationParameter buildImageToImageParameter(
        Types.ImageToImageParams p,
        Image<ColorRGB> initImage)
    {
        // Image-to-image is built with the TextToImage factory plus WithInitImage and
        // WithStrength. Clip skip is not set on this path, unlike text-to-image.
        var param = ImageGenerationParameter.TextToImage(p._prompt)
            .WithNegativePrompt(p._negativePrompt)
            .WithInitImage(initImage)
            .WithStrength(p._strength)
            .WithSeed(p._seed)
            .WithSampler(mapSampler(p._sampler))
            .WithSteps(p._steps)
            .WithCfg(p._cfgScale);
        if (p._outputSize is { } size)
            param = param.WithSize(size.Value.Width, size.Value.Height);
        return param;
    }

    /// <summary>
    /// Cached model session state. Access to the cache is serialized through cacheLock.
    /// </summary>
    internal static readonly object cacheLock = new();
    /// <summary>
    /// Starts false. While it is false, loadModel bypasses the cache and returns a new handle on
    /// every call.
    /// </summary>
    internal static bool cachingEnabled = false;
    /// <summary>
    /// Null means nothing is cached. When set, it holds the single handle that loadModel hands back
    /// for an equal config.
    /// </summary>
    internal static FSharpOption<DiffusionModelHandle>? cachedModel = null;

    public static Types.GeneratedImage textToImage(
        DiffusionModelHandle handle,
        Types.TextToImageParams p)
    {
        // Validation runs before any parameter is built or the model is touched, so bad input
        // fails cheaply.
        validateTextToImageParams(p);
        var param = buildTextToImageParameter(p);

        // A LoRA is attached only when the handle's config names one. It comes from the model
        // config, not from the per-call parameters.
        if (handle.config.LoraPath is { } lora)
            param.Loras.Add(new Lora(lora.Value));

        // The stopwatch covers only the native generation call. PNG encoding and parameter
        // building are excluded from the reported time.
        var sw = Stopwatch.StartNew();
        var image = handle.model.GenerateImage(param);
        sw.Stop();

        if (image is null)
            throw new Types.ImageException(
                Types.ImageError.NewGenerationFailed("Model returned null image"));

        // Width and height come from the produced image. Seed and steps echo the requested values,
        // not anything read back from the model.
        return new Types.GeneratedImage(
            image.ToPng(),
            image.Width,
            image.Height,
            p.seed,
            p.steps,
            sw.ElapsedMilliseconds);
    }

    // ------------------------------------------------------------------
    // Image-to-image
    // ------------------------------------------------------------------

    public static Types.GeneratedImage imageToImage(
        DiffusionModelHandle handle,
        Types.ImageToImageParams p)
    {
        // Parameters are validated before the source image is read, so invalid settings never
        // cause file I/O.
        validateImageToImageParams(p);
        var initImage = ImageIO.loadImage(p._sourceImagePath);
        var param = buildImageToImageParameter(p, initImage);

        if (handle.config.LoraPath is { } lora)
            param.Loras.Add(new Lora(lora.Value));

        var sw = Stopwatch.StartNew();
        // When the output size was left out, the result has the init image's dimensions, so the
        // reported width and height may differ from any requested size.
        var resultImage = handle.model.GenerateImage(param);
        sw.Stop();

        if (resultImage is null)
            throw new Types.ImageException(
                Types.ImageError.NewGenerationFailed("Model returned null image"));

        return new Types.GeneratedImage(
            resultImage.ToPng(),
            resultImage.Width,
            resultImage.Height,
            p._seed,
            p._steps,
            sw.ElapsedMilliseconds);
    }

    // ------------------------------------------------------------------
    // Text-to-video
    // ------------------------------------------------------------------

    public static void validateTextToVideoParams(Types.TextToVideoParams p)
    {
        // Same step and cfg checks as for images. Frame count and fps have no dedicated error case
        // and are reported as GenerationFailed with a message that includes the bad value.
        if (p._steps <= 0)
            throw new Types.ImageException(Types.ImageError.NewInvalidSteps(p._steps));
        if (p._cfgScale <= 0)
            throw new Types.ImageException(Types.ImageError.NewInvalidCfgScale(p._cfgScale));
        if (p._frameCount <= 0)
            throw new Types.ImageException(
                Types.ImageError.NewGenerationFailed(
                    $"FrameCount must be positive (got {p._frameCount})"));
        if (p._fps <= 0)
            throw new Types.ImageException(
                Types.ImageError.NewGenerationFailed(
                    $"Fps must be positive (got {p._fps})"));
        ImageIO.validateDimensions(p._size.Width, p._size.Height);
    }

    /// <summary>
    /// Mirrors the text-to-video checks, but reads the image-to-video record's lowercase fields.
    /// </summary>
    public static void validateImageToVideoParams(Types.ImageToVideoParams p)
    {
        if (p.steps <= 0)
            throw new Types.ImageException(Types.ImageError.NewInvalidSteps(p.steps));
        if (p.cfgScale <= 0)
            throw new Types.ImageException(Types.ImageError.NewInvalidCfgScale(p.cfgScale));
        if (p.frameCount <= 0)
            throw new Types.ImageException(
                Types.ImageError.NewGenerationFailed(
                    $"FrameCount must be positive (got {p.frameCount})"));
        if (p.fps <= 0)
            throw new Types.ImageException(
                Types.ImageError.NewGenerationFailed(
                    $"Fps must be positive (got {p.fps})"));
        ImageIO.validateDimensions(p.size.Width, p.size.Height);
    }

    /// <summary>
    /// Frame count is passed to the model, but fps is not; fps only labels the returned video in
    /// framesToVideo.
    /// </summary>
    public static VideoGenerationParameter buildTextToVideoParameter(
        Types.TextToVideoParams p) =>
        VideoGenerationParameter.TextToVideo(p._prompt)
            .WithNegativePrompt(p._negativePrompt)
            .WithSize(p._size.Width, p._size.Height)
            .WithSeed(p._seed)
            .WithSampler(mapSampler(p._sampler))
            .WithSteps(p._steps)
            .WithCfg(p._cfgScale)
            .WithFrameCount(p._frameCount);

    /// <summary>
    /// Unlike image-to-image, size is always set here, so the init image does not decide the video
    /// dimensions.
    /// </summary>
    public static VideoGenerationParameter buildImageToVideoParameter(
        Types.ImageToVideoParams p,
        Image<ColorRGB> initImage) =>
        VideoGenerationParameter.TextToVideo(p.prompt)
            .WithNegativePrompt(p.negativePrompt)
            .WithInitImage(initImage)
            .WithSize(p.size.Width, p.size.Height)
            .WithSeed(p.seed)
            .WithSampler(mapSampler(p.sampler))
            .WithSteps(p.steps)
            .WithCfg(p.cfgScale)
            .WithFrameCount(p.frameCount);

    /// <summary>
    /// Shared tail of all three video paths. It turns raw frames into PNG bytes and packages them
    /// with the request metadata.
    /// </summary>
    internal static Types.GeneratedVideo framesToVideo(
        Image<ColorRGB>[] frames,
        int fps,
        long seed,
        int steps,
        long elapsedMs)
    {
        // A null or empty frame array from the model becomes GenerationFailed rather than an index
        // error on frames[0].
        if (frames is null || frames.Length == 0)
            throw new Types.ImageException(
                Types.ImageError.NewGenerationFailed("Model returned no video frames"));

        // Frames are encoded in order, so index i in the resulting F# list is frame i of the
        // video.
        var pngs = new byte[frames.Length][];
        for (int i = 0; i < pngs.Length; i++)
            pngs[i] = frames[i].ToPng();

        // Dimensions are taken from the first frame only. The frame count is the number actually
        // returned, which can differ from the requested count.
        return new Types.GeneratedVideo(
            ListModule.OfArray(pngs),
            frames[0].Width,
            frames[0].Height,
            frames.Length,
            fps,
            seed,
            steps,
            elapsedMs);
    }

    public static Types.GeneratedVideo textToVideo(
        DiffusionModelHandle handle,
        Types.TextToVideoParams p)
    {
        validateTextToVideoParams(p);
        // The capability check comes after validation, so invalid parameters are reported even for
        // a model without video support.
        if (!handle.model.SupportsVideoGeneration)
            throw new Types.ImageException(
                Types.ImageError.NewVideoNotSupported(handle.config.ModelPath));

        var param = buildTextToVideoParameter(p);
        var sw = Stopwatch.StartNew();
        var frames = handle.model.GenerateVideo(param);
        sw.Stop();
        // The elapsed time is taken before PNG encoding in framesToVideo, so it measures
        // generation alone.
        return framesToVideo(frames, p._fps, p._seed, p._steps, sw.ElapsedMilliseconds);
    }

    public static Types.GeneratedVideo imageToVideo(
        DiffusionModelHandle handle,
        Types.ImageToVideoParams p)
    {
        validateImageToVideoParams(p);
        if (!handle.model.SupportsVideoGeneration)
            throw new Types.ImageException(
                Types.ImageError.NewVideoNotSupported(handle.config.ModelPath));

        // The source image is loaded only after the capability check, so a model without video
        // support never reads the file.
        var initImage = ImageIO.loadImage(p.sourceImagePath);
        var param = buildImageToVideoParameter(p, initImage);
        var sw = Stopwatch.StartNew();
        var frames = handle.model.GenerateVideo(param);
        sw.Stop();
        return framesToVideo(frames, p.fps, p.seed, p.steps, sw.ElapsedMilliseconds);
    }

    // ------------------------------------------------------------------
    // Video-to-Video (VACE conditioning)
    // ------------------------------------------------------------------

    public static void validateVideoToVideoParams(Types.VideoToVideoParams p)
    {
        // Same field checks as the other video paths, using this record's PascalCase members.
        if (p.Steps <= 0)
            throw new Types.ImageException(Types.ImageError.NewInvalidSteps(p.Steps));
        if (p.CfgScale <= 0)
            throw new Types.ImageException(Types.ImageError.NewInvalidCfgScale(p.CfgScale));
        if (p.FrameCount <= 0)
            throw new Types.ImageException(
                Types.ImageError.NewGenerationFailed(
                    $"FrameCount must be positive (got {p.FrameCount})"));
        if (p.Fps <= 0)
            throw new Types.ImageException(
                Types.ImageError.NewGenerationFailed(
                    $"Fps must be positive (got {p.Fps})"));
        ImageIO.validateDimensions(p.Size.Width, p.Size.Height);
    }

    /// <summary>
    /// Builds the VACE video-to-video generation parameter. The caller is
    /// responsible for decoding the source control frames beforehand — pure
    /// function, so it's trivially testable.
    /// </summary>
    public static VideoGenerationParameter buildVideoToVideoParameter(
        Types.VideoToVideoParams p,
        Image<ColorRGB>[] controlFrames) =>
        VideoGenerationParameter.TextToVideo(p.Prompt)
            .WithNegativePrompt(p.NegativePrompt)
            .WithControlFrames([.. controlFrames])
            .WithVaceStrength(p.ConditioningStrength)
            .WithSize(p.Size.Width, p.Size.Height)
            .WithSeed(p.Seed)
            .WithSampler(mapSampler(p.Sampler))
            .WithSteps(p.Steps)
            .WithCfg(p.CfgScale)
            .WithFrameCount(p.FrameCount);

    /// <summary>
    /// Orchestrates video-to-video: extracts frames from the source, keeps an evenly
    /// spaced sample, writes each to a temp directory and loads it as an Image, runs the
    /// generation engine with VACE control frames, and cleans up the temp directory.
    /// </summary>
    public static Types.GeneratedVideo videoToVideo(
        DiffusionModelHandle handle,
        Types.VideoToVideoParams p)
    {
        // Validation and the capability check both run before any frames are extracted from the
        // source video.
        validateVideoToVideoParams(p);
        if (!handle.model.SupportsVideoGeneration)
            throw new Types.ImageException(
                Types.ImageError.NewVideoNotSupported(handle.config.ModelPath));

        // extractFrames is told the requested frame count, and sampleEvenly then reduces what came
        // back to at most that many evenly spaced frames.
        var allFrames = VideoIO.extractFrames(p.SourceVideoPath, p.FrameCount);
        var sampled = VideoIO.sampleEvenly(p.FrameCount, allFrames);
        // An empty sample, for example a source with no decodable frames, stops here before any
        // temp directory is created or the model is called.
        if (sampled.IsEmpty)
            throw new Types.ImageException(
                Types.ImageError.NewGenerationFailed(
                    $"No control frames found in source: {p.SourceVideoPath}"));

        var controlImages = loadFrames(sampled);

        // The control images go to the model as VACE control frames, weighted by
        // ConditioningStrength.
        var param = buildVideoToVideoParameter(p, controlImages);
        var sw = Stopwatch.StartNew();
        // Only generation is timed. Frame extraction, sampling and loading happen before the
        // stopwatch starts.
        var frames = handle.model.GenerateVideo(param);
        sw.Stop();
        return framesToVideo(frames, p.Fps, p.Seed, p.Steps, sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Loads PNG frames as images through a temp directory, since ImageIO.loadImage reads files.
    /// Video-to-video and captioning both use it for frames taken from a video.
    /// </summary>
    internal static Image<ColorRGB>[] loadFrames(FSharpList<byte[]> sampled)
    {
        // The GUID formatted with N gives every call its own directory, so concurrent calls cannot
        // overwrite each other's frames.
        var tmp = Path.Combine(Path.GetTempPath(), $"cyvivex-vace-{Guid.NewGuid():N}");
        Directory.CreateDirectory(tmp);
        Image<ColorRGB>[] images;
        try
        {
            // The spread materializes the lazy Select inside the try, so every file is written and
            // read before the finally deletes the directory.
            images = [
                .. sampled.Select((png, i) =>
                {
                    // Six-digit zero padding keeps the names in order; index 7 becomes
                    // cf_000007.png.
                    var framePath = Path.Combine(tmp, $"cf_{i:D6}.png");
                    File.WriteAllBytes(framePath, png);
                    return ImageIO.loadImage(framePath);
                })];
        }
        finally
        {
            // Deletion errors are swallowed so cleanup never hides the result. If loading threw,
            // that exception still propagates after this runs.
            try { Directory.Delete(tmp, recursive: true); }
            catch (Exception) { /* best effort */ }
        }
        return images;
    }

    // ------------------------------------------------------------------
    // Progress reporting — SD.NET exposes its Progress event on the static
    // StableDiffusionCpp class, not per-model. One handler forwards to a
    // mutable callback slot so users can swap callbacks without re-subscribing.
    // ------------------------------------------------------------------

    internal static FSharpOption<FSharpFunc<Types.GenerationProgress, Unit>>? progressCallback = null;
    /// <summary>
    /// Guards against attaching forwardProgress more than once to the static event. Once set,
    /// nothing in this class detaches the handler.
    /// </summary>
    internal static bool progressHandlerRegistered = false;
    /// <summary>
    /// Guards both the callback slot and the registration flag, so swapping the callback and
    /// first-time registration cannot interleave.
    /// </summary>
    internal static readonly object progressSync = new();

    /// <summary>
    /// Makes callback the one that receives progress, attaching the shared handler on first use.
    /// </summary>
    public static void setProgressCallback(FSharpOption<FSharpFunc<Types.GenerationProgress, Unit>> callback)
    {
        // The assignment and the one-time registration happen under the same lock, so two first
        // calls cannot both subscribe.
        lock (progressSync)
        {
            // Passing None, which F# represents as null, empties the slot. The handler stays
            // attached but forwards nothing.
            progressCallback = callback;
            if (!progressHandlerRegistered)
            {
                StableDiffusionCpp.Progress += forwardProgress;
                progressHandlerRegistered = true;
            }
        }
    }

    /// <summary>
    /// Runs for progress from any model, because the event is library-wide.
    /// </summary>
    static void forwardProgress(object sender, StableDiffusionProgressEventArgs e)
    {
        FSharpOption<FSharpFunc<Types.GenerationProgress, Unit>>? callback;
        // The callback is copied under the lock and invoked outside it, so a slow callback never
        // blocks setProgressCallback.
        lock (progressSync)
            callback = progressCallback;
        // The fraction is step over total steps in float; step 5 of 20 gives 0.25. Elapsed time is
        // truncated to whole milliseconds by the cast.
        if (callback is { } some)
            some.Value.Invoke(new Types.GenerationProgress(
                e.Step, e.Steps, (float)e.Step / e.Steps, e.IterationsPerSecond, (long)e.Elapsed.TotalMilliseconds));
    }

    /// <summary>
    /// A missing VAE path becomes an empty string. Thread count, flash attention and the mapped
    /// quantization are copied from the config.
    /// </summary>
    internal static DiffusionModelParameter buildModelParameter(Types.DiffusionModelConfig config) =>
        new DiffusionModelParameter
        {
            ModelPath = config.modelPath,
            VaePath = config.vaePath is { } vae ? vae.Value : "",
            ThreadCount = config.threadCount,
            FlashAttention = config.useFlashAttention,
            Quantization = mapQuantization(config.quantization),
        };

    /// <summary>
    /// An empty or missing model path raises ModelNotFound before anything is loaded. With caching
    /// on, a config equal to the cached one gets the cached handle, and another config replaces
    /// it, freeing the old model; with caching off the caller owns the new handle.
    /// </summary>
    public static DiffusionModelHandle loadModel(Types.DiffusionModelConfig config)
    {
        // The file check runs before taking the lock. A null path is reported as an empty string
        // in ModelNotFound.
        if (string.IsNullOrEmpty(config.modelPath) || !File.Exists(config.modelPath))
            throw new Types.ImageException(Types.ImageError.NewModelNotFound(config.modelPath ?? ""));
        lock (cacheLock)
        {
            // Uncached handles are not cache-owned, so their Dispose frees the model.
            if (!cachingEnabled)
                return createHandle(config, false);
            if (cachedModel is { } cached && cached.Value.config.Equals(config))
                return cached.Value;
            // The old model is freed directly, because Dispose on a cache-owned handle does
            // nothing. Clearing the slot before creating the new handle keeps a failed load from
            // leaving a freed model in the cache.
            cachedModel?.Value.model.Dispose();
            cachedModel = null;
            var handle = createHandle(config, true);
            cachedModel = FSharpOption<DiffusionModelHandle>.Some(handle);
            return handle;
        }
    }

    /// <summary>
    /// Only the DiffusionModel constructor is inside the try, so any error it raises becomes
    /// ModelLoadFailed carrying just its message. Errors from building the parameter are not
    /// wrapped.
    /// </summary>
    internal static DiffusionModelHandle createHandle(Types.DiffusionModelConfig config, bool cacheOwned)
    {
        var modelParam = buildModelParameter(config);
        try
        {
            var model = new DiffusionModel(modelParam);
            return new DiffusionModelHandle(model, config, FSharpOption<bool>.Some(cacheOwned));
        }
        catch (Exception e)
        {
            throw new Types.ImageException(Types.ImageError.NewModelLoadFailed(e.Message));
        }
    }

    // ------------------------------------------------------------------
    // DiffusionModelHandle — wraps a loaded model for resource management
    // ------------------------------------------------------------------

    /// <summary>
    /// Live inference session. Owns a StableDiffusion.NET.DiffusionModel.
    /// </summary>
    [Serializable]
    public partial class DiffusionModelHandle : IDisposable
    {
        /// <summary>
        /// Set by the constructor; Dispose frees it only for handles the cache does not own.
        /// </summary>
        internal DiffusionModel model = null!;
        /// <summary>
        /// Kept so loadModel can compare it with a new config, and so video errors can report the
        /// model path.
        /// </summary>
        internal Types.DiffusionModelConfig config = null!;
        internal bool cacheOwned = false;

        public DiffusionModelHandle(DiffusionModel model, Types.DiffusionModelConfig config, FSharpOption<bool> cacheOwned)
        {
            this.model = model;
            this.config = config;
            // A None option, which is null at runtime, counts as not cache-owned, as does Some
            // false.
            this.cacheOwned = cacheOwned is { } owned && owned.Value;
        }

        /// <summary>
        /// A cache-owned model stays loaded for the next call; the cache frees it when it is
        /// replaced.
        /// </summary>
        public void Dispose()
        {
            // Only handles the cache does not own free their model. Disposing a cached handle
            // leaves the model loaded for later calls.
            if (!cacheOwned)
                model.Dispose();
        }
    }
}
