/*
 * Defines the failure cases of image operations as subclasses of ImageError. Each case passes its
 * own integer to the base constructor and keeps its details in readonly fields. ImageException
 * carries one of these cases so failures can be thrown rather than returned; its equality and
 * hashing depend only on that payload. The static default classes each forward a named preset to a
 * matching TypeDefaults member.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using Microsoft.FSharp.Core;

namespace Cyvivex.Image
{
    /// Shared types for Cyvivex.Image: error types and parameter types.
    public static partial class Types
    {
        /// Error types for image operations.
        public partial class ImageError
        {
            /// <summary>
            /// Error for a model path; the constructor hands 0 to the base ImageError constructor,
            /// and every case in this file hands it a different integer.
            /// </summary>
            [Serializable]
            public class ModelNotFound : Types.ImageError
            {
                internal readonly string _path;

                /// <summary>
                /// The internal constructor means only code in this assembly can create the case;
                /// the path is stored as given, with no check.
                /// </summary>
                internal ModelNotFound(string _path) : base(0)
                {
                    this._path = _path;
                }
            }

            /// <summary>
            /// Error carrying a free-text reason for a failed model load; this case passes 1 to the
            /// base constructor.
            /// </summary>
            [Serializable]
            public class ModelLoadFailed : Types.ImageError
            {
                internal readonly string _reason;

                internal ModelLoadFailed(string _reason) : base(1)
                {
                    this._reason = _reason;
                }
            }

            /// <summary>
            /// Error describing a rejected size; it keeps both dimensions plus the reason, so a
            /// message can show the exact values that failed.
            /// </summary>
            [Serializable]
            public class InvalidDimensions : Types.ImageError
            {
                internal readonly int _width;

                internal readonly int _height;

                internal readonly string _reason;

                /// <summary>
                /// Stores width, height and reason as given, without checking them; negative or
                /// zero sizes are kept unchanged.
                /// </summary>
                internal InvalidDimensions(int _width, int _height, string _reason) : base(2)
                {
                    this._width = _width;
                    this._height = _height;
                    this._reason = _reason;
                }
            }

            /// <summary>
            /// Error holding the rejected strength value; this case passes 3 to the base
            /// constructor.
            /// </summary>
            [Serializable]
            public class InvalidStrength : Types.ImageError
            {
                internal readonly float _value;

                internal InvalidStrength(float _value) : base(3)
                {
                    this._value = _value;
                }
            }

            /// <summary>
            /// Error holding the rejected CFG scale, using base value 4.
            /// </summary>
            [Serializable]
            public class InvalidCfgScale : Types.ImageError
            {
                internal readonly float _value;

                internal InvalidCfgScale(float _value) : base(4)
                {
                    this._value = _value;
                }
            }

            /// <summary>
            /// Error holding the rejected step count as an int, using base value 5.
            /// </summary>
            [Serializable]
            public class InvalidSteps : Types.ImageError
            {
                internal readonly int _value;

                internal InvalidSteps(int _value) : base(5)
                {
                    this._value = _value;
                }
            }

            /// <summary>
            /// Error for a source image path; this case passes 6 to the base constructor.
            /// </summary>
            [Serializable]
            public class SourceImageNotFound : Types.ImageError
            {
                internal readonly string _path;

                internal SourceImageNotFound(string _path) : base(6)
                {
                    this._path = _path;
                }
            }

            /// <summary>
            /// Error pairing a source image path with a reason; this case passes 7 to the base
            /// constructor.
            /// </summary>
            [Serializable]
            public class SourceImageInvalid : Types.ImageError
            {
                internal readonly string _path;

                internal readonly string _reason;

                internal SourceImageInvalid(string _path, string _reason) : base(7)
                {
                    this._path = _path;
                    this._reason = _reason;
                }
            }

            /// <summary>
            /// Error for a failed generation that carries only a reason string; this case passes 10
            /// to the base constructor.
            /// </summary>
            [Serializable]
            public class GenerationFailed : Types.ImageError
            {
                internal readonly string _reason;

                internal GenerationFailed(string _reason) : base(10)
                {
                    this._reason = _reason;
                }
            }

            /// <summary>
            /// Error for a failed caption that carries only a reason string; this case passes 11 to
            /// the base constructor.
            /// </summary>
            [Serializable]
            public class CaptionFailed : Types.ImageError
            {
                internal readonly string _reason;

                internal CaptionFailed(string _reason) : base(11)
                {
                    this._reason = _reason;
                }
            }

            /// Image format not supported.
            public partial class UnsupportedImageFormat : Types.ImageError
            {
                internal readonly string _path;

                internal readonly string _format;

                /// <summary>
                /// Base value 12; unlike the cases above, this one also exposes its path and format
                /// through public read-only properties.
                /// </summary>
                internal UnsupportedImageFormat(string _path, string _format) : base(12)
                {
                    this._path = _path;
                    this._format = _format;
                }

                public string path => _path;

                public string format => _format;
            }

            /// Output directory does not exist.
            [Serializable]
            public class OutputDirectoryMissing : Types.ImageError
            {
                internal readonly string _path;

                /// <summary>
                /// Base value 13; the path is also exposed through the public path property below.
                /// </summary>
                internal OutputDirectoryMissing(string _path) : base(13)
                {
                    this._path = _path;
                }

                public string path => _path;
            }

            /// Video output is not supported by the current model.
            [Serializable]
            public class VideoNotSupported : Types.ImageError
            {
                internal readonly string _modelPath;

                /// <summary>
                /// Base value 14; the model path given here is exposed through modelPath.
                /// </summary>
                internal VideoNotSupported(string _modelPath) : base(14)
                {
                    this._modelPath = _modelPath;
                }

                public string modelPath => _modelPath;
            }
        }

        /// Exception wrapper for errors raised through exceptions instead of Result.
        [Serializable]
        public class ImageException : Exception, IStructuralEquatable
        {
            /// <summary>
            /// The error payload. Only the one-argument constructor sets it. The parameterless and
            /// serialization constructors leave it null, which hashes as 0 and equals only another null.
            /// </summary>
            internal Types.ImageError data0;

            /// <summary>
            /// The only constructor that sets the payload, so Message, hashing and equality are
            /// only meaningful for exceptions built this way.
            /// </summary>
            public ImageException(Types.ImageError data0)
            {
                this.data0 = data0;
            }

            public ImageException()
            {
            }

            protected ImageException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            public Types.ImageError Data0 => data0;

            /// <summary>
            /// Builds the text on each access by running F# structured printing ("%+A") over the
            /// whole exception, so the printed payload fields appear in it.
            /// </summary>
            public override string Message =>
                ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Types.ImageException, string>>(
                    new PrintfFormat<FSharpFunc<Types.ImageException, string>, Unit, string, string, Types.ImageException>("%+A"))
                    .Invoke(this);

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                // Because hash starts at 0, the shift terms add nothing, so the result is the
                // constant plus the payload hash. For example, a payload hash of 5 gives
                // -1640531522. Overflow wraps, since the code is unchecked by default.
                hash = -1640531527 + ((Data0 is null ? 0 : Data0.GetHashCode(comp)) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode()
            {
                // Uses F#'s generic equality comparer, so the payload is hashed structurally, the
                // same way the comparer-based Equals compares it.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(Exception obj, IEqualityComparer comp)
            {
                // Equality ignores the message, stack trace and inner exception; two
                // ImageExceptions with structurally equal payloads are equal.
                if (obj is Types.ImageException other)
                {
                    // When the payload exists, comparison is delegated to its comparer-aware
                    // Equals, so nested fields are compared with the same comparer.
                    return Data0 is null ? other.Data0 is null : Data0.Equals(other.Data0, comp);
                }
                return false;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // Values that are not exceptions, null included, return false before the typed
                // overload runs.
                return obj is Exception exception && Equals(exception, comp);
            }

            public bool Equals(Exception obj)
            {
                if (obj is Types.ImageException other)
                {
                    // Matches the comparer version except that it calls the payload's own Equals
                    // with no comparer.
                    return Data0 is null ? other.Data0 is null : Data0.Equals(other.Data0);
                }
                return false;
            }

            public override bool Equals(object obj)
            {
                // Overrides object equality so that GetHashCode and Equals both depend only on
                // Data0, keeping hash-based collections consistent.
                return obj is Exception exception && Equals(exception);
            }
        }

        /// Pre-defined CaptionParams defaults for common captioning scenarios.
        public static class CaptionDefaults
        {
            /// Standard caption, suitable for general captioning.
            public static Types.CaptionParams standard => TypeDefaults.DefaultCaption;

            /// Brief caption for concise description.
            public static Types.CaptionParams brief => TypeDefaults.BriefCaption;

            /// Detailed caption for richer descriptions.
            public static Types.CaptionParams detailed => TypeDefaults.DetailedCaption;
        }

        /// Pre-defined VideoToVideoParams defaults.
        public static class VideoToVideoDefaults
        {
            /// Standard video-to-video.
            public static Types.VideoToVideoParams standard => TypeDefaults.DefaultVideoToVideo;
        }

        /// Pre-defined ImageToVideoParams defaults.
        public static class ImageToVideoDefaults
        {
            /// Standard image-to-video.
            public static Types.ImageToVideoParams standard => TypeDefaults.DefaultImageToVideo;
        }

        /// Pre-defined TextToVideoParams defaults.
        public static class TextToVideoDefaults
        {
            /// Standard text-to-video.
            public static Types.TextToVideoParams standard => TypeDefaults.DefaultTextToVideo;
        }

        /// Pre-defined ImageToImageParams defaults for common image-to-image operations.
        public static class ImageToImageDefaults
        {
            /// Standard image-to-image.
            public static Types.ImageToImageParams standard => TypeDefaults.DefaultImageToImage;
        }

        /// Pre-defined TextToImageParams defaults for common scenarios.
        public static class TextToImageDefaults
        {
            /// SD 1.5 defaults.
            public static Types.TextToImageParams sd15 => TypeDefaults.DefaultTextToImage;

            /// SDXL defaults.
            public static Types.TextToImageParams sdxl => TypeDefaults.SdxlTextToImage;

            /// Flux defaults.
            public static Types.TextToImageParams flux => TypeDefaults.LowCfgTextToImage;
        }

        /// Pre-defined DiffusionModelConfig bundles.
        public static partial class DiffusionModelConfigs
        {
            /// Default CPU model config.
            public static Types.DiffusionModelConfig defaultCpu => TypeDefaults.DefaultCpuConfig;

            /// <summary>
            /// Internal pass-through to TypeDefaults.ProcessorCount; it is not part of the public
            /// preset surface.
            /// </summary>
            internal static int processorCount => TypeDefaults.ProcessorCount;
        }
    }
}
