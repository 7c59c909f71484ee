/*
 * Gives the image module's value types their equality, ordering and hashing. The static helpers
 * handle GeneratedVideo, GeneratedImage, GenerationProgress and ImageError, while ImageSize, the
 * tag-only unions built on FieldlessUnion, and CaptionModelConfig carry their own members. Every
 * hash folds fields with hash = -1640531527 + (field + (hash << 6) + (hash >> 2)), starting from 0
 * or from a case tag. Every comparison walks the fields in a fixed order and returns at the first
 * nonzero result. The ImageError helpers switch on the tag of @this and cast obj to that same
 * case, so callers must have matched the two tags first.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex.Image;

public static partial class Types
{
    /// <summary>
    /// Folds the fields in a fixed order with hash = -1640531527 + (field + (hash &lt;&lt; 6) +
    /// (hash &gt;&gt; 2)). Only frames is hashed through comp; the other fields use their own hash.
    /// Reordering the steps changes every result.
    /// </summary>
    internal static int GeneratedVideoGetHashCode(IEqualityComparer comp, GeneratedVideo @this, Unit unitVar = null)
    {
        // hash starts at 0, and each later line feeds the previous result back in through the
        // shift terms, so a field's contribution depends on every field folded before it. The fold
        // covers the same eight fields that GeneratedVideoEqualsWithComparer checks, so no field
        // that equality ignores can give two equal values different hashes.
        int hash = 0;
        // Here hash is still 0, so both shift terms vanish and this step yields the constant plus
        // generationTimeMs's hash. Overflow wraps because C# arithmetic is unchecked by default.
        // The >> keeps the sign.
        hash = -1640531527 + (@this.generationTimeMs.GetHashCode() + ((hash << 6) + (hash >> 2)));
        // steps, fps, frameCount, height and width are added as raw ints rather than through
        // GetHashCode. For example, steps = 30 adds exactly 30 to the shifted running hash before
        // the constant is applied.
        hash = -1640531527 + (@this.steps + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (@this.seed.GetHashCode() + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (@this.fps + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (@this.frameCount + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (@this.height + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (@this.width + ((hash << 6) + (hash >> 2)));
        // frames is folded last here, although comparison and equality check it first. The two
        // orders are independent: a hash only has to agree with equality, not with ordering.
        return -1640531527 + (@this.frames.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
    }

    /// <summary>
    /// The rest of GeneratedImage's order once the pixel data and width tie: height, seed, steps,
    /// then generation time.
    /// </summary>
    internal static int GeneratedImageCompareTail(GeneratedImage @this, GeneratedImage obj, Unit unitVar = null)
    {
        // The (a > b ? 1 : 0) - (a < b ? 1 : 0) form always yields -1, 0 or 1, and it cannot wrap
        // the way a - b could on large values. Height 512 against 768 gives 0 - 1 = -1.
        int num = ((@this.height > obj.height) ? 1 : 0) - ((@this.height < obj.height) ? 1 : 0);
        // Each nonzero result returns at once, so seed, steps and generation time only matter when
        // every earlier field ties.
        if (num != 0)
        {
            return num;
        }
        num = ((@this.seed > obj.seed) ? 1 : 0) - ((@this.seed < obj.seed) ? 1 : 0);
        if (num != 0)
        {
            return num;
        }
        num = ((@this.steps > obj.steps) ? 1 : 0) - ((@this.steps < obj.steps) ? 1 : 0);
        if (num != 0)
        {
            return num;
        }
        // This is the last tie-breaker. When all four fields tie, the result is 0 and the two
        // images order as equal.
        return ((@this.generationTimeMs > obj.generationTimeMs) ? 1 : 0) - ((@this.generationTimeMs < obj.generationTimeMs) ? 1 : 0);
    }

    /// <summary>
    /// The comparer overload's tail holds no field that a comparer orders, so it is
    /// GeneratedImageCompareTail's.
    /// </summary>
    internal static int GeneratedImageCompareTailWithComparer(GeneratedImage @this, GeneratedImage obj, Unit unitVar = null) => GeneratedImageCompareTail(@this, obj, unitVar);

    /// <summary>
    /// The comparer-free overload hands frames to F#'s GenericComparer. Its result therefore
    /// matches the comparer overload whenever a caller passes that same comparer.
    /// </summary>
    internal static int GeneratedVideoCompareTo(GeneratedVideo @this, GeneratedVideo obj, Unit unitVar = null)
        => GeneratedVideoCompareToWithComparer(LanguagePrimitives.GenericComparer, @this, obj, unitVar);

    /// <summary>
    /// Frames first, through the comparer, then the scalar fields in constructor order.
    /// </summary>
    internal static int GeneratedVideoCompareToWithComparer(IComparer comp, GeneratedVideo @this, GeneratedVideo obj, Unit unitVar = null)
    {
        // obj is read without a null check, so both arguments must be non-null. frames goes
        // through comp, which lets the caller's comparer decide how frame data sorts, and it is
        // checked first.
        int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.frames, obj.frames);
        if (num != 0) return num;
        // The scalar fields use their own CompareTo. Callers should rely on the sign of the
        // result, not its magnitude.
        num = @this.width.CompareTo(obj.width);
        if (num != 0) return num;
        num = @this.height.CompareTo(obj.height);
        if (num != 0) return num;
        num = @this.frameCount.CompareTo(obj.frameCount);
        if (num != 0) return num;
        num = @this.fps.CompareTo(obj.fps);
        if (num != 0) return num;
        num = @this.seed.CompareTo(obj.seed);
        if (num != 0) return num;
        num = @this.steps.CompareTo(obj.steps);
        if (num != 0) return num;
        // Worked case: take two videos with equal frames, both 512x512, 16 frames at 8 fps, with
        // equal seed and steps, that took 900 ms and 1200 ms. Only generation time separates them,
        // and the 900 ms one returns a negative value.
        return @this.generationTimeMs.CompareTo(obj.generationTimeMs);
    }

    internal static bool GeneratedVideoEqualsWithComparer(GeneratedVideo @this, GeneratedVideo obj, IEqualityComparer comp, Unit unitVar = null)
        => obj is not null
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.frames, obj.frames)
            && @this.width == obj.width
            && @this.height == obj.height
            && @this.frameCount == obj.frameCount
            && @this.fps == obj.fps
            && @this.seed == obj.seed
            && @this.steps == obj.steps
            && @this.generationTimeMs == obj.generationTimeMs;

    /// <summary>
    /// Supplies F#'s GenericComparer, so ordering without a caller comparer gives the same result
    /// as passing that comparer explicitly.
    /// </summary>
    internal static int GenerationProgressCompareTail(GenerationProgress @this, GenerationProgress obj, Unit unitVar = null)
        => GenerationProgressCompareTailWithComparer(LanguagePrimitives.GenericComparer, @this, obj, unitVar);

    /// <summary>
    /// GenerationProgress's order after the two step counts: fraction, rate, then elapsed time. A
    /// NaN float is left to the comparer.
    /// </summary>
    internal static int GenerationProgressCompareTailWithComparer(IComparer comp, GenerationProgress @this, GenerationProgress obj, Unit unitVar = null)
    {
        // ProgressFraction and IterationsPerSecond go through comp rather than their own
        // CompareTo, so the caller's comparer decides how those two fields order.
        int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.ProgressFraction, obj.ProgressFraction);
        if (num != 0) return num;
        num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.IterationsPerSecond, obj.IterationsPerSecond);
        if (num != 0) return num;
        // ElapsedMs is the final tie-breaker and uses its own CompareTo. When all three fields
        // tie, the result is 0.
        return @this.ElapsedMs.CompareTo(obj.ElapsedMs);
    }

    internal static int ImageErrorCompareTo(ImageError @this, ImageError obj, Unit unitVar = null)
    {
        switch(@this.Tag)
        {
            case 0:
                ImageError.ModelNotFound modelNotFound = (ImageError.ModelNotFound)@this;
                ImageError.ModelNotFound modelNotFound2 = (ImageError.ModelNotFound)obj;
                // String.CompareOrdinal compares UTF-16 code units, so culture and letter case
                // rules play no part. A null string sorts before any non-null one, and two nulls
                // tie.
                return string.CompareOrdinal(modelNotFound._path, modelNotFound2._path);
            case 1:
                ImageError.ModelLoadFailed modelLoadFailed = (ImageError.ModelLoadFailed)@this;
                ImageError.ModelLoadFailed modelLoadFailed2 = (ImageError.ModelLoadFailed)obj;
                return string.CompareOrdinal(modelLoadFailed._reason, modelLoadFailed2._reason);
            case 2:
                ImageError.InvalidDimensions invalidDimensions = (ImageError.InvalidDimensions)@this;
                ImageError.InvalidDimensions invalidDimensions2 = (ImageError.InvalidDimensions)obj;
                // InvalidDimensions orders by width, then height, then reason. For example,
                // 640x480 against 640x720 ties on width and returns -1 from height before the
                // reason is read.
                int num = ((invalidDimensions._width > invalidDimensions2._width) ? 1 : 0) - ((invalidDimensions._width < invalidDimensions2._width) ? 1 : 0);
                if (num != 0)
                {
                    return num;
                }
                num = ((invalidDimensions._height > invalidDimensions2._height) ? 1 : 0) - ((invalidDimensions._height < invalidDimensions2._height) ? 1 : 0);
                if (num != 0)
                {
                    return num;
                }
                return string.CompareOrdinal(invalidDimensions._reason, invalidDimensions2._reason);
            case 3:
                ImageError.InvalidStrength invalidStrength = (ImageError.InvalidStrength)@this;
                ImageError.InvalidStrength invalidStrength2 = (ImageError.InvalidStrength)obj;
                // For ordinary float values one of the three tests below settles the result. Every
                // comparison involving NaN is false, so only a NaN on either side falls through
                // all three.
                float value = invalidStrength._value;
                float value2 = invalidStrength2._value;
                if (value < value2)
                {
                    return -1;
                }
                if (value > value2)
                {
                    return 1;
                }
                if (value == value2)
                {
                    return 0;
                }
                // Reached only when at least one value is NaN. GenericComparer then settles the
                // order.
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, value, value2);
            case 4:
                ImageError.InvalidCfgScale invalidCfgScale = (ImageError.InvalidCfgScale)@this;
                ImageError.InvalidCfgScale invalidCfgScale2 = (ImageError.InvalidCfgScale)obj;
                value = invalidCfgScale._value;
                value2 = invalidCfgScale2._value;
                if (value < value2)
                {
                    return -1;
                }
                if (value > value2)
                {
                    return 1;
                }
                if (value == value2)
                {
                    return 0;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, value, value2);
            case 5:
                ImageError.InvalidSteps invalidSteps = (ImageError.InvalidSteps)@this;
                ImageError.InvalidSteps invalidSteps2 = (ImageError.InvalidSteps)obj;
                int steps = invalidSteps._value;
                int otherSteps = invalidSteps2._value;
                // InvalidSteps uses the same overflow-free sign form on its int value: steps 50
                // against 20 gives 1 - 0 = 1.
                return ((steps > otherSteps) ? 1 : 0) - ((steps < otherSteps) ? 1 : 0);
            case 6:
                ImageError.SourceImageNotFound sourceImageNotFound = (ImageError.SourceImageNotFound)@this;
                ImageError.SourceImageNotFound sourceImageNotFound2 = (ImageError.SourceImageNotFound)obj;
                return string.CompareOrdinal(sourceImageNotFound._path, sourceImageNotFound2._path);
            case 7:
                ImageError.SourceImageInvalid sourceImageInvalid = (ImageError.SourceImageInvalid)@this;
                ImageError.SourceImageInvalid sourceImageInvalid2 = (ImageError.SourceImageInvalid)obj;
                // SourceImageInvalid orders by path first. The reason decides only between two
                // errors about the same path.
                num = string.CompareOrdinal(sourceImageInvalid._path, sourceImageInvalid2._path);
                if (num != 0)
                {
                    return num;
                }
                return string.CompareOrdinal(sourceImageInvalid._reason, sourceImageInvalid2._reason);
            case 10:
                ImageError.GenerationFailed generationFailed = (ImageError.GenerationFailed)@this;
                ImageError.GenerationFailed generationFailed2 = (ImageError.GenerationFailed)obj;
                return string.CompareOrdinal(generationFailed._reason, generationFailed2._reason);
            case 11:
                ImageError.CaptionFailed captionFailed = (ImageError.CaptionFailed)@this;
                ImageError.CaptionFailed captionFailed2 = (ImageError.CaptionFailed)obj;
                return string.CompareOrdinal(captionFailed._reason, captionFailed2._reason);
            case 12:
                ImageError.UnsupportedImageFormat unsupportedImageFormat = (ImageError.UnsupportedImageFormat)@this;
                ImageError.UnsupportedImageFormat unsupportedImageFormat2 = (ImageError.UnsupportedImageFormat)obj;
                // UnsupportedImageFormat orders by path and then by format string, both ordinal.
                num = string.CompareOrdinal(unsupportedImageFormat._path, unsupportedImageFormat2._path);
                if (num != 0)
                {
                    return num;
                }
                return string.CompareOrdinal(unsupportedImageFormat._format, unsupportedImageFormat2._format);
            case 13:
                ImageError.OutputDirectoryMissing outputDirectoryMissing = (ImageError.OutputDirectoryMissing)@this;
                ImageError.OutputDirectoryMissing outputDirectoryMissing2 = (ImageError.OutputDirectoryMissing)obj;
                return string.CompareOrdinal(outputDirectoryMissing._path, outputDirectoryMissing2._path);
            case 14:
                ImageError.VideoNotSupported videoNotSupported = (ImageError.VideoNotSupported)@this;
                ImageError.VideoNotSupported videoNotSupported2 = (ImageError.VideoNotSupported)obj;
                return string.CompareOrdinal(videoNotSupported._modelPath, videoNotSupported2._modelPath);
            // Any tag without a case here, such as 8 or 9, returns 0. Once the tags match, such
            // values always tie.
            default:
                return 0;
        }
    }

    /// <summary>
    /// Follows ImageErrorCompareTo case by case, with the same cast precondition on obj. comp is
    /// consulted only in the InvalidStrength and InvalidCfgScale cases, and only when a NaN is
    /// involved, so for all other inputs the two methods return the same result.
    /// </summary>
    internal static int ImageErrorCompareToWithComparer(IComparer comp, ImageError @this, ImageError obj, Unit unitVar = null)
    {
        switch (@this.Tag)
        {
            case 0:
                ImageError.ModelNotFound modelNotFound = (ImageError.ModelNotFound)@this;
                ImageError.ModelNotFound modelNotFound2 = (ImageError.ModelNotFound)obj;
                return string.CompareOrdinal(modelNotFound._path, modelNotFound2._path);
            case 1:
                ImageError.ModelLoadFailed modelLoadFailed = (ImageError.ModelLoadFailed)@this;
                ImageError.ModelLoadFailed modelLoadFailed2 = (ImageError.ModelLoadFailed)obj;
                return string.CompareOrdinal(modelLoadFailed._reason, modelLoadFailed2._reason);
            case 2:
                ImageError.InvalidDimensions invalidDimensions = (ImageError.InvalidDimensions)@this;
                ImageError.InvalidDimensions invalidDimensions2 = (ImageError.InvalidDimensions)obj;
                int num = ((invalidDimensions._width > invalidDimensions2._width) ? 1 : 0) - ((invalidDimensions._width < invalidDimensions2._width) ? 1 : 0);
                if (num != 0)
                {
                    return num;
                }
                num = ((invalidDimensions._height > invalidDimensions2._height) ? 1 : 0) - ((invalidDimensions._height < invalidDimensions2._height) ? 1 : 0);
                if (num != 0)
                {
                    return num;
                }
                return string.CompareOrdinal(invalidDimensions._reason, invalidDimensions2._reason);
            case 3:
                ImageError.InvalidStrength invalidStrength = (ImageError.InvalidStrength)@this;
                ImageError.InvalidStrength invalidStrength2 = (ImageError.InvalidStrength)obj;
                float value = invalidStrength._value;
                float value2 = invalidStrength2._value;
                if (value < value2)
                {
                    return -1;
                }
                if (value > value2)
                {
                    return 1;
                }
                if (value == value2)
                {
                    return 0;
                }
                // Here the NaN case is settled by the caller's comp instead of GenericComparer.
                // The same holds for InvalidCfgScale below.
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, value, value2);
            case 4:
                ImageError.InvalidCfgScale invalidCfgScale = (ImageError.InvalidCfgScale)@this;
                ImageError.InvalidCfgScale invalidCfgScale2 = (ImageError.InvalidCfgScale)obj;
                value = invalidCfgScale._value;
                value2 = invalidCfgScale2._value;
                if (value < value2)
                {
                    return -1;
                }
                if (value > value2)
                {
                    return 1;
                }
                if (value == value2)
                {
                    return 0;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, value, value2);
            case 5:
                ImageError.InvalidSteps invalidSteps = (ImageError.InvalidSteps)@this;
                ImageError.InvalidSteps invalidSteps2 = (ImageError.InvalidSteps)obj;
                int steps = invalidSteps._value;
                int otherSteps = invalidSteps2._value;
                return ((steps > otherSteps) ? 1 : 0) - ((steps < otherSteps) ? 1 : 0);
            case 6:
                ImageError.SourceImageNotFound sourceImageNotFound = (ImageError.SourceImageNotFound)@this;
                ImageError.SourceImageNotFound sourceImageNotFound2 = (ImageError.SourceImageNotFound)obj;
                return string.CompareOrdinal(sourceImageNotFound._path, sourceImageNotFound2._path);
            case 7:
                ImageError.SourceImageInvalid sourceImageInvalid = (ImageError.SourceImageInvalid)@this;
                ImageError.SourceImageInvalid sourceImageInvalid2 = (ImageError.SourceImageInvalid)obj;
                num = string.CompareOrdinal(sourceImageInvalid._path, sourceImageInvalid2._path);
                if (num != 0)
                {
                    return num;
                }
                return string.CompareOrdinal(sourceImageInvalid._reason, sourceImageInvalid2._reason);
            case 10:
                ImageError.GenerationFailed generationFailed = (ImageError.GenerationFailed)@this;
                ImageError.GenerationFailed generationFailed2 = (ImageError.GenerationFailed)obj;
                return string.CompareOrdinal(generationFailed._reason, generationFailed2._reason);
            case 11:
                ImageError.CaptionFailed captionFailed = (ImageError.CaptionFailed)@this;
                ImageError.CaptionFailed captionFailed2 = (ImageError.CaptionFailed)obj;
                return string.CompareOrdinal(captionFailed._reason, captionFailed2._reason);
            case 12:
                ImageError.UnsupportedImageFormat unsupportedImageFormat = (ImageError.UnsupportedImageFormat)@this;
                ImageError.UnsupportedImageFormat unsupportedImageFormat2 = (ImageError.UnsupportedImageFormat)obj;
                num = string.CompareOrdinal(unsupportedImageFormat._path, unsupportedImageFormat2._path);
                if (num != 0)
                {
                    return num;
                }
                return string.CompareOrdinal(unsupportedImageFormat._format, unsupportedImageFormat2._format);
            case 13:
                ImageError.OutputDirectoryMissing outputDirectoryMissing = (ImageError.OutputDirectoryMissing)@this;
                ImageError.OutputDirectoryMissing outputDirectoryMissing2 = (ImageError.OutputDirectoryMissing)obj;
                return string.CompareOrdinal(outputDirectoryMissing._path, outputDirectoryMissing2._path);
            case 14:
                ImageError.VideoNotSupported videoNotSupported = (ImageError.VideoNotSupported)@this;
                ImageError.VideoNotSupported videoNotSupported2 = (ImageError.VideoNotSupported)obj;
                return string.CompareOrdinal(videoNotSupported._modelPath, videoNotSupported2._modelPath);
            default:
                return 0;
        }
    }

    /// <summary>
    /// Each case first sets num to its own tag before folding, so cases that hold the same kind of
    /// value start from different seeds. ModelNotFound adds 0 and SourceImageNotFound adds 385 for
    /// the same path. Strings use their own GetHashCode, null contributing 0, ints are added raw,
    /// and comp is used only for the two float values.
    /// </summary>
    internal static int ImageErrorGetHashCode(IEqualityComparer comp, ImageError @this, Unit unitVar = null)
    {
        int num = 0;
        switch(@this.Tag)
        {
            case 0:
                ImageError.ModelNotFound modelNotFound = (ImageError.ModelNotFound)@this;
                // With num at 0 both shift terms vanish. The result is the constant plus the
                // path's hash, or the constant alone for a null path.
                num = 0;
                num = -1640531527 + ((modelNotFound._path?.GetHashCode()) ?? 0) + ((num << 6) + (num >> 2));
                return num;
            case 1:
                ImageError.ModelLoadFailed modelLoadFailed = (ImageError.ModelLoadFailed)@this;
                // Seed 1 contributes (1 << 6) + (1 >> 2) = 64 + 0 = 64 on top of the reason's
                // hash.
                num = 1;
                num = -1640531527 + ((modelLoadFailed._reason?.GetHashCode()) ?? 0) + ((num << 6) + (num >> 2));
                return num;
            case 2:
                ImageError.InvalidDimensions invalidDimensions = (ImageError.InvalidDimensions)@this;
                num = 2;
                // Seed 2 contributes 128. The fields are then folded as reason, height, width, the
                // reverse of the order the compare methods read them.
                num = -1640531527 + ((invalidDimensions._reason?.GetHashCode()) ?? 0) + ((num << 6) + (num >> 2));
                num = -1640531527 + (invalidDimensions._height + ((num << 6) + (num >> 2)));
                num = -1640531527 + (invalidDimensions._width + ((num << 6) + (num >> 2)));
                return num;
            case 3:
                ImageError.InvalidStrength invalidStrength = (ImageError.InvalidStrength)@this;
                num = 3;
                // The float goes through comp via GenericHashWithComparerIntrinsic, unlike the
                // string fields, which ignore comp. Seed 3 contributes 192.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, invalidStrength._value) + ((num << 6) + (num >> 2)));
                return num;
            case 4:
                ImageError.InvalidCfgScale invalidCfgScale = (ImageError.InvalidCfgScale)@this;
                num = 4;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, invalidCfgScale._value) + ((num << 6) + (num >> 2)));
                return num;
            case 5:
                ImageError.InvalidSteps invalidSteps = (ImageError.InvalidSteps)@this;
                num = 5;
                // Seed 5 contributes 320 + 1 = 321, and the steps value itself is added raw.
                // InvalidSteps(20) therefore hashes to -1640531527 + 20 + 321.
                num = -1640531527 + (invalidSteps._value + ((num << 6) + (num >> 2)));
                return num;
            case 6:
                ImageError.SourceImageNotFound sourceImageNotFound = (ImageError.SourceImageNotFound)@this;
                num = 6;
                num = -1640531527 + ((sourceImageNotFound._path?.GetHashCode()) ?? 0) + ((num << 6) + (num >> 2));
                return num;
            case 7:
                ImageError.SourceImageInvalid sourceImageInvalid = (ImageError.SourceImageInvalid)@this;
                num = 7;
                // Seed 7 contributes 448 + 1 = 449. The reason is folded before the path, so
                // swapping the two strings changes the hash.
                num = -1640531527 + ((sourceImageInvalid._reason?.GetHashCode()) ?? 0) + ((num << 6) + (num >> 2));
                num = -1640531527 + ((sourceImageInvalid._path?.GetHashCode()) ?? 0) + ((num << 6) + (num >> 2));
                return num;
            case 10:
                ImageError.GenerationFailed generationFailed = (ImageError.GenerationFailed)@this;
                num = 10;
                num = -1640531527 + ((generationFailed._reason?.GetHashCode()) ?? 0) + ((num << 6) + (num >> 2));
                return num;
            case 11:
                ImageError.CaptionFailed captionFailed = (ImageError.CaptionFailed)@this;
                num = 11;
                num = -1640531527 + ((captionFailed._reason?.GetHashCode()) ?? 0) + ((num << 6) + (num >> 2));
                return num;
            case 12:
                ImageError.UnsupportedImageFormat unsupportedImageFormat = (ImageError.UnsupportedImageFormat)@this;
                num = 12;
                // Seed 12 contributes 768 + 3 = 771. The format is folded before the path.
                num = -1640531527 + ((unsupportedImageFormat._format?.GetHashCode()) ?? 0) + ((num << 6) + (num >> 2));
                num = -1640531527 + ((unsupportedImageFormat._path?.GetHashCode()) ?? 0) + ((num << 6) + (num >> 2));
                return num;
            case 13:
                ImageError.OutputDirectoryMissing outputDirectoryMissing = (ImageError.OutputDirectoryMissing)@this;
                num = 13;
                num = -1640531527 + ((outputDirectoryMissing._path?.GetHashCode()) ?? 0) + ((num << 6) + (num >> 2));
                return num;
            case 14:
                ImageError.VideoNotSupported videoNotSupported = (ImageError.VideoNotSupported)@this;
                num = 14;
                num = -1640531527 + ((videoNotSupported._modelPath?.GetHashCode()) ?? 0) + ((num << 6) + (num >> 2));
                return num;
            default:
                // A tag without a case hashes to the tag itself, so a value with tag 8 hashes to
                // 8. This stays consistent with the equality methods, which call any two such
                // values with matching tags equal.
                return @this._tag;
        }
    }

    /// <summary>
    /// Same tag-and-cast precondition as the compare methods, and it takes no comparer. Floats are
    /// compared with ==, so an InvalidStrength or InvalidCfgScale holding NaN is not equal even to
    /// itself here. The static string.Equals is ordinal and treats two null strings as equal.
    /// </summary>
    internal static bool ImageErrorEqualsWithComparer(ImageError @this, ImageError obj, Unit unitVar = null)
    {
        switch (@this.Tag)
        {
            case 0:
                ImageError.ModelNotFound modelNotFound = (ImageError.ModelNotFound)@this;
                ImageError.ModelNotFound modelNotFound2 = (ImageError.ModelNotFound)obj;
                return string.Equals(modelNotFound._path, modelNotFound2._path);
            case 1:
                ImageError.ModelLoadFailed modelLoadFailed = (ImageError.ModelLoadFailed)@this;
                ImageError.ModelLoadFailed modelLoadFailed2 = (ImageError.ModelLoadFailed)obj;
                return string.Equals(modelLoadFailed._reason, modelLoadFailed2._reason);
            case 2:
                ImageError.InvalidDimensions invalidDimensions = (ImageError.InvalidDimensions)@this;
                ImageError.InvalidDimensions invalidDimensions2 = (ImageError.InvalidDimensions)obj;
                // Width and height are checked first. A mismatch in either returns false without
                // comparing the reason strings.
                if (invalidDimensions._width == invalidDimensions2._width && invalidDimensions._height == invalidDimensions2._height)
                {
                    return string.Equals(invalidDimensions._reason, invalidDimensions2._reason);
                }
                return false;
            case 3:
                ImageError.InvalidStrength invalidStrength = (ImageError.InvalidStrength)@this;
                ImageError.InvalidStrength invalidStrength2 = (ImageError.InvalidStrength)obj;
                // Plain float ==, so two NaN values give false here, and 0.0 and -0.0 give true.
                return invalidStrength._value == invalidStrength2._value;
            case 4:
                ImageError.InvalidCfgScale invalidCfgScale = (ImageError.InvalidCfgScale)@this;
                ImageError.InvalidCfgScale invalidCfgScale2 = (ImageError.InvalidCfgScale)obj;
                return invalidCfgScale._value == invalidCfgScale2._value;
            case 5:
                ImageError.InvalidSteps invalidSteps = (ImageError.InvalidSteps)@this;
                ImageError.InvalidSteps invalidSteps2 = (ImageError.InvalidSteps)obj;
                return invalidSteps._value == invalidSteps2._value;
            case 6:
                ImageError.SourceImageNotFound sourceImageNotFound = (ImageError.SourceImageNotFound)@this;
                ImageError.SourceImageNotFound sourceImageNotFound2 = (ImageError.SourceImageNotFound)obj;
                return string.Equals(sourceImageNotFound._path, sourceImageNotFound2._path);
            case 7:
                ImageError.SourceImageInvalid sourceImageInvalid = (ImageError.SourceImageInvalid)@this;
                ImageError.SourceImageInvalid sourceImageInvalid2 = (ImageError.SourceImageInvalid)obj;
                if (string.Equals(sourceImageInvalid._path, sourceImageInvalid2._path))
                {
                    return string.Equals(sourceImageInvalid._reason, sourceImageInvalid2._reason);
                }
                return false;
            case 10:
                ImageError.GenerationFailed generationFailed = (ImageError.GenerationFailed)@this;
                ImageError.GenerationFailed generationFailed2 = (ImageError.GenerationFailed)obj;
                return string.Equals(generationFailed._reason, generationFailed2._reason);
            case 11:
                ImageError.CaptionFailed captionFailed = (ImageError.CaptionFailed)@this;
                ImageError.CaptionFailed captionFailed2 = (ImageError.CaptionFailed)obj;
                return string.Equals(captionFailed._reason, captionFailed2._reason);
            case 12:
                ImageError.UnsupportedImageFormat unsupportedImageFormat = (ImageError.UnsupportedImageFormat)@this;
                ImageError.UnsupportedImageFormat unsupportedImageFormat2 = (ImageError.UnsupportedImageFormat)obj;
                if (string.Equals(unsupportedImageFormat._path, unsupportedImageFormat2._path))
                {
                    return string.Equals(unsupportedImageFormat._format, unsupportedImageFormat2._format);
                }
                return false;
            case 13:
                ImageError.OutputDirectoryMissing outputDirectoryMissing = (ImageError.OutputDirectoryMissing)@this;
                ImageError.OutputDirectoryMissing outputDirectoryMissing2 = (ImageError.OutputDirectoryMissing)obj;
                return string.Equals(outputDirectoryMissing._path, outputDirectoryMissing2._path);
            case 14:
                ImageError.VideoNotSupported videoNotSupported = (ImageError.VideoNotSupported)@this;
                ImageError.VideoNotSupported videoNotSupported2 = (ImageError.VideoNotSupported)obj;
                return string.Equals(videoNotSupported._modelPath, videoNotSupported2._modelPath);
            default:
                // Tags without a case carry nothing else to compare, so matching tags alone make
                // them equal.
                return true;
        }
    }

    /// <summary>
    /// Same tag precondition as ImageErrorCompareTo. This variant treats two NaN float
    /// values as equal.
    /// </summary>
    internal static bool ImageErrorEquals(ImageError @this, ImageError obj, Unit unitVar = null)
    {
        switch (@this.Tag)
        {
            case 0:
                ImageError.ModelNotFound modelNotFound = (ImageError.ModelNotFound)@this;
                ImageError.ModelNotFound modelNotFound2 = (ImageError.ModelNotFound)obj;
                return string.Equals(modelNotFound._path, modelNotFound2._path);
            case 1:
                ImageError.ModelLoadFailed modelLoadFailed = (ImageError.ModelLoadFailed)@this;
                ImageError.ModelLoadFailed modelLoadFailed2 = (ImageError.ModelLoadFailed)obj;
                return string.Equals(modelLoadFailed._reason, modelLoadFailed2._reason);
            case 2:
                ImageError.InvalidDimensions invalidDimensions = (ImageError.InvalidDimensions)@this;
                ImageError.InvalidDimensions invalidDimensions2 = (ImageError.InvalidDimensions)obj;
                if (invalidDimensions._width == invalidDimensions2._width && invalidDimensions._height == invalidDimensions2._height)
                {
                    return string.Equals(invalidDimensions._reason, invalidDimensions2._reason);
                }
                return false;
            case 3:
                ImageError.InvalidStrength invalidStrength = (ImageError.InvalidStrength)@this;
                ImageError.InvalidStrength invalidStrength2 = (ImageError.InvalidStrength)obj;
                float value = invalidStrength._value;
                float value2 = invalidStrength2._value;
                // == settles every pair without a NaN. If value is NaN, the result is whether
                // value2 is NaN too. If only value2 is NaN, the method falls through to false.
                if (value == value2)
                {
                    return true;
                }
                if (float.IsNaN(value))
                {
                    return float.IsNaN(value2);
                }
                return false;
            case 4:
                ImageError.InvalidCfgScale invalidCfgScale = (ImageError.InvalidCfgScale)@this;
                ImageError.InvalidCfgScale invalidCfgScale2 = (ImageError.InvalidCfgScale)obj;
                value = invalidCfgScale._value;
                value2 = invalidCfgScale2._value;
                if (value == value2)
                {
                    return true;
                }
                // Same NaN handling as InvalidStrength. Two InvalidCfgScale errors holding NaN are
                // equal here but not in ImageErrorEqualsWithComparer.
                if (float.IsNaN(value))
                {
                    return float.IsNaN(value2);
                }
                return false;
            case 5:
                ImageError.InvalidSteps invalidSteps = (ImageError.InvalidSteps)@this;
                ImageError.InvalidSteps invalidSteps2 = (ImageError.InvalidSteps)obj;
                return invalidSteps._value == invalidSteps2._value;
            case 6:
                ImageError.SourceImageNotFound sourceImageNotFound = (ImageError.SourceImageNotFound)@this;
                ImageError.SourceImageNotFound sourceImageNotFound2 = (ImageError.SourceImageNotFound)obj;
                return string.Equals(sourceImageNotFound._path, sourceImageNotFound2._path);
            case 7:
                ImageError.SourceImageInvalid sourceImageInvalid = (ImageError.SourceImageInvalid)@this;
                ImageError.SourceImageInvalid sourceImageInvalid2 = (ImageError.SourceImageInvalid)obj;
                if (string.Equals(sourceImageInvalid._path, sourceImageInvalid2._path))
                {
                    return string.Equals(sourceImageInvalid._reason, sourceImageInvalid2._reason);
                }
                return false;
            case 10:
                ImageError.GenerationFailed generationFailed = (ImageError.GenerationFailed)@this;
                ImageError.GenerationFailed generationFailed2 = (ImageError.GenerationFailed)obj;
                return string.Equals(generationFailed._reason, generationFailed2._reason);
            case 11:
                ImageError.CaptionFailed captionFailed = (ImageError.CaptionFailed)@this;
                ImageError.CaptionFailed captionFailed2 = (ImageError.CaptionFailed)obj;
                return string.Equals(captionFailed._reason, captionFailed2._reason);
            case 12:
                ImageError.UnsupportedImageFormat unsupportedImageFormat = (ImageError.UnsupportedImageFormat)@this;
                ImageError.UnsupportedImageFormat unsupportedImageFormat2 = (ImageError.UnsupportedImageFormat)obj;
                if (string.Equals(unsupportedImageFormat._path, unsupportedImageFormat2._path))
                {
                    return string.Equals(unsupportedImageFormat._format, unsupportedImageFormat2._format);
                }
                return false;
            case 13:
                ImageError.OutputDirectoryMissing outputDirectoryMissing = (ImageError.OutputDirectoryMissing)@this;
                ImageError.OutputDirectoryMissing outputDirectoryMissing2 = (ImageError.OutputDirectoryMissing)obj;
                return string.Equals(outputDirectoryMissing._path, outputDirectoryMissing2._path);
            case 14:
                ImageError.VideoNotSupported videoNotSupported = (ImageError.VideoNotSupported)@this;
                ImageError.VideoNotSupported videoNotSupported2 = (ImageError.VideoNotSupported)obj;
                return string.Equals(videoNotSupported._modelPath, videoNotSupported2._modelPath);
            default:
                // As in ImageErrorEqualsWithComparer, tags without a case are equal once the tags
                // match.
                return true;
        }
    }

    [Serializable]
    public partial struct ImageSize : IEquatable<ImageSize>, IStructuralEquatable, IComparable<ImageSize>, IComparable, IStructuralComparable
    {
        internal int _width;

        internal int _height;

        /// <summary>
        /// Width and Height expose the two stored fields read-only.
        /// </summary>
        public readonly int Width => this._width;

        public readonly int Height => this._height;

        /// <summary>
        /// Stores both values as given with no range check, so zero or negative dimensions are
        /// accepted.
        /// </summary>
        public ImageSize(int width, int height)
        {
            this._width = width;
            this._height = height;
        }

        /// <summary>
        /// Width decides first and height only when the widths match.
        /// </summary>
        public int CompareTo(ImageSize obj)
        {
            // Worked case: 512x768 against 512x512 ties on width (0), then height gives 1 - 0 = 1,
            // so the taller size sorts later.
            int num = ((this._width > obj._width) ? 1 : 0) - ((this._width < obj._width) ? 1 : 0);
            if (num != 0)
            {
                return num;
            }
            return ((this._height > obj._height) ? 1 : 0) - ((this._height < obj._height) ? 1 : 0);
        }

        /// <summary>
        /// Unboxes obj. A null obj throws NullReferenceException, and an object that is not an
        /// ImageSize throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((ImageSize)obj);

        /// <summary>
        /// comp is not used, so this returns the same result as CompareTo(object).
        /// </summary>
        public int CompareTo(object obj, IComparer comp) => CompareTo((ImageSize)obj);

        public int GetHashCode(IEqualityComparer comp)
        {
            // Height is folded first and width second, starting from 0, so the first step is just
            // the constant plus height. 512x768 and 768x512 put their values in different
            // positions of the fold.
            int num = 0;
            num = -1640531527 + (this._height + ((num << 6) + (num >> 2)));
            return -1640531527 + (this._width + ((num << 6) + (num >> 2)));
        }

        /// <summary>
        /// GetHashCode(IEqualityComparer) ignores its comparer, so this yields the same value as
        /// any explicit comparer would.
        /// </summary>
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Field-wise equality. It is true exactly when CompareTo returns 0, since both compare
        /// only width and height.
        /// </summary>
        public bool Equals(ImageSize obj) => this._width == obj._width && this._height == obj._height;

        /// <summary>
        /// comp is not consulted. A boxed ImageSize compares by its fields, and anything else,
        /// including null, gives false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) => obj is ImageSize size && Equals(size);

        public override bool Equals(object obj) => obj is ImageSize size && Equals(size);
    }

    /// <summary>
    /// The shape every field-less union below shares: a case is nothing but its tag, so equality,
    /// ordering and hashing all go by the tag, in declaration order.
    /// </summary>
    [Serializable]
    public abstract class FieldlessUnion<T> : IEquatable<T>, IStructuralEquatable, IComparable<T>, IComparable, IStructuralComparable where T : FieldlessUnion<T>
    {
        /// <summary>
        /// The tag is a value's entire identity. Equality, ordering and hashing read nothing else.
        /// </summary>
        internal readonly int _tag;

        internal FieldlessUnion(int _tag)
        {
            this._tag = _tag;
        }

        public int Tag => _tag;

        /// <summary>
        /// Any instance compared with null returns 1, so null sorts first. Otherwise the tags
        /// decide: Sampler.Heun (2) against Sampler.EulerA (1) gives 1 - 0 = 1.
        /// </summary>
        public int CompareTo(T obj) => obj is null ? 1 : ((_tag > obj._tag) ? 1 : 0) - ((_tag < obj._tag) ? 1 : 0);

        /// <summary>
        /// A null obj casts to a null T and gets 1 from the line above. An object of another type
        /// throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((T)obj);

        /// <summary>
        /// comp is ignored, because a bare tag needs no comparer.
        /// </summary>
        public int CompareTo(object obj, IComparer comp) => CompareTo((T)obj);

        /// <summary>
        /// The hash is the tag itself, so Sampler.Dpm2 hashes to 3. Values of different union types
        /// can share a hash, but the object Equals overloads still tell them apart because obj must
        /// be a T.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => _tag;

        /// <summary>
        /// Sealed, so no derived union can override the hash and let it drift from the tag-based
        /// Equals.
        /// </summary>
        public sealed override int GetHashCode() => _tag;

        /// <summary>
        /// Two values are equal exactly when their tags match. null is never equal.
        /// </summary>
        public bool Equals(T obj) => obj is not null && _tag == obj._tag;

        public bool Equals(object obj, IEqualityComparer comp) => obj is T other && Equals(other);

        /// <summary>
        /// Sealed for the same reason as GetHashCode. A non-T obj or null gives false.
        /// </summary>
        public sealed override bool Equals(object obj) => obj is T other && Equals(other);
    }

    [Serializable]
    public sealed class Sampler : FieldlessUnion<Sampler>
    {
        /// <summary>
        /// The constructor is private, so the six static properties are the only Sampler values.
        /// Each initializer runs once, so every read of a property returns the same instance.
        /// </summary>
        Sampler(int _tag) : base(_tag)
        {
        }

        /// <summary>
        /// The tags fix the sort order: Euler, EulerA, Heun, Dpm2, DpmPlusPlus2s, Lcm.
        /// </summary>
        public static Sampler Euler { get; } = new Sampler(0);
        public static Sampler EulerA { get; } = new Sampler(1);
        public static Sampler Heun { get; } = new Sampler(2);
        public static Sampler Dpm2 { get; } = new Sampler(3);
        public static Sampler DpmPlusPlus2s { get; } = new Sampler(4);
        public static Sampler Lcm { get; } = new Sampler(5);

        /// <summary>
        /// Each Is* property tests one tag, so exactly one of them is true for any Sampler.
        /// </summary>
        public bool IsEuler => Tag == 0;
        public bool IsEulerA => Tag == 1;
        public bool IsHeun => Tag == 2;
        public bool IsDpm2 => Tag == 3;
        public bool IsDpmPlusPlus2s => Tag == 4;
        public bool IsLcm => Tag == 5;
    }

    [Serializable]
    public sealed class Quantization : FieldlessUnion<Quantization>
    {
        /// <summary>
        /// Private, as in Sampler, so the six static properties are the only Quantization values.
        /// </summary>
        Quantization(int _tag) : base(_tag)
        {
        }

        /// <summary>
        /// The tags fix the sort order: Native first, then F32, F16, Q8_0, Q5_1 and Q4_0 last.
        /// </summary>
        public static Quantization Native { get; } = new Quantization(0);
        public static Quantization F32 { get; } = new Quantization(1);
        public static Quantization F16 { get; } = new Quantization(2);
        public static Quantization Q8_0 { get; } = new Quantization(3);
        public static Quantization Q5_1 { get; } = new Quantization(4);
        public static Quantization Q4_0 { get; } = new Quantization(5);

        public bool IsNative => Tag == 0;
        public bool IsF32 => Tag == 1;
        public bool IsF16 => Tag == 2;
        public bool IsQ8_0 => Tag == 3;
        public bool IsQ5_1 => Tag == 4;
        public bool IsQ4_0 => Tag == 5;
    }

    [Serializable]
    public sealed class CaptionDetail : FieldlessUnion<CaptionDetail>
    {
        /// <summary>
        /// Private, so Brief, Standard and Detailed are the only CaptionDetail values.
        /// </summary>
        CaptionDetail(int _tag) : base(_tag)
        {
        }

        /// <summary>
        /// Ordering follows the tags: Brief &lt; Standard &lt; Detailed.
        /// </summary>
        public static CaptionDetail Brief { get; } = new CaptionDetail(0);
        public static CaptionDetail Standard { get; } = new CaptionDetail(1);
        public static CaptionDetail Detailed { get; } = new CaptionDetail(2);

        public bool IsBrief => Tag == 0;
        public bool IsStandard => Tag == 1;
        public bool IsDetailed => Tag == 2;
    }

    /// <summary>
    /// The captioning model to load: its path (modelPath) and whether to ask for the GPU
    /// (gpuEnabled).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CaptionModelConfig : IEquatable<CaptionModelConfig>, IStructuralEquatable, IComparable<CaptionModelConfig>, IComparable, IStructuralComparable
    {
        internal readonly string modelPath;

        internal readonly bool gpuEnabled;

        /// <summary>
        /// Stores both values as given. A null modelPath is accepted, and comparison (null first),
        /// hashing (contributes 0) and equality (two nulls equal) all handle it.
        /// </summary>
        public CaptionModelConfig(string modelPath, bool gpuEnabled)
        {
            this.modelPath = modelPath;
            this.gpuEnabled = gpuEnabled;
        }

        /// <summary>
        /// CompilationMapping records this property as field 0 of the record, and GpuEnabled below
        /// as field 1.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string ModelPath => modelPath;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public bool GpuEnabled => gpuEnabled;

        public int CompareTo(CaptionModelConfig obj)
        {
            // A null obj returns 1, so null sorts before every config.
            if (obj is null)
            {
                return 1;
            }
            int num = string.CompareOrdinal(modelPath, obj.modelPath);
            if (num != 0)
            {
                return num;
            }
            // Ties on path fall to the flag, with false before true. (true against false) gives 1
            // - 0 = 1.
            return (gpuEnabled ? 1 : 0) - (obj.gpuEnabled ? 1 : 0);
        }

        public int CompareTo(object obj) => CompareTo((CaptionModelConfig)obj);

        /// <summary>
        /// comp is ignored, so this gives the same result as CompareTo(CaptionModelConfig).
        /// </summary>
        public int CompareTo(object obj, IComparer comp) => CompareTo((CaptionModelConfig)obj);

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            // gpuEnabled is folded first as 0 or 1, then the path's hash, with a null path
            // contributing 0.
            num = -1640531527 + ((gpuEnabled ? 1 : 0) + ((num << 6) + (num >> 2)));
            return -1640531527 + ((modelPath?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Ordinal path equality plus the flag, and null obj gives false. These are the same two
        /// fields CompareTo reads, so Equals is true exactly when CompareTo returns 0.
        /// </summary>
        public bool Equals(CaptionModelConfig obj) => obj is not null && string.Equals(modelPath, obj.modelPath) && gpuEnabled == obj.gpuEnabled;

        /// <summary>
        /// comp is not consulted. Only a CaptionModelConfig with the same path and flag is equal.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) => obj is CaptionModelConfig other && Equals(other);

        public override bool Equals(object obj) => obj is CaptionModelConfig other && Equals(other);
    }
}
