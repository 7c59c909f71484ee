using System;
using System.Diagnostics;
using System.IO;
using HPPH;
using Microsoft.FSharp.Core;
using MultimodalRuntime;

namespace Cyvivex.Image;

/// <summary>
/// Captions an image, with optional video frames and audio, through a multimodal model.
/// </summary>
[CompilationMapping(SourceConstructFlags.Module)]
public static class Caption
{
    /// <summary>
    /// An empty or missing path raises ModelNotFound; a file the runtime refuses, ModelLoadFailed.
    /// </summary>
    public static MultimodalModel loadModel(Types.CaptionModelConfig config)
    {
        if (string.IsNullOrEmpty(config.modelPath) || !File.Exists(config.modelPath))
            throw new Types.ImageException(Types.ImageError.NewModelNotFound(config.modelPath ?? ""));
        try
        {
            return MultimodalModel.Load(config.modelPath);
        }
        catch (Exception e)
        {
            throw new Types.ImageException(Types.ImageError.NewModelLoadFailed(e.Message));
        }
    }

    /// <summary>
    /// --prompt when given, else the question for the detail level.
    /// </summary>
    public static string promptFor(Types.CaptionParams p)
    {
        if (p.customPrompt is { } custom)
            return custom.Value;
        if (p.detail.IsBrief)
            return "Describe this in one short sentence.";
        if (p.detail.IsDetailed)
            return "Describe this in detail: subjects, colours, brightness, composition, motion and sound.";
        return "Describe this in a few sentences.";
    }

    /// <summary>
    /// The image must load; --video adds frameSamples frames taken evenly from the video, and the
    /// audio path goes to the model with them. Only the model's answer is timed, and an empty
    /// answer or a model error is a CaptionFailed.
    /// </summary>
    public static Types.CaptionResult caption(MultimodalModel model, Types.CaptionParams p)
    {
        Image<ColorRGB> image = ImageIO.loadImage(p.imagePath);
        Image<ColorRGB>[] frames = p.videoPath is { } video
            ? Diffusion.loadFrames(VideoIO.sampleEvenly(p.frameSamples, VideoIO.extractFrames(video.Value, p.frameSamples)))
            : Array.Empty<Image<ColorRGB>>();
        var sw = Stopwatch.StartNew();
        MultimodalAnswer answer;
        try
        {
            answer = model.Answer(promptFor(p), [image, .. frames], p.audioPath?.Value, p.maxTokens);
        }
        catch (Exception e)
        {
            throw new Types.ImageException(Types.ImageError.NewCaptionFailed(e.Message));
        }
        sw.Stop();
        if (string.IsNullOrWhiteSpace(answer.Text))
            throw new Types.ImageException(Types.ImageError.NewCaptionFailed("the model returned an empty caption"));
        return new Types.CaptionResult(answer.Text, answer.TokenCount, sw.ElapsedMilliseconds);
    }
}
