/*
 * Holds three parameter records for video generation: text-to-video, image-to-video and
 * video-to-video. Each record exposes read-only properties over internal fields and gives value
 * comparison, hashing and equality over all of its fields. Comparison walks the fields in
 * constructor order and returns the first non-zero result, with strings compared ordinally.
 * Hashing starts at 0 and folds the same fields in the reverse order through one shift-and-add
 * step. Each type has two equality routes, the typed IEquatable Equals and the
 * IStructuralEquatable overload that takes a comparer, and in the first two types they disagree
 * about NaN.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex.Image
{
    public static partial class Types
    {
        /// <summary>
        /// Parameters for text-to-video generation.
        /// </summary>
        public sealed partial class TextToVideoParams : IEquatable<TextToVideoParams>, IStructuralEquatable, IComparable<TextToVideoParams>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Plain comparison settles the order whenever both floats are ordinary numbers. Only
            /// when all three tests fail, meaning at least one value is NaN, is the result left to
            /// F#'s generic comparison with the comparer passed in, so comp decides only the NaN
            /// case.
            /// </summary>
            private static int CompareSingles(float x, float y, IComparer comp)
            {
                if (x < y) return -1;
                if (x > y) return 1;
                if (x == y) return 0;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, x, y);
            }

            /// <summary>
            /// Mixes one field's hash into the running total: shift the total left by 6 and right
            /// by 2 (the right shift is arithmetic and keeps the sign), add both shifts and the
            /// value, then add the constant. For example, hash 0 and value 5 give 0 + 0 + 5 = 5,
            /// then -1640531527 + 5 = -1640531522. Overflow wraps unless the build turns on checked
            /// arithmetic.
            /// </summary>
            private static int CombineHash(int hash, int value)
            {
                return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
            }

            /// <summary>
            /// The cast runs first, so an argument of another type throws InvalidCastException. A
            /// null argument passes the cast and makes this instance sort after it. The fields are
            /// then compared in a fixed order and the first non-zero result is returned.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                TextToVideoParams other = (TextToVideoParams)obj;
                if (other == null)
                {
                    return 1;
                }

                // Ordinal comparison looks at UTF-16 code units with no case or culture folding. A
                // null string sorts before any non-null string, and two nulls compare equal.
                int result = string.CompareOrdinal(_prompt, other._prompt);
                if (result != 0) return result;
                result = string.CompareOrdinal(_negativePrompt, other._negativePrompt);
                if (result != 0) return result;
                // comp is handed on to the size and sampler structural comparisons, and also to
                // CompareSingles for cfgScale.
                result = _size.CompareTo((object)other._size, comp);
                if (result != 0) return result;
                result = _steps.CompareTo(other._steps);
                if (result != 0) return result;
                result = CompareSingles(_cfgScale, other._cfgScale, comp);
                if (result != 0) return result;
                result = _seed.CompareTo(other._seed);
                if (result != 0) return result;
                result = _sampler.CompareTo((object)other._sampler, comp);
                if (result != 0) return result;
                result = _frameCount.CompareTo(other._frameCount);
                if (result != 0) return result;
                return _fps.CompareTo(other._fps);
            }

            /// <summary>
            /// Folds the fields from fps back to prompt, which is the reverse of the comparison
            /// order. Because each step goes through CombineHash, swapping two field values usually
            /// changes the result.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = CombineHash(hash, _fps);
                hash = CombineHash(hash, _frameCount);
                hash = CombineHash(hash, _sampler.GetHashCode(comp));
                // Squeezes the 64-bit seed into 32 bits by XORing its low and high halves. For
                // example, seed 0x1_0000_0003 gives 3 ^ 1 = 2.
                hash = CombineHash(hash, (int)_seed ^ (int)(_seed >> 32));
                hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _cfgScale));
                hash = CombineHash(hash, _steps);
                hash = CombineHash(hash, _size.GetHashCode(comp));
                // Strings hash with their own GetHashCode rather than comp, and a null string adds
                // 0.
                hash = CombineHash(hash, _negativePrompt == null ? 0 : _negativePrompt.GetHashCode());
                hash = CombineHash(hash, _prompt == null ? 0 : _prompt.GetHashCode());
                return hash;
            }

            public sealed override int GetHashCode()
            {
                // Runs the no-argument hash through the structural overload with F#'s
                // GenericEqualityComparer.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(TextToVideoParams obj, IEqualityComparer comp)
            {
                if (obj == null)
                {
                    return false;
                }

                // The strings use ordinal string.Equals, and comp reaches size and sampler.
                // cfgScale is compared with ==, so a NaN cfgScale never matches in this overload,
                // unlike in Equals(TextToVideoParams).
                return string.Equals(_prompt, obj._prompt)
                    && string.Equals(_negativePrompt, obj._negativePrompt)
                    && _size.Equals(obj._size, comp)
                    && _steps == obj._steps
                    && _cfgScale == obj._cfgScale
                    && _seed == obj._seed
                    && _sampler.Equals(obj._sampler, comp)
                    && _frameCount == obj._frameCount
                    && _fps == obj._fps;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // A null or a value of another type fails the pattern and returns false.
                return obj is TextToVideoParams other && Equals(other, comp);
            }

            public bool Equals(TextToVideoParams obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // Checks the same fields as the comparer overload, but two NaN cfgScale values
                // count as equal here. size and sampler use their own Equals with no comparer.
                return string.Equals(_prompt, obj._prompt)
                    && string.Equals(_negativePrompt, obj._negativePrompt)
                    && _size.Equals(obj._size)
                    && _steps == obj._steps
                    && (_cfgScale == obj._cfgScale || (float.IsNaN(_cfgScale) && float.IsNaN(obj._cfgScale)))
                    && _seed == obj._seed
                    && _sampler.Equals(obj._sampler)
                    && _frameCount == obj._frameCount
                    && _fps == obj._fps;
            }

            public sealed override bool Equals(object obj)
            {
                // Object equality goes through the typed overload, so it takes on that overload's
                // NaN rule.
                return obj is TextToVideoParams other && Equals(other);
            }
        }

        /// <summary>
        /// Image-to-video parameters. The fields are those of TextToVideoParams plus a source image
        /// path placed after the negative prompt, and the path takes that same place in comparison,
        /// equality and hashing.
        /// </summary>
        [Serializable]
        public sealed class ImageToVideoParams : IEquatable<ImageToVideoParams>, IStructuralEquatable, IComparable<ImageToVideoParams>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Because the fields are internal, any code in the assembly can write them. Outside
            /// the assembly the values can be read only through the properties below.
            /// </summary>
            internal string prompt;
            internal string negativePrompt;
            internal string sourceImagePath;
            internal ImageSize size;
            internal int steps;
            internal float cfgScale;
            internal long seed;
            internal Sampler sampler;
            internal int frameCount;
            internal int fps;

            public string Prompt => prompt;
            public string NegativePrompt => negativePrompt;
            public string SourceImagePath => sourceImagePath;
            public ImageSize Size => size;
            public int Steps => steps;
            public float CfgScale => cfgScale;
            public long Seed => seed;
            public Sampler Sampler => sampler;
            public int FrameCount => frameCount;
            public int Fps => fps;

            /// <summary>
            /// Stores every argument as given with no checks. Null strings are accepted; comparison
            /// sorts them first, hashing counts them as 0, and equality matches them only with
            /// null.
            /// </summary>
            public ImageToVideoParams(string prompt, string negativePrompt, string sourceImagePath, ImageSize size, int steps, float cfgScale, long seed, Sampler sampler, int frameCount, int fps)
            {
                this.prompt = prompt;
                this.negativePrompt = negativePrompt;
                this.sourceImagePath = sourceImagePath;
                this.size = size;
                this.steps = steps;
                this.cfgScale = cfgScale;
                this.seed = seed;
                this.sampler = sampler;
                this.frameCount = frameCount;
                this.fps = fps;
            }

            /// <summary>
            /// Gives the same float ordering as the helper in TextToVideoParams: direct comparison
            /// for ordinary numbers, and comp decides once NaN is involved.
            /// </summary>
            private static int CompareSingles(float x, float y, IComparer comp)
            {
                if (x < y) return -1;
                if (x > y) return 1;
                if (x == y) return 0;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, x, y);
            }

            /// <summary>
            /// Uses the same mixing step as TextToVideoParams, so both types fold their fields
            /// identically.
            /// </summary>
            private static int CombineHash(int hash, int value)
            {
                return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
            }

            public override string ToString()
            {
                // Prints the whole object structurally through F#'s %+A format, and a new format
                // object is built on every call.
                var format = new PrintfFormat<FSharpFunc<ImageToVideoParams, string>, Unit, string, string, ImageToVideoParams>("%+A");
                return ExtraTopLevelOperators.PrintFormatToString(format).Invoke(this);
            }

            /// <summary>
            /// This is the shared worker behind all three CompareTo overloads. A null argument
            /// returns 1, so this instance sorts after null.
            /// </summary>
            private int CompareWith(ImageToVideoParams other, IComparer comp)
            {
                if (other == null)
                {
                    return 1;
                }

                int result = string.CompareOrdinal(prompt, other.prompt);
                if (result != 0) return result;
                result = string.CompareOrdinal(negativePrompt, other.negativePrompt);
                if (result != 0) return result;
                // The source path is compared before any numeric field. Records with equal prompts
                // are therefore ordered by path first.
                result = string.CompareOrdinal(sourceImagePath, other.sourceImagePath);
                if (result != 0) return result;
                result = size.CompareTo((object)other.size, comp);
                if (result != 0) return result;
                result = steps.CompareTo(other.steps);
                if (result != 0) return result;
                result = CompareSingles(cfgScale, other.cfgScale, comp);
                if (result != 0) return result;
                result = seed.CompareTo(other.seed);
                if (result != 0) return result;
                result = sampler.CompareTo((object)other.sampler, comp);
                if (result != 0) return result;
                result = frameCount.CompareTo(other.frameCount);
                if (result != 0) return result;
                return fps.CompareTo(other.fps);
            }

            public int CompareTo(ImageToVideoParams obj)
            {
                // The typed and untyped overloads always use F#'s GenericComparer. Only the
                // structural overload lets the caller supply comp.
                return CompareWith(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                // The cast lets null through to CompareWith, which returns 1, and throws
                // InvalidCastException for any other type.
                return CompareTo((ImageToVideoParams)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                return CompareWith((ImageToVideoParams)obj, comp);
            }

            /// <summary>
            /// Folds fps first and prompt last. For example, the first step with fps 24 turns 0
            /// into -1640531527 + 24 = -1640531503.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = CombineHash(hash, fps);
                hash = CombineHash(hash, frameCount);
                hash = CombineHash(hash, sampler.GetHashCode(comp));
                hash = CombineHash(hash, (int)seed ^ (int)(seed >> 32));
                hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, cfgScale));
                hash = CombineHash(hash, steps);
                hash = CombineHash(hash, size.GetHashCode(comp));
                // sourceImagePath goes in between size and negativePrompt, the mirror of its place
                // in the comparison.
                hash = CombineHash(hash, sourceImagePath == null ? 0 : sourceImagePath.GetHashCode());
                hash = CombineHash(hash, negativePrompt == null ? 0 : negativePrompt.GetHashCode());
                hash = CombineHash(hash, prompt == null ? 0 : prompt.GetHashCode());
                return hash;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(ImageToVideoParams obj, IEqualityComparer comp)
            {
                if (obj == null)
                {
                    return false;
                }

                // cfgScale is compared with ==, so a NaN never matches in this overload, while
                // Equals(ImageToVideoParams) accepts two NaNs. comp reaches only size and sampler.
                return string.Equals(prompt, obj.prompt)
                    && string.Equals(negativePrompt, obj.negativePrompt)
                    && string.Equals(sourceImagePath, obj.sourceImagePath)
                    && size.Equals(obj.size, comp)
                    && steps == obj.steps
                    && cfgScale == obj.cfgScale
                    && seed == obj.seed
                    && sampler.Equals(obj.sampler, comp)
                    && frameCount == obj.frameCount
                    && fps == obj.fps;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is ImageToVideoParams other && Equals(other, comp);
            }

            public bool Equals(ImageToVideoParams obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // This typed equality is the one Equals(object) uses, and it counts two NaN
                // cfgScale values as equal.
                return string.Equals(prompt, obj.prompt)
                    && string.Equals(negativePrompt, obj.negativePrompt)
                    && string.Equals(sourceImagePath, obj.sourceImagePath)
                    && size.Equals(obj.size)
                    && steps == obj.steps
                    && (cfgScale == obj.cfgScale || (float.IsNaN(cfgScale) && float.IsNaN(obj.cfgScale)))
                    && seed == obj.seed
                    && sampler.Equals(obj.sampler)
                    && frameCount == obj.frameCount
                    && fps == obj.fps;
            }

            public sealed override bool Equals(object obj)
            {
                // A null or a foreign type fails the pattern and returns false.
                return obj is ImageToVideoParams other && Equals(other);
            }
        }

        /// <summary>
        /// Parameters for video-to-video generation.
        /// </summary>
        [Serializable]
        public sealed partial class VideoToVideoParams : IEquatable<VideoToVideoParams>, IStructuralEquatable, IComparable<VideoToVideoParams>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The layout follows ImageToVideoParams, with a video path in place of the image path
            /// and one extra float, conditioningStrength. That float comes last in comparison and
            /// first in hashing.
            /// </summary>
            internal string prompt;
            internal string negativePrompt;
            internal string sourceVideoPath;
            internal ImageSize size;
            internal int steps;
            internal float cfgScale;
            internal long seed;
            internal Sampler sampler;
            internal int frameCount;
            internal int fps;
            internal float conditioningStrength;

            public string Prompt => prompt;
            public string NegativePrompt => negativePrompt;
            public string SourceVideoPath => sourceVideoPath;
            public ImageSize Size => size;
            public int Steps => steps;
            public float CfgScale => cfgScale;
            public long Seed => seed;
            public Sampler Sampler => sampler;
            public int FrameCount => frameCount;
            public int Fps => fps;
            public float ConditioningStrength => conditioningStrength;

            /// <summary>
            /// Like the other constructors, this one stores its arguments without any checks.
            /// </summary>
            public VideoToVideoParams(string prompt, string negativePrompt, string sourceVideoPath, ImageSize size, int steps, float cfgScale, long seed, Sampler sampler, int frameCount, int fps, float conditioningStrength)
            {
                this.prompt = prompt;
                this.negativePrompt = negativePrompt;
                this.sourceVideoPath = sourceVideoPath;
                this.size = size;
                this.steps = steps;
                this.cfgScale = cfgScale;
                this.seed = seed;
                this.sampler = sampler;
                this.frameCount = frameCount;
                this.fps = fps;
                this.conditioningStrength = conditioningStrength;
            }

            public override string ToString()
            {
                // Uses the same per-call %+A structural printing as ImageToVideoParams.ToString.
                var format = new PrintfFormat<FSharpFunc<VideoToVideoParams, string>, Unit, string, string, VideoToVideoParams>("%+A");
                return ExtraTopLevelOperators.PrintFormatToString(format).Invoke(this);
            }

            /// <summary>
            /// Same field order as the constructor; the first non-zero result wins and a null
            /// argument sorts first. The comparer orders the floats, NaN included.
            /// </summary>
            private int CompareWith(VideoToVideoParams other, IComparer comp)
            {
                if (other == null)
                {
                    return 1;
                }

                int result = string.CompareOrdinal(prompt, other.prompt);
                if (result != 0) return result;
                result = string.CompareOrdinal(negativePrompt, other.negativePrompt);
                if (result != 0) return result;
                result = string.CompareOrdinal(sourceVideoPath, other.sourceVideoPath);
                if (result != 0) return result;
                result = size.CompareTo((object)other.size, comp);
                if (result != 0) return result;
                result = steps.CompareTo(other.steps);
                if (result != 0) return result;
                // Unlike the CompareSingles helper in the other two types, every cfgScale pair
                // goes to the comparer, not only pairs that involve NaN.
                result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, cfgScale, other.cfgScale);
                if (result != 0) return result;
                result = seed.CompareTo(other.seed);
                if (result != 0) return result;
                result = sampler.CompareTo((object)other.sampler, comp);
                if (result != 0) return result;
                result = frameCount.CompareTo(other.frameCount);
                if (result != 0) return result;
                result = fps.CompareTo(other.fps);
                if (result != 0) return result;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, conditioningStrength, other.conditioningStrength);
            }

            /// <summary>
            /// Default ordering uses F#'s GenericComparer. The object overload casts, so null sorts
            /// first and any other type throws.
            /// </summary>
            public int CompareTo(VideoToVideoParams obj) => CompareWith(obj, LanguagePrimitives.GenericComparer);

            public int CompareTo(object obj) => CompareTo((VideoToVideoParams)obj);

            public int CompareTo(object obj, IComparer comp) => CompareWith((VideoToVideoParams)obj, comp);

            /// <summary>
            /// Inlines the mixing step the other types call as CombineHash. Each line shifts the
            /// running hash left by 6 and right by 2, adds both shifts and the field hash, then
            /// adds the constant. conditioningStrength goes in first and prompt last, and the last
            /// step is returned directly.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, conditioningStrength) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (fps + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (frameCount + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (sampler.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                // The same low-half XOR high-half fold of the 64-bit seed as in the other two
                // types.
                hash = -1640531527 + (((int)seed ^ (int)(seed >> 32)) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, cfgScale) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (steps + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (size.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                // Strings hash with their own GetHashCode rather than comp, and a null string adds
                // 0.
                hash = -1640531527 + ((sourceVideoPath == null ? 0 : sourceVideoPath.GetHashCode()) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((negativePrompt == null ? 0 : negativePrompt.GetHashCode()) + ((hash << 6) + (hash >> 2)));
                return -1640531527 + ((prompt == null ? 0 : prompt.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            }

            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Both Equals overloads let NaN equal NaN, so an instance always equals itself.
            /// </summary>
            public bool Equals(VideoToVideoParams obj)
            {
                // float.Equals, not ==, is what lets NaN match NaN here, and it still treats 0.0
                // and -0.0 as equal. Strings use ordinal string.Equals.
                return obj != null
                    && string.Equals(prompt, obj.prompt)
                    && string.Equals(negativePrompt, obj.negativePrompt)
                    && string.Equals(sourceVideoPath, obj.sourceVideoPath)
                    && size.Equals(obj.size)
                    && steps == obj.steps
                    && cfgScale.Equals(obj.cfgScale)
                    && seed == obj.seed
                    && sampler.Equals(obj.sampler)
                    && frameCount == obj.frameCount
                    && fps == obj.fps
                    && conditioningStrength.Equals(obj.conditioningStrength);
            }

            /// <summary>
            /// comp is not passed on. After the type check this overload runs the typed Equals, so
            /// size and sampler use their own Equals whatever comparer the caller supplies.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) => obj is VideoToVideoParams other && Equals(other);

            /// <summary>
            /// Takes the same path as the structural overload, so both equality routes here give
            /// the same answer.
            /// </summary>
            public sealed override bool Equals(object obj) => obj is VideoToVideoParams other && Equals(other);
        }
    }
}
