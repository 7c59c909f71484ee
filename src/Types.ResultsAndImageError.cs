/*
 * Holds the result and error types of an image and video generation library: a video's frames with
 * their settings, a caption with its token count and timing, a progress snapshot, and a tagged
 * error union. Each type gets value equality, ordering and hashing in the shape F# gives records
 * and unions, so they can be compared, sorted and used as keys from both C# and F#. Several
 * members pass the work to static helpers on Types. ImageError's helpers take over only once both
 * operands are known to carry the same case number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex.Image
{
    public static partial class Types
    {
        // ========================================================================
        // POCOs
        // ========================================================================

        public sealed partial class GeneratedVideo : IEquatable<GeneratedVideo>, IStructuralEquatable, IComparable<GeneratedVideo>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Stores each argument as given, with no checks, so nothing ties frameCount to the
            /// number of arrays in frames.
            /// </summary>
            public GeneratedVideo(
                FSharpList<byte[]> frames,
                int width,
                int height,
                int frameCount,
                int fps,
                long seed,
                int steps,
                long generationTimeMs)
            {
                this.frames = frames;
                this.width = width;
                this.height = height;
                this.frameCount = frameCount;
                this.fps = fps;
                this.seed = seed;
                this.steps = steps;
                this.generationTimeMs = generationTimeMs;
            }

            /// <summary>
            /// Renders through F#'s "%+A" structured printer, so the text follows F# formatting
            /// rather than a fixed layout; the other types' ToString methods work the same way.
            /// </summary>
            public override string ToString()
                => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GeneratedVideo, string>>(
                    new PrintfFormat<FSharpFunc<GeneratedVideo, string>, Unit, string, string, GeneratedVideo>("%+A")).Invoke(this);

            /// <summary>
            /// A null argument sorts this instance after it (returns 1); otherwise
            /// Types.GeneratedVideoCompareTo decides the order.
            /// </summary>
            public int CompareTo(GeneratedVideo? obj)
                => obj is null ? 1 : Types.GeneratedVideoCompareTo(this, obj, null);

            /// <summary>
            /// The cast throws InvalidCastException for any object that is not a GeneratedVideo,
            /// while null passes through and yields 1.
            /// </summary>
            public int CompareTo(object? obj) => CompareTo((GeneratedVideo?)obj);

            /// <summary>
            /// Same null rule as the typed overload, but the comparer is handed to the Types
            /// helper.
            /// </summary>
            public int CompareTo(object? obj, System.Collections.IComparer comp)
            {
                var other = (GeneratedVideo?)obj;
                return other is null
                    ? 1
                    : Types.GeneratedVideoCompareToWithComparer(comp, this, other, null);
            }

            public int GetHashCode(System.Collections.IEqualityComparer comp)
                => Types.GeneratedVideoGetHashCode(comp, this);

            /// <summary>
            /// Routes through F#'s generic equality comparer so the parameterless hash matches the
            /// comparer-based one.
            /// </summary>
            public sealed override int GetHashCode()
                => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(GeneratedVideo? obj, System.Collections.IEqualityComparer comp)
                => Types.GeneratedVideoEqualsWithComparer(this, obj, comp, null);

            public bool Equals(object? obj, System.Collections.IEqualityComparer comp)
                => obj is GeneratedVideo other && Equals(other, comp);

            /// <summary>
            /// Frames are compared with F# generic equality, which walks the list element by
            /// element and compares byte arrays by content rather than by reference; the scalar
            /// fields must then match exactly.
            /// </summary>
            public bool Equals(GeneratedVideo? obj)
                => obj is not null
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<byte[]>>(frames, obj.frames)
                    && width == obj.width
                    && height == obj.height
                    && frameCount == obj.frameCount
                    && fps == obj.fps
                    && seed == obj.seed
                    && steps == obj.steps
                    && generationTimeMs == obj.generationTimeMs;

            /// <summary>
            /// Any object that is not a GeneratedVideo, including null, is unequal.
            /// </summary>
            public sealed override bool Equals(object? obj) => obj is GeneratedVideo other && Equals(other);
        }

        [Serializable]
        public sealed class CaptionResult : IEquatable<CaptionResult>, IStructuralEquatable, IComparable<CaptionResult>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Declared nullable even though the constructor takes a non-nullable string, and every
            /// member below handles null text.
            /// </summary>
            public string? Text { get; }

            public int TokenCount { get; }

            public long GenerationTimeMs { get; }

            public CaptionResult(string text, int tokenCount, long generationTimeMs)
            {
                Text = text;
                TokenCount = tokenCount;
                GenerationTimeMs = generationTimeMs;
            }

            public override string ToString()
                => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CaptionResult, string>>(
                    new PrintfFormat<FSharpFunc<CaptionResult, string>, Unit, string, string, CaptionResult>("%+A")).Invoke(this);

            /// <summary>
            /// A reference-equal argument short-circuits to 0 before any field is read.
            /// </summary>
            public int CompareTo(CaptionResult? obj)
                => ReferenceEquals(this, obj) ? 0
                   : obj is null ? 1
                   : CompareTo(obj, (System.Collections.IComparer?)null);

            public int CompareTo(object? obj) => CompareTo((CaptionResult?)obj);

            /// <summary>
            /// Order is decided only by the fields, so the result is the same whatever comparer is
            /// passed.
            /// </summary>
            public int CompareTo(object? obj, System.Collections.IComparer? comp)
            {
                var other = (CaptionResult?)obj;
                if (ReferenceEquals(this, other))
                {
                    return 0;
                }

                if (other is null)
                {
                    return 1;
                }

                // Text (ordinal), then TokenCount, then GenerationTimeMs.
                int ordinalCompare = string.CompareOrdinal(Text, other.Text);
                if (ordinalCompare != 0) return ordinalCompare;

                int tokenCountOrder = TokenCount.CompareTo(other.TokenCount);
                if (tokenCountOrder != 0) return tokenCountOrder;

                return GenerationTimeMs.CompareTo(other.GenerationTimeMs);
            }

            /// <summary>
            /// Folds the fields in reverse declaration order, and each step mixes the running hash
            /// by shifting it left 6 and right 2 and then adds a fixed offset, so swapping two
            /// fields' values changes the result. Arithmetic wraps in the default unchecked
            /// context.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int hash = 0,
                    hashOffset = -1640531527,
                    leftShift = 6,
                    rightShift = 2;

                long generationTimeMs = GenerationTimeMs;
                // The long is folded to 32 bits by XOR of its low and high halves; for
                // GenerationTimeMs = 5 this gives 5 ^ 0 = 5, and since hash starts at 0 the result
                // is -1640531527 + 5 = -1640531522.
                hash = hashOffset + (((int)generationTimeMs ^ (int)(generationTimeMs >> 32)) + ((hash << leftShift) + (hash >> rightShift)));
                hash = hashOffset + (TokenCount + ((hash << leftShift) + (hash >> rightShift)));
                string? text = Text;
                // The text hash comes from string.GetHashCode, not from comp, and a null Text adds
                // 0.
                hash = hashOffset + ((text == null ? 0 : text.GetHashCode()) + ((hash << leftShift) + (hash >> rightShift)));
                return hash;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(
                    LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Matches the typed Equals below and ignores comp; string.Equals is ordinal and treats
            /// two null texts as equal, consistent with the ordering above.
            /// </summary>
            public bool Equals(CaptionResult? obj, System.Collections.IEqualityComparer comp)
            {
                return ReferenceEquals(this, obj)
                    || (obj is not null
                        && string.Equals(Text, obj.Text)
                        && TokenCount == obj.TokenCount
                        && GenerationTimeMs == obj.GenerationTimeMs);
            }

            public bool Equals(object? obj, System.Collections.IEqualityComparer comp)
            {
                // Non-CaptionResult objects and null give false before the typed overload runs.
                return obj is CaptionResult other && Equals(other, comp);
            }

            public bool Equals(CaptionResult? obj)
            {
                return ReferenceEquals(this, obj)
                    || (obj is not null
                        && string.Equals(Text, obj.Text)
                        && TokenCount == obj.TokenCount
                        && GenerationTimeMs == obj.GenerationTimeMs);
            }

            /// <summary>
            /// The as-cast turns a foreign type into null, which the typed overload rejects.
            /// </summary>
            public override bool Equals(object? obj) => Equals(obj as CaptionResult);
        }

        [Serializable]
        public sealed class GenerationProgress : IEquatable<GenerationProgress>, IStructuralEquatable, IComparable<GenerationProgress>, IComparable, IStructuralComparable
        {
            public int CurrentStep { get; }

            public int TotalSteps { get; }

            /// <summary>
            /// Stored as given; nothing here checks its range or its link to CurrentStep and
            /// TotalSteps.
            /// </summary>
            public float ProgressFraction { get; }

            public float IterationsPerSecond { get; }

            public long ElapsedMs { get; }

            public GenerationProgress(int currentStep, int totalSteps, float progressFraction, float iterationsPerSecond, long elapsedMs)
            {
                CurrentStep = currentStep;
                TotalSteps = totalSteps;
                ProgressFraction = progressFraction;
                IterationsPerSecond = iterationsPerSecond;
                ElapsedMs = elapsedMs;
            }

            public override string ToString()
                => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GenerationProgress, string>>(
                    new PrintfFormat<FSharpFunc<GenerationProgress, string>, Unit, string, string, GenerationProgress>("%+A")).Invoke(this);

            /// <summary>
            /// Orders by CurrentStep, then TotalSteps, and only on a tie in both does
            /// Types.GenerationProgressCompareTail order the remaining fields.
            /// </summary>
            public int CompareTo(GenerationProgress? obj)
            {
                if (obj is null)
                {
                    return 1;
                }

                int currentStepOrder = CurrentStep.CompareTo(obj.CurrentStep);
                if (currentStepOrder != 0) return currentStepOrder;

                int totalStepsOrder = TotalSteps.CompareTo(obj.TotalSteps);
                if (totalStepsOrder != 0) return totalStepsOrder;

                return Types.GenerationProgressCompareTail(this, obj, null);
            }

            public int CompareTo(object? obj) => CompareTo((GenerationProgress?)obj);

            /// <summary>
            /// Same two-field prefix as the typed overload, with the comparer passed on to the tail
            /// helper.
            /// </summary>
            public int CompareTo(object? obj, System.Collections.IComparer comp)
            {
                var other = (GenerationProgress?)obj;
                if (other is null)
                {
                    return 1;
                }

                int currentStepOrder = CurrentStep.CompareTo(other.CurrentStep);
                if (currentStepOrder != 0) return currentStepOrder;

                int totalStepsOrder = TotalSteps.CompareTo(other.TotalSteps);
                if (totalStepsOrder != 0) return totalStepsOrder;

                return Types.GenerationProgressCompareTailWithComparer(comp, this, other, null);
            }

            /// <summary>
            /// Uses the same shift-and-offset mixing as CaptionResult, starting from ElapsedMs and
            /// ending with CurrentStep.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int hash = 0,
                    hashOffset = -1640531527,
                    leftShift = 6,
                    rightShift = 2;

                long elapsedMs = ElapsedMs;
                hash = hashOffset + (((int)elapsedMs ^ (int)(elapsedMs >> 32)) + ((hash << leftShift) + (hash >> rightShift)));
                // The float fields are hashed through F#'s generic hash with the given comparer
                // rather than through float.GetHashCode.
                hash = hashOffset + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, IterationsPerSecond) + ((hash << leftShift) + (hash >> rightShift)));
                hash = hashOffset + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, ProgressFraction) + ((hash << leftShift) + (hash >> rightShift)));
                hash = hashOffset + (TotalSteps + ((hash << leftShift) + (hash >> rightShift)));
                hash = hashOffset + (CurrentStep + ((hash << leftShift) + (hash >> rightShift)));

                return hash;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(
                    LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Uses == on the floats, so a NaN ProgressFraction or IterationsPerSecond makes two
            /// otherwise identical snapshots unequal here, even though the typed Equals below
            /// counts them equal.
            /// </summary>
            public bool Equals(GenerationProgress? obj, System.Collections.IEqualityComparer comp)
            {
                return obj is not null
                    && CurrentStep == obj.CurrentStep
                    && TotalSteps == obj.TotalSteps
                    && ProgressFraction == obj.ProgressFraction
                    && IterationsPerSecond == obj.IterationsPerSecond
                    && ElapsedMs == obj.ElapsedMs;
            }

            public bool Equals(object? obj, System.Collections.IEqualityComparer comp)
            {
                return obj is GenerationProgress other && Equals(other, comp);
            }

            public bool Equals(GenerationProgress? obj)
            {
                // float.Equals treats NaN as equal to NaN, and the reference check makes any
                // instance equal to itself.
                return ReferenceEquals(this, obj)
                    || (obj is not null
                        && CurrentStep == obj.CurrentStep
                        && TotalSteps == obj.TotalSteps
                        && ProgressFraction.Equals(obj.ProgressFraction)
                        && IterationsPerSecond.Equals(obj.IterationsPerSecond)
                        && ElapsedMs == obj.ElapsedMs);
            }

            public override bool Equals(object? obj) => Equals(obj as GenerationProgress);
        }

        // ========================================================================
        // Error DU
        // ========================================================================

        [Serializable]
        public partial class ImageError : IEquatable<ImageError>, IStructuralEquatable, IComparable<ImageError>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Case number: 0 to 7 and 10 to 14 for the cases built by the New* factories, 8 and 9
            /// for the two shared instances.
            /// </summary>
            internal readonly int _tag;

            /// <summary>
            /// Cases 8 and 9 carry no data, so one shared instance each is built during type
            /// initialization and reused.
            /// </summary>
            internal static readonly ImageError _unique_CaptionModelNotLoaded = new ImageError(8);

            internal static readonly ImageError _unique_DiffusionModelNotLoaded = new ImageError(9);

            /// <summary>
            /// Internal, so code outside the assembly gets instances only from the New* factories
            /// or the two shared fields.
            /// </summary>
            internal ImageError(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>
            /// Each New* factory returns a nested subclass; its number is not set here, so the Is*
            /// property assumes that subclass stores the matching case number.
            /// </summary>
            public static ImageError NewModelNotFound(string _path) => new ImageError.ModelNotFound(_path);

            /// <summary>
            /// Is* properties exist only for cases 0 to 7; for the others, read Tag.
            /// </summary>
            public bool IsModelNotFound => Tag == 0;

            public static ImageError NewModelLoadFailed(string _reason) => new ImageError.ModelLoadFailed(_reason);

            public bool IsModelLoadFailed => Tag == 1;

            public static ImageError NewInvalidDimensions(int _width, int _height, string _reason)
                => new ImageError.InvalidDimensions(_width, _height, _reason);

            public bool IsInvalidDimensions => Tag == 2;

            public static ImageError NewInvalidStrength(float _value) => new ImageError.InvalidStrength(_value);

            public bool IsInvalidStrength => Tag == 3;

            public static ImageError NewInvalidCfgScale(float _value) => new ImageError.InvalidCfgScale(_value);

            public bool IsInvalidCfgScale => Tag == 4;

            public static ImageError NewInvalidSteps(int _value) => new ImageError.InvalidSteps(_value);

            public bool IsInvalidSteps => Tag == 5;

            public static ImageError NewSourceImageNotFound(string _path) => new ImageError.SourceImageNotFound(_path);

            public bool IsSourceImageNotFound => Tag == 6;

            public static ImageError NewSourceImageInvalid(string _path, string _reason)
                => new ImageError.SourceImageInvalid(_path, _reason);

            public bool IsSourceImageInvalid => Tag == 7;

            public static ImageError NewGenerationFailed(string _reason) => new ImageError.GenerationFailed(_reason);

            public static ImageError NewCaptionFailed(string _reason) => new ImageError.CaptionFailed(_reason);

            public static ImageError NewUnsupportedImageFormat(string _path, string _format)
                => new ImageError.UnsupportedImageFormat(_path, _format);

            public static ImageError NewOutputDirectoryMissing(string _path) => new ImageError.OutputDirectoryMissing(_path);

            public static ImageError NewVideoNotSupported(string _modelPath) => new ImageError.VideoNotSupported(_modelPath);

            /// <summary>
            /// Exposes the case number that ordering and equality check first.
            /// </summary>
            public int Tag => _tag;

            /// <summary>
            /// Cases of different tags are ordered by tag; the helpers in Types.cs compare the
            /// fields of two cases with the same tag.
            /// </summary>
            public int CompareTo(ImageError obj)
            {
                // A null argument makes this instance the larger one.
                if (obj is null) return 1;
                // Gives 1 or -1 from the two tag tests; for tags 2 and 5 it yields 0 - 1 = -1, so
                // errors sort by case before any field is looked at.
                if (_tag != obj._tag) return ((_tag > obj._tag) ? 1 : 0) - ((_tag < obj._tag) ? 1 : 0);
                return Types.ImageErrorCompareTo(this, obj);
            }

            /// <summary>
            /// A foreign type throws InvalidCastException here; null casts cleanly and returns 1.
            /// </summary>
            public int CompareTo(object obj) => CompareTo((ImageError)obj);

            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                // Comparer overload with the same null and tag rules before the same-case helper
                // runs.
                var other = (ImageError)obj;
                if (other is null) return 1;
                if (_tag != other._tag) return ((_tag > other._tag) ? 1 : 0) - ((_tag < other._tag) ? 1 : 0);
                return Types.ImageErrorCompareToWithComparer(comp, this, other);
            }

            /// <summary>
            /// Hashing goes wholly to Types.ImageErrorGetHashCode.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp) => Types.ImageErrorGetHashCode(comp, this);

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// The tag test runs first, so the field helper only ever sees two errors of the same
            /// case.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
                => obj is ImageError other && _tag == other._tag && Types.ImageErrorEqualsWithComparer(this, other);

            /// <summary>
            /// Typed overload: null is never equal, and different tags are unequal before the
            /// helper is called.
            /// </summary>
            public bool Equals(ImageError obj) => obj is not null && _tag == obj._tag && Types.ImageErrorEquals(this, obj);

            /// <summary>
            /// Non-ImageError objects and null are rejected before the typed overload runs.
            /// </summary>
            public override bool Equals(object obj) => obj is ImageError other && Equals(other);
        }
    }
}
