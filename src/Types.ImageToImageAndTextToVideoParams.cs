/*
 * Immutable settings objects for image-to-image and text-to-video generation, each filled once by
 * its constructor and read through get-only properties. Both types compare field by field in
 * declaration order, with ordinal string ordering, and stop at the first difference.
 * ImageToImageParams also supplies hashing and equality that take a caller-supplied comparer, plus
 * a default form that treats two NaN floats as equal. Hashing mixes the fields through one helper,
 * in reverse order. ToString renders every field through FSharp.Core's "%+A" structured
 * formatting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;

namespace Cyvivex.Image;

public static partial class Types
{
    /// <summary>
    /// Sealed value-like holder; no setters exist, so an instance never changes after construction
    /// and can be shared or used as a dictionary key.
    /// </summary>
    [Serializable]
    public sealed class ImageToImageParams : IEquatable<ImageToImageParams>, IStructuralEquatable, IComparable<ImageToImageParams>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _prompt;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _negativePrompt;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _sourceImagePath;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal float _strength;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _steps;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal float _cfgScale;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long _seed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Types.Sampler _sampler;

        /// <summary>
        /// Optional size: FSharpOption here, so the absent case is the option's None rather than a
        /// sentinel size.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<Types.ImageSize> _outputSize;

        public string Prompt
        {
            [DebuggerNonUserCode]
            get
            {
                return _prompt;
            }
        }

        public string NegativePrompt
        {
            [DebuggerNonUserCode]
            get
            {
                return _negativePrompt;
            }
        }

        public string SourceImagePath
        {
            [DebuggerNonUserCode]
            get
            {
                return _sourceImagePath;
            }
        }

        public float Strength
        {
            [DebuggerNonUserCode]
            get
            {
                return _strength;
            }
        }

        public int Steps
        {
            [DebuggerNonUserCode]
            get
            {
                return _steps;
            }
        }

        public float CfgScale
        {
            [DebuggerNonUserCode]
            get
            {
                return _cfgScale;
            }
        }

        public long Seed
        {
            [DebuggerNonUserCode]
            get
            {
                return _seed;
            }
        }

        public Types.Sampler Sampler
        {
            [DebuggerNonUserCode]
            get
            {
                return _sampler;
            }
        }

        public FSharpOption<Types.ImageSize> OutputSize
        {
            [DebuggerNonUserCode]
            get
            {
                return _outputSize;
            }
        }

        /// <summary>
        /// Copies every argument as given, with no range or null checks. DynamicDependency keeps
        /// the fields and properties from being trimmed, which matters because ToString and
        /// structural comparison read them by reflection.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ImageToImageParams))]
        public ImageToImageParams(string prompt, string negativePrompt, string sourceImagePath, float strength, int steps, float cfgScale, long seed, Types.Sampler sampler, FSharpOption<Types.ImageSize> outputSize)
        {
            _prompt = prompt;
            _negativePrompt = negativePrompt;
            _sourceImagePath = sourceImagePath;
            _strength = strength;
            _steps = steps;
            _cfgScale = cfgScale;
            _seed = seed;
            _sampler = sampler;
            _outputSize = outputSize;
        }

        public override string ToString()
        {
            // "%+A" prints the record with field names, so output grows with prompt length.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ImageToImageParams, string>>(new PrintfFormat<FSharpFunc<ImageToImageParams, string>, Unit, string, string, ImageToImageParams>("%+A")).Invoke(this);
        }

        /// <summary>
        /// The three explicit tests settle every ordinary pair of floats. Only when a NaN is
        /// involved do all three fail and the call fall through to the supplied comparer.
        /// </summary>
        private static int CompareSingle(float left, float right, IComparer comparer)
        {
            if (left < right)
            {
                return -1;
            }
            if (left > right)
            {
                return 1;
            }
            if (left == right)
            {
                return 0;
            }

            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);
        }

        /// <summary>
        /// Unlike plain ==, this treats NaN as equal to NaN, so the default Equals stays reflexive
        /// for NaN strength or CFG scale.
        /// </summary>
        private static bool SingleEquals(float left, float right)
        {
            return left == right || (float.IsNaN(left) && float.IsNaN(right));
        }

        /// <summary>
        /// Mixes a value into the running hash with shifts and a fixed additive constant; for
        /// example CombineHash(0, 5) gives -1640531527 + (5 + (0 + 0)) = -1640531522.
        /// </summary>
        private static int CombineHash(int hash, int value)
        {
            return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
        }

        /// <summary>
        /// Lexicographic ordering: each field decides only if every earlier field tied, so prompt
        /// outranks everything and output size is the last tiebreaker.
        /// </summary>
        private int CompareFields(ImageToImageParams other, IComparer comparer)
        {
            // Ordinal comparison is culture-independent; null sorts before any non-null string.
            int result = string.CompareOrdinal(_prompt, other._prompt);
            if (result != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(_negativePrompt, other._negativePrompt);
            if (result != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(_sourceImagePath, other._sourceImagePath);
            if (result != 0)
            {
                return result;
            }

            result = CompareSingle(_strength, other._strength, comparer);
            if (result != 0)
            {
                return result;
            }

            result = _steps.CompareTo(other._steps);
            if (result != 0)
            {
                return result;
            }

            result = CompareSingle(_cfgScale, other._cfgScale, comparer);
            if (result != 0)
            {
                return result;
            }

            result = _seed.CompareTo(other._seed);
            if (result != 0)
            {
                return result;
            }

            // Sampler's own structural CompareTo is used, passing the same comparer down.
            result = _sampler.CompareTo((object)other._sampler, comparer);
            if (result != 0)
            {
                return result;
            }

            // Orders the optional size through FSharp.Core's generic comparison with the given
            // comparer.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<Types.ImageSize>>(comparer, _outputSize, other._outputSize);
        }

        /// <summary>
        /// A null argument makes this instance the greater one (result 1), matching the IComparable
        /// convention.
        /// </summary>
        public int CompareTo(ImageToImageParams obj)
        {
            if (obj == null)
            {
                return 1;
            }

            return CompareFields(obj, LanguagePrimitives.GenericComparer);
        }

        /// <summary>
        /// The cast throws InvalidCastException for other types; a null reference casts to null and
        /// yields 1 through the typed overload.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((ImageToImageParams)obj);
        }

        /// <summary>
        /// Same null rule as the typed overload, but the caller's comparer is passed to
        /// CompareFields instead of the generic default.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            ImageToImageParams other = (ImageToImageParams)obj;
            if (other == null)
            {
                return 1;
            }

            return CompareFields(other, comp);
        }

        /// <summary>
        /// Starts at 0 and folds the fields in from last to first. Equal instances under Equals
        /// give equal hashes because the same fields feed both.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Types.ImageSize>>(comp, _outputSize));
            hash = CombineHash(hash, _sampler.GetHashCode(comp));
            // Folds the 64-bit seed into 32 bits by XOR of its halves; for example seed 4294967298
            // (high half 1, low half 2) contributes 3.
            hash = CombineHash(hash, (int)_seed ^ (int)(_seed >> 32));
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _cfgScale));
            hash = CombineHash(hash, _steps);
            hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _strength));
            // A null string contributes 0. String hash codes differ between processes on .NET
            // Core, so these hashes should not be stored.
            hash = CombineHash(hash, _sourceImagePath?.GetHashCode() ?? 0);
            hash = CombineHash(hash, _negativePrompt?.GetHashCode() ?? 0);
            hash = CombineHash(hash, _prompt?.GetHashCode() ?? 0);
            return hash;
        }

        /// <summary>
        /// Uses the generic equality comparer, so dictionaries and sets get the same hash as
        /// structural hashing with that comparer.
        /// </summary>
        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Here floats are compared with ==, so a NaN strength or CFG scale makes this overload
        /// return false even for the same instance; the comparer reaches only sampler and output
        /// size.
        /// </summary>
        public bool Equals(ImageToImageParams obj, IEqualityComparer comp)
        {
            if (obj == null)
            {
                return false;
            }

            return string.Equals(_prompt, obj._prompt)
                && string.Equals(_negativePrompt, obj._negativePrompt)
                && string.Equals(_sourceImagePath, obj._sourceImagePath)
                && _strength == obj._strength
                && _steps == obj._steps
                && _cfgScale == obj._cfgScale
                && _seed == obj._seed
                && _sampler.Equals(obj._sampler, comp)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<Types.ImageSize>>(comp, _outputSize, obj._outputSize);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is ImageToImageParams other)
            {
                return Equals(other, comp);
            }

            return false;
        }

        /// <summary>
        /// Default equality: floats go through SingleEquals, so NaN matches NaN here, and strings
        /// compare ordinally, case-sensitive.
        /// </summary>
        public bool Equals(ImageToImageParams obj)
        {
            if (obj == null)
            {
                return false;
            }

            return string.Equals(_prompt, obj._prompt)
                && string.Equals(_negativePrompt, obj._negativePrompt)
                && string.Equals(_sourceImagePath, obj._sourceImagePath)
                && SingleEquals(_strength, obj._strength)
                && _steps == obj._steps
                && SingleEquals(_cfgScale, obj._cfgScale)
                && _seed == obj._seed
                && _sampler.Equals(obj._sampler)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<Types.ImageSize>>(_outputSize, obj._outputSize);
        }

        /// <summary>
        /// Returns false for null or any other type, never throwing.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ImageToImageParams other)
            {
                return Equals(other);
            }

            return false;
        }
    }

    [Serializable]
    public sealed partial class TextToVideoParams : IEquatable<TextToVideoParams>, IStructuralEquatable, IComparable<TextToVideoParams>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _prompt;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _negativePrompt;

        /// <summary>
        /// Unlike ImageToImageParams, the size here is required rather than optional.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Types.ImageSize _size;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _steps;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal float _cfgScale;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long _seed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Types.Sampler _sampler;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _frameCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _fps;

        public string Prompt
        {
            [DebuggerNonUserCode]
            get
            {
                return _prompt;
            }
        }

        public string NegativePrompt
        {
            [DebuggerNonUserCode]
            get
            {
                return _negativePrompt;
            }
        }

        public Types.ImageSize Size
        {
            [DebuggerNonUserCode]
            get
            {
                return _size;
            }
        }

        public int Steps
        {
            [DebuggerNonUserCode]
            get
            {
                return _steps;
            }
        }

        public float CfgScale
        {
            [DebuggerNonUserCode]
            get
            {
                return _cfgScale;
            }
        }

        public long Seed
        {
            [DebuggerNonUserCode]
            get
            {
                return _seed;
            }
        }

        public Types.Sampler Sampler
        {
            [DebuggerNonUserCode]
            get
            {
                return _sampler;
            }
        }

        public int FrameCount
        {
            [DebuggerNonUserCode]
            get
            {
                return _frameCount;
            }
        }

        public int Fps
        {
            [DebuggerNonUserCode]
            get
            {
                return _fps;
            }
        }

        /// <summary>
        /// Stores all nine arguments unchecked; frame count and fps are taken as given, even zero
        /// or negative.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(TextToVideoParams))]
        public TextToVideoParams(string prompt, string negativePrompt, Types.ImageSize size, int steps, float cfgScale, long seed, Types.Sampler sampler, int frameCount, int fps)
        {
            _prompt = prompt;
            _negativePrompt = negativePrompt;
            _size = size;
            _steps = steps;
            _cfgScale = cfgScale;
            _seed = seed;
            _sampler = sampler;
            _frameCount = frameCount;
            _fps = fps;
        }

        /// <summary>
        /// Same structured "%+A" rendering as ImageToImageParams.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TextToVideoParams, string>>(new PrintfFormat<FSharpFunc<TextToVideoParams, string>, Unit, string, string, TextToVideoParams>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Written out inline rather than through a shared helper, but with the same rules: null is
        /// smaller, fields compare in declaration order, first difference wins.
        /// </summary>
        public int CompareTo(TextToVideoParams obj)
        {
            if (obj == null)
            {
                return 1;
            }

            // The generic comparer is passed to the size and sampler comparisons and to the NaN
            // fallback for CFG scale.
            IComparer comparer = LanguagePrimitives.GenericComparer;
            int result = string.CompareOrdinal(_prompt, obj._prompt);
            if (result != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(_negativePrompt, obj._negativePrompt);
            if (result != 0)
            {
                return result;
            }

            // The size's structural CompareTo decides before steps are consulted.
            result = _size.CompareTo((object)obj._size, comparer);
            if (result != 0)
            {
                return result;
            }

            result = _steps.CompareTo(obj._steps);
            if (result != 0)
            {
                return result;
            }

            // Same float ordering as CompareSingle: ordinary values are settled by the three
            // tests, and only a NaN reaches the else branch.
            float cfgScale = _cfgScale;
            float otherCfgScale = obj._cfgScale;
            if (cfgScale < otherCfgScale)
            {
                result = -1;
            }
            else if (cfgScale > otherCfgScale)
            {
                result = 1;
            }
            else if (cfgScale == otherCfgScale)
            {
                result = 0;
            }
            else
            {
                result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, cfgScale, otherCfgScale);
            }
            if (result != 0)
            {
                return result;
            }

            result = _seed.CompareTo(obj._seed);
            if (result != 0)
            {
                return result;
            }

            result = _sampler.CompareTo((object)obj._sampler, comparer);
            if (result != 0)
            {
                return result;
            }

            result = _frameCount.CompareTo(obj._frameCount);
            if (result != 0)
            {
                return result;
            }

            // Frames per second is the final tiebreaker; equal on every field returns 0.
            return _fps.CompareTo(obj._fps);
        }

        /// <summary>
        /// Throws InvalidCastException for a non-TextToVideoParams argument; null reaches the typed
        /// overload and returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((TextToVideoParams)obj);
        }
    }
}
