/*
 * Builds one fixed set of preset image sizes, model configurations and generation parameters, and
 * exposes some of them through public properties under Types. Each Types.ImageSizes property and
 * Types.DiffusionModelConfigs.defaultGpu reads a TypeDefaults field. The first such read runs the
 * static constructor, which assigns every field in a single pass. Later presets in that pass are
 * built by reading earlier ones back, so the order of assignments matters.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex.Image
{
    public static partial class Types
    {
        /// <summary>
        /// Each property returns the same shared value on every read. Reading one forces
        /// TypeDefaults to initialize before the value comes back.
        /// </summary>
        public static class ImageSizes
        {
            public static ImageSize sd512 => TypeDefaults.Sd512;

            public static ImageSize sd768 => TypeDefaults.Sd768;

            public static ImageSize sdxl1024 => TypeDefaults.Sdxl1024;

            public static ImageSize landscape => TypeDefaults.Landscape;

            public static ImageSize portrait => TypeDefaults.Portrait;
        }

        public static partial class DiffusionModelConfigs
        {
            /// <summary>
            /// Gives the GPU preset, which differs from the CPU preset only in its final flag.
            /// </summary>
            public static DiffusionModelConfig defaultGpu => TypeDefaults.DefaultGpuConfig;
        }
    }

    internal static class TypeDefaults
    {
        internal static readonly Cyvivex.Image.Types.ImageSize Sd512;

        internal static readonly Cyvivex.Image.Types.ImageSize Sd768;

        internal static readonly Cyvivex.Image.Types.ImageSize Sdxl1024;

        internal static readonly Cyvivex.Image.Types.ImageSize Landscape;

        internal static readonly Cyvivex.Image.Types.ImageSize Portrait;

        internal static readonly Cyvivex.Image.Types.DiffusionModelConfig DefaultCpuConfig;

        /// <summary>
        /// Holds Environment.ProcessorCount as read once at type initialization. Later changes to
        /// the machine's count are not picked up here.
        /// </summary>
        internal static readonly int ProcessorCount;

        internal static readonly Cyvivex.Image.Types.DiffusionModelConfig DefaultGpuConfig;

        internal static readonly Cyvivex.Image.Types.TextToImageParams DefaultTextToImage;

        internal static readonly Cyvivex.Image.Types.TextToImageParams SdxlTextToImage;

        internal static readonly Cyvivex.Image.Types.TextToImageParams LowCfgTextToImage;

        internal static readonly Cyvivex.Image.Types.ImageToImageParams DefaultImageToImage;

        internal static readonly Cyvivex.Image.Types.TextToVideoParams DefaultTextToVideo;

        internal static readonly Cyvivex.Image.Types.ImageToVideoParams DefaultImageToVideo;

        internal static readonly Cyvivex.Image.Types.VideoToVideoParams DefaultVideoToVideo;

        internal static readonly Cyvivex.Image.Types.CaptionParams DefaultCaption;

        internal static readonly Cyvivex.Image.Types.CaptionParams BriefCaption;

        internal static readonly Cyvivex.Image.Types.CaptionParams DetailedCaption;

        internal static int InitState;

        static TypeDefaults()
        {
            // The sizes are assigned first because the parameter presets below read them back
            // through Types.ImageSizes, which returns these same fields. If the sizes came later,
            // those presets would capture unassigned defaults instead.
            Sd512 = new(512, 512);
            Sd768 = new(768, 768);
            Sdxl1024 = new(1024, 1024);
            Landscape = new(1024, 768);
            Portrait = new(768, 1024);
            ProcessorCount = Environment.ProcessorCount;
            int threads;
            // The thread count is clamped to at least 1, so a zero or negative ProcessorCount still
            // yields a single worker thread.
            if (1 < ProcessorCount)
            {
                threads = ProcessorCount;
            }
            else
            {
                threads = 1;
            }

            DefaultCpuConfig = new("", null, null, Types.Quantization.Native, threads, true, false);
            // The GPU default copies the first six fields from defaultCpu and changes only the
            // last flag to true, where the CPU default passes false. It must stay after the
            // DefaultCpuConfig assignment above so the CPU values it reads already exist.
            DefaultGpuConfig = new(Types.DiffusionModelConfigs.defaultCpu.modelPath, Types.DiffusionModelConfigs.defaultCpu.vaePath, Types.DiffusionModelConfigs.defaultCpu.loraPath, Types.DiffusionModelConfigs.defaultCpu.quantization, Types.DiffusionModelConfigs.defaultCpu.threadCount, Types.DiffusionModelConfigs.defaultCpu.useFlashAttention, true);
            // The three text-to-image presets differ only in size, in the step count (20, or 25
            // for SDXL) and in the float that follows it (7, or 1 for the low-CFG preset).
            DefaultTextToImage = new("", "", Types.ImageSizes.sd512, 20, 7f, -1L, Types.Sampler.Euler, 1, 1);
            SdxlTextToImage = new("", "", Types.ImageSizes.sdxl1024, 25, 7f, -1L, Types.Sampler.Euler, 1, 1);
            LowCfgTextToImage = new("", "", Types.ImageSizes.sdxl1024, 20, 1f, -1L, Types.Sampler.Euler, 1, 1);
            DefaultImageToImage = new("", "", "", 0.75f, 20, 7f, -1L, Types.Sampler.Euler, null);
            // The three video presets share sd512, 20 steps, 6f, Euler and the trailing 16 and 8.
            // Video-to-video adds one more float argument, 1f.
            DefaultTextToVideo = new("", "", Types.ImageSizes.sd512, 20, 6f, -1L, Types.Sampler.Euler, 16, 8);
            DefaultImageToVideo = new("", "", "", Types.ImageSizes.sd512, 20, 6f, -1L, Types.Sampler.Euler, 16, 8);
            DefaultVideoToVideo = new("", "", "", Types.ImageSizes.sd512, 20, 6f, -1L, Types.Sampler.Euler, 16, 8, 1f);
            DefaultCaption = new("", null, null, 8, Types.CaptionDetail.Standard, 256, null);
            // Brief and Detailed copy every field from Types.CaptionDefaults.standard except the
            // detail level and the integer after it. Brief uses 64 and Detailed uses 1024, where
            // DefaultCaption uses 256.
            BriefCaption = new(Types.CaptionDefaults.standard.imagePath, Types.CaptionDefaults.standard.videoPath, Types.CaptionDefaults.standard.audioPath, Types.CaptionDefaults.standard.frameSamples, Types.CaptionDetail.Brief, 64, Types.CaptionDefaults.standard.customPrompt);
            DetailedCaption = new(Types.CaptionDefaults.standard.imagePath, Types.CaptionDefaults.standard.videoPath, Types.CaptionDefaults.standard.audioPath, Types.CaptionDefaults.standard.frameSamples, Types.CaptionDetail.Detailed, 1024, Types.CaptionDefaults.standard.customPrompt);
        }
    }
}
