/*
 * Defines two immutable records: the settings for loading a diffusion model and the parameters of
 * one text-to-image request. Each constructor copies its arguments into readonly fields, and
 * getter-only properties expose them. Both types give full structural semantics: equality and
 * ordering walk the fields in declaration order, hashing walks them in reverse, and the first
 * differing field decides. Each interface has a plain entry point and one that takes an outside
 * comparer. The plain entry points pass F# generic defaults or the type's own rules down to nested
 * option, quantization, size and sampler values. Nothing is written after construction, so an
 * instance's equality, order and hash stay fixed for its lifetime.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Cyvivex.Image;

public static partial class Types
{
    // ─── Configuration ────────────────────────────────────────────────────
    public sealed partial class DiffusionModelConfig : global::System.IEquatable<global::Cyvivex.Image.Types.DiffusionModelConfig>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Image.Types.DiffusionModelConfig>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
        /// <summary>
        /// The constructor stores all seven arguments as given, with no checks. A null modelPath, a
        /// zero or negative threadCount or a null option is kept unchanged, and only the code that
        /// consumes the config gives it meaning. The DynamicDependency attribute tells trimming
        /// tools that keeping this constructor also means keeping every field and property of the
        /// type. The reflection-based "%+A" printing in ToString and F# record reflection both read
        /// those members.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Image.Types.DiffusionModelConfig))]
        public DiffusionModelConfig(string modelPath, FSharpOption<string> vaePath, FSharpOption<string> loraPath, global::Cyvivex.Image.Types.Quantization quantization, int threadCount, bool useFlashAttention, bool gpuEnabled)
        {
            this.modelPath = modelPath;
            this.vaePath = vaePath;
            this.loraPath = loraPath;
            this.quantization = quantization;
            // threadCount is taken unchecked. Its only role inside this type is as the fifth key
            // in comparison and as a raw value mixed into the hash.
            this.threadCount = threadCount;
            this.useFlashAttention = useFlashAttention;
            this.gpuEnabled = gpuEnabled;
        }
        /// <summary>
        /// All backing fields are hidden from the debugger. The variables window then shows each
        /// value once, through its property, instead of twice.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly string modelPath;
        /// <summary>
        /// vaePath is an F# option. At run time None is represented by null and Some wraps a path
        /// string. Equality, comparison and hashing treat None as a real value, not as a missing
        /// one.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly FSharpOption<string> vaePath;
        /// <summary>
        /// loraPath follows the same option rules as vaePath and is compared and hashed right after
        /// it.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly FSharpOption<string> loraPath;
        /// <summary>
        /// quantization is compared, equated and hashed through its own structural overloads that
        /// take a comparer. Its ordering therefore decides the fourth step of CompareTo.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::Cyvivex.Image.Types.Quantization quantization;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly int threadCount;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly bool useFlashAttention;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly bool gpuEnabled;
        /// <summary>
        /// CompilationMapping with Field and an index marks this property as record field 0. F#
        /// reflection, such as FSharpType.GetRecordFields, orders fields by these indices, so they
        /// must stay 0 to 6 in constructor order.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public string ModelPath
        {
            // DebuggerNonUserCode lets the debugger step over this one-line getter when stepping
            // into property reads.
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.modelPath;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public FSharpOption<string> VaePath
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.vaePath;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public FSharpOption<string> LoraPath
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.loraPath;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public global::Cyvivex.Image.Types.Quantization Quantization
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.quantization;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
        public int ThreadCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.threadCount;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
        public bool UseFlashAttention
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.useFlashAttention;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
        public bool GpuEnabled
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.gpuEnabled;
            }
        }
        /// <summary>
        /// Renders the record through F# structured "%+A" formatting, which lists each field by
        /// name along with nested option and quantization values. A new format object is built and
        /// invoked on every call.
        /// </summary>
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Image.Types.DiffusionModelConfig, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Image.Types.DiffusionModelConfig, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Image.Types.DiffusionModelConfig>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Orders two configs lexicographically, in the order modelPath, vaePath, loraPath,
        /// quantization, threadCount, useFlashAttention, gpuEnabled. The first non-zero result is
        /// returned at once and later fields are never read. A null argument sorts before this
        /// instance, giving 1. The guard on this gives 0 for two nulls and -1 for null against
        /// non-null, which keeps the order antisymmetric.
        /// </summary>
        public int CompareTo(global::Cyvivex.Image.Types.DiffusionModelConfig obj)
        {
            if ((object)this != null)
            {
                if ((object)obj != null)
                {
                    int num;
                    // Ordinal comparison works on UTF-16 code units and ignores culture and any
                    // comparer. A null path sorts before every non-null path, and "Model" sorts
                    // before "model" because 'M' is below 'm'.
                    num = global::System.String.CompareOrdinal(this.modelPath, obj.modelPath);
                    if (num < 0)
                        return num;
                    else
                        if (num > 0)
                        return num;
                    int num1;
                    // Compares the options with F# generic comparison under the default
                    // GenericComparer. None sorts before any Some, and two Some values compare
                    // their strings. For example, vaePath None against Some "x" returns a negative
                    // value, so loraPath is never examined.
                    num1 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this.vaePath, obj.vaePath);
                    if (num1 < 0)
                        return num1;
                    else
                        if (num1 > 0)
                        return num1;
                    int num2;
                    num2 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this.loraPath, obj.loraPath);
                    if (num2 < 0)
                        return num2;
                    else
                        if (num2 > 0)
                        return num2;
                    int num3;
                    // Delegates to quantization's own structural comparison, passing F#'s default
                    // GenericComparer.
                    num3 = this.quantization.CompareTo((object)obj.quantization, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
                    if (num3 < 0)
                        return num3;
                    else
                        if (num3 > 0)
                        return num3;
                    // Uses explicit < and > instead of subtracting, so a pair such as int.MinValue
                    // against 1 cannot overflow into the wrong sign. The result is always -1, 0 or
                    // 1, so the checked cast to int below can never throw. For example, 4 threads
                    // against 8 gives -1.
                    long num4;
                    var leftThreadCount = this.threadCount;
                    var rightThreadCount = obj.threadCount;
                    num4 = leftThreadCount < rightThreadCount ? -1 : leftThreadCount > rightThreadCount ? 1 : 0;
                    if (num4 < 0)
                        return checked((int)num4);
                    else
                        if (num4 > 0)
                        return checked((int)num4);
                    // Maps each boolean to 0 or 1 and subtracts, so false orders before true. For
                    // example, useFlashAttention false against true gives 0 - 1 = -1, and the
                    // result never leaves -1 to 1.
                    long num5;
                    var leftFlashAttention = this.useFlashAttention;
                    var rightFlashAttention = obj.useFlashAttention;
                    num5 = (leftFlashAttention ? 1 : 0) - (rightFlashAttention ? 1 : 0);
                    if (num5 < 0)
                        return checked((int)num5);
                    else
                        if (num5 > 0)
                        return checked((int)num5);
                    // gpuEnabled is the last tie-breaker. Reaching return 0 means all seven fields
                    // compared equal under these rules.
                    long num6;
                    var leftGpuEnabled = this.gpuEnabled;
                    var rightGpuEnabled = obj.gpuEnabled;
                    num6 = (leftGpuEnabled ? 1 : 0) - (rightGpuEnabled ? 1 : 0);
                    if (num6 < 0)
                        return checked((int)num6);
                    else
                        if (num6 > 0)
                        return checked((int)num6);
                    return 0;
                }
                else
                    return 1;
            }
            else
                if ((object)obj != null)
                return -1;
            else
                return 0;
        }
        /// <summary>
        /// The non-generic IComparable entry casts directly. An object of another type throws
        /// InvalidCastException, while null casts cleanly and gets 1 from the typed overload.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((global::Cyvivex.Image.Types.DiffusionModelConfig)obj);
        }
        /// <summary>
        /// This IStructuralComparable overload has the same field order and null rules as the typed
        /// CompareTo. The difference is that the caller's comparer, not F#'s default, reaches both
        /// options and quantization, so a custom comparer can reorder those nested values.
        /// modelPath still uses ordinal order, and the integer and boolean fields still use numeric
        /// order, whatever comp is.
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp)
        {
            // The cast runs before any null check. A null obj becomes a null other and returns 1,
            // and an object of another type throws here before any field is read.
            var other = (global::Cyvivex.Image.Types.DiffusionModelConfig)obj;
            if ((object)this != null)
            {
                if ((object)other != null)
                {
                    int num;
                    num = global::System.String.CompareOrdinal(this.modelPath, other.modelPath);
                    if (num < 0)
                        return num;
                    else
                        if (num > 0)
                        return num;
                    int num1;
                    num1 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.vaePath, other.vaePath);
                    if (num1 < 0)
                        return num1;
                    else
                        if (num1 > 0)
                        return num1;
                    int num2;
                    num2 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.loraPath, other.loraPath);
                    if (num2 < 0)
                        return num2;
                    else
                        if (num2 > 0)
                        return num2;
                    int num3;
                    num3 = this.quantization.CompareTo((object)other.quantization, comp);
                    if (num3 < 0)
                        return num3;
                    else
                        if (num3 > 0)
                        return num3;
                    long num4;
                    var leftThreadCount = this.threadCount;
                    var rightThreadCount = other.threadCount;
                    num4 = leftThreadCount < rightThreadCount ? -1 : leftThreadCount > rightThreadCount ? 1 : 0;
                    if (num4 < 0)
                        return checked((int)num4);
                    else
                        if (num4 > 0)
                        return checked((int)num4);
                    long num5;
                    var leftFlashAttention = this.useFlashAttention;
                    var rightFlashAttention = other.useFlashAttention;
                    num5 = (leftFlashAttention ? 1 : 0) - (rightFlashAttention ? 1 : 0);
                    if (num5 < 0)
                        return checked((int)num5);
                    else
                        if (num5 > 0)
                        return checked((int)num5);
                    long num6;
                    var leftGpuEnabled = this.gpuEnabled;
                    var rightGpuEnabled = other.gpuEnabled;
                    num6 = (leftGpuEnabled ? 1 : 0) - (rightGpuEnabled ? 1 : 0);
                    if (num6 < 0)
                        return checked((int)num6);
                    else
                        if (num6 > 0)
                        return checked((int)num6);
                    return 0;
                }
                else
                    return 1;
            }
            else
                if ((object)other != null)
                return -1;
            else
                return 0;
        }
        /// <summary>
        /// Folds all seven fields into one int, from the last declared (gpuEnabled) to the first
        /// (modelPath). Each step computes hash = -1640531527 + (fieldHash + (hash &lt;&lt; 6) +
        /// (hash &gt;&gt; 2)), so a value's effect depends on its position. For example, the first
        /// step with hash 0 and gpuEnabled true gives -1640531527 + (1 + 0 + 0) = -1640531526. The
        /// same seven fields that Equals checks take part here.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            // A null this hashes to 0, matching the null branches of the equality methods.
            if ((object)this != null)
            {
                var hash = 0;
                // The boolean flags and threadCount go in as raw values (flags as 0 or 1), not
                // through a separate hash call.
                hash = -1640531527 + ((this.gpuEnabled ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((this.useFlashAttention ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (this.threadCount + ((hash << 6) + (hash >> 2)));
                // quantization supplies its own structural hash, using the same comparer that was
                // passed in.
                hash = -1640531527 + (this.quantization.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                // Both options are hashed through F# generic hashing with comp. Whatever that
                // gives for None and for each Some path is what gets mixed in.
                hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.loraPath) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.vaePath) + ((hash << 6) + (hash >> 2)));
                // modelPath is hashed with String.GetHashCode, ignoring comp, and a null path adds
                // 0. On .NET Core and later, string hashes change from process to process, so this
                // hash must not be stored or compared across runs.
                hash = -1640531527 + ((this.modelPath != null ? this.modelPath.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            else
                return 0;
        }
        /// <summary>
        /// The parameterless override delegates to the comparer overload with F#'s
        /// GenericEqualityComparer. Dictionaries and hash sets therefore get the same structural
        /// hash as F# code.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Compares fields in declaration order and returns false at the first mismatch. Strings
        /// use ordinal String.Equals and ignore comp, while both options and quantization receive
        /// comp. A null argument gives false, and the this-is-null branch gives true only when both
        /// sides are null.
        /// </summary>
        public bool Equals(global::Cyvivex.Image.Types.DiffusionModelConfig obj, global::System.Collections.IEqualityComparer comp)
        {
            if ((object)this != null)
            {
                if ((object)obj != null)
                {
                    if (global::System.String.Equals(this.modelPath, obj.modelPath))
                    {
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.vaePath, obj.vaePath))
                        {
                            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.loraPath, obj.loraPath))
                            {
                                if (this.quantization.Equals(obj.quantization, comp))
                                {
                                    if (this.threadCount == obj.threadCount)
                                    {
                                        if (this.useFlashAttention == obj.useFlashAttention)
                                        {
                                            return this.gpuEnabled == obj.gpuEnabled;
                                        }
                                        else
                                            return false;
                                    }
                                    else
                                        return false;
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return (object)obj == null;
        }
        /// <summary>
        /// This non-generic structural entry returns false for null or for an object of another
        /// type, instead of throwing as CompareTo(object) does.
        /// </summary>
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            var other = obj as global::Cyvivex.Image.Types.DiffusionModelConfig;
            if ((object)other != null)
                return this.Equals(other, comp);
            else
                return false;
        }
        /// <summary>
        /// The IEquatable overload takes no comparer. Options go through F#'s
        /// GenericEqualityERIntrinsic and quantization through its own Equals. Otherwise it keeps
        /// the same field order and null rules as the comparer overload.
        /// </summary>
        public bool Equals(global::Cyvivex.Image.Types.DiffusionModelConfig obj)
        {
            if ((object)this != null)
            {
                if ((object)obj != null)
                {
                    if (global::System.String.Equals(this.modelPath, obj.modelPath))
                    {
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.vaePath, obj.vaePath))
                        {
                            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.loraPath, obj.loraPath))
                            {
                                if (this.quantization.Equals(obj.quantization))
                                {
                                    if (this.threadCount == obj.threadCount)
                                    {
                                        if (this.useFlashAttention == obj.useFlashAttention)
                                        {
                                            return this.gpuEnabled == obj.gpuEnabled;
                                        }
                                        else
                                            return false;
                                    }
                                    else
                                        return false;
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return (object)obj == null;
        }
        /// <summary>
        /// Routes object.Equals to the typed overload. Null or a foreign type yields false, so
        /// mixed-type collections never see an exception from here.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            var other = obj as global::Cyvivex.Image.Types.DiffusionModelConfig;
            if ((object)other != null)
                return this.Equals(other);
            else
                return false;
        }
    }
    /// <summary>
    /// An immutable record of one text-to-image request: prompts, size, step count, cfgScale, seed,
    /// sampler, clipSkip and batchCount. Serializable marks it for serializers that honour that
    /// attribute, and the RecordType mapping lets F# reflection treat it as a record. It follows
    /// the same equality, comparison and hashing pattern as DiffusionModelConfig, plus extra
    /// handling for its float field.
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class TextToImageParams : global::System.IEquatable<global::Cyvivex.Image.Types.TextToImageParams>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Image.Types.TextToImageParams>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
        /// <summary>
        /// The constructor keeps all nine arguments exactly as given. Null or empty prompts, zero
        /// steps and negative seed, clipSkip or batchCount values are not rejected.
        /// DynamicDependency keeps every field and property alive under trimming, for the
        /// reflection used by ToString.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Image.Types.TextToImageParams))]
        public TextToImageParams(string prompt, string negativePrompt, global::Cyvivex.Image.Types.ImageSize size, int steps, float cfgScale, long seed, global::Cyvivex.Image.Types.Sampler sampler, int clipSkip, int batchCount)
        {
            this.prompt = prompt;
            this.negativePrompt = negativePrompt;
            this.size = size;
            this.steps = steps;
            this.cfgScale = cfgScale;
            this.seed = seed;
            this.sampler = sampler;
            this.clipSkip = clipSkip;
            this.batchCount = batchCount;
        }
        /// <summary>
        /// prompt is compared ordinally, equated with ordinal String.Equals and hashed with
        /// String.GetHashCode. A null prompt is allowed and sorts before any text.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly string prompt;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly string negativePrompt;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::Cyvivex.Image.Types.ImageSize size;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly int steps;
        /// <summary>
        /// cfgScale is a float, so it can hold NaN. CompareTo and the two Equals overloads treat
        /// NaN differently; each is described where it is handled.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly float cfgScale;
        /// <summary>
        /// seed is a 64-bit value. Comparison never subtracts two seeds, so the full long range
        /// orders correctly.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly long seed;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::Cyvivex.Image.Types.Sampler sampler;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly int clipSkip;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly int batchCount;
        /// <summary>
        /// The record field indices 0 to 8 follow constructor order, and F# reflection relies on
        /// that order.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public string Prompt
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.prompt;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public string NegativePrompt
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.negativePrompt;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public global::Cyvivex.Image.Types.ImageSize Size
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.size;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public int Steps
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.steps;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
        public float CfgScale
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.cfgScale;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
        public long Seed
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.seed;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
        public global::Cyvivex.Image.Types.Sampler Sampler
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.sampler;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
        public int ClipSkip
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.clipSkip;
            }
        }
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
        public int BatchCount
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this.batchCount;
            }
        }
        /// <summary>
        /// Builds a "%+A" structured rendering of all nine fields on each call. That rendering
        /// includes the full prompt texts.
        /// </summary>
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Image.Types.TextToImageParams, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Image.Types.TextToImageParams, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Image.Types.TextToImageParams>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Orders requests lexicographically: prompt, negativePrompt, size, steps, cfgScale, seed,
        /// sampler, clipSkip, batchCount. For example, two requests with equal prompts and size but
        /// steps 20 against 30 return -1 without reading cfgScale. A null argument returns 1, and
        /// two nulls compare as 0.
        /// </summary>
        public int CompareTo(global::Cyvivex.Image.Types.TextToImageParams obj)
        {
            if ((object)this != null)
            {
                if ((object)obj != null)
                {
                    int num;
                    // Ordinal comparison makes prompt ordering independent of culture. Prompts
                    // that differ only in letter case are ordered by code unit.
                    num = global::System.String.CompareOrdinal(this.prompt, obj.prompt);
                    if (num < 0)
                        return num;
                    else
                        if (num > 0)
                        return num;
                    int num1;
                    num1 = global::System.String.CompareOrdinal(this.negativePrompt, obj.negativePrompt);
                    if (num1 < 0)
                        return num1;
                    else
                        if (num1 > 0)
                        return num1;
                    int num2;
                    // size is ordered by ImageSize's own structural comparison under F#'s default
                    // GenericComparer.
                    num2 = this.size.CompareTo((object)obj.size, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
                    if (num2 < 0)
                        return num2;
                    else
                        if (num2 > 0)
                        return num2;
                    long num3;
                    var leftSteps = this.steps;
                    var rightSteps = obj.steps;
                    num3 = leftSteps < rightSteps ? -1 : leftSteps > rightSteps ? 1 : 0;
                    if (num3 < 0)
                        return checked((int)num3);
                    else
                        if (num3 > 0)
                        return checked((int)num3);
                    long num4;
                    var leftCfgScale = this.cfgScale;
                    var rightCfgScale = obj.cfgScale;
                    // For ordinary floats, the <, > and == tests decide: 7.0 against 7.5 gives -1
                    // and 7.5 against 7.5 gives 0. All three tests are false only when a NaN is
                    // involved. That pair goes to F# generic comparison with GenericComparer, so
                    // NaN ordering follows that library's rules rather than IEEE operators.
                    num4 = leftCfgScale < rightCfgScale ? -1 : leftCfgScale > rightCfgScale ? 1 : leftCfgScale == rightCfgScale ? 0 : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, leftCfgScale, rightCfgScale);
                    if (num4 < 0)
                        return checked((int)num4);
                    else
                        if (num4 > 0)
                        return checked((int)num4);
                    long num6;
                    var leftSeed = this.seed;
                    var rightSeed = obj.seed;
                    // The three-way test avoids subtracting longs. long.MinValue against
                    // long.MaxValue correctly yields -1 instead of an overflowed difference, and
                    // the checked cast below always gets -1, 0 or 1.
                    num6 = leftSeed < rightSeed ? -1 : leftSeed > rightSeed ? 1 : 0;
                    if (num6 < 0)
                        return checked((int)num6);
                    else
                        if (num6 > 0)
                        return checked((int)num6);
                    int num7;
                    // sampler is ordered by its own structural CompareTo with F#'s default
                    // comparer.
                    num7 = this.sampler.CompareTo((object)obj.sampler, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
                    if (num7 < 0)
                        return num7;
                    else
                        if (num7 > 0)
                        return num7;
                    long num8;
                    var leftClipSkip = this.clipSkip;
                    var rightClipSkip = obj.clipSkip;
                    num8 = leftClipSkip < rightClipSkip ? -1 : leftClipSkip > rightClipSkip ? 1 : 0;
                    if (num8 < 0)
                        return checked((int)num8);
                    else
                        if (num8 > 0)
                        return checked((int)num8);
                    long num9;
                    var leftBatchCount = this.batchCount;
                    var rightBatchCount = obj.batchCount;
                    // batchCount is the final tie-breaker. Return 0 below means all nine fields
                    // compared equal.
                    num9 = leftBatchCount < rightBatchCount ? -1 : leftBatchCount > rightBatchCount ? 1 : 0;
                    if (num9 < 0)
                        return checked((int)num9);
                    else
                        if (num9 > 0)
                        return checked((int)num9);
                    return 0;
                }
                else
                    return 1;
            }
            else
                if ((object)obj != null)
                return -1;
            else
                return 0;
        }
        /// <summary>
        /// Casts directly, so a non-request object throws InvalidCastException. Null reaches the
        /// typed overload and gives 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((global::Cyvivex.Image.Types.TextToImageParams)obj);
        }
        /// <summary>
        /// Same order and null rules as the typed CompareTo, but the caller's comparer reaches
        /// size, sampler and the NaN fallback for cfgScale. Strings stay ordinal and the integers
        /// numeric regardless of comp.
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp)
        {
            var other = (global::Cyvivex.Image.Types.TextToImageParams)obj;
            if ((object)this != null)
            {
                if ((object)other != null)
                {
                    int num;
                    num = global::System.String.CompareOrdinal(this.prompt, other.prompt);
                    if (num < 0)
                        return num;
                    else
                        if (num > 0)
                        return num;
                    int num1;
                    num1 = global::System.String.CompareOrdinal(this.negativePrompt, other.negativePrompt);
                    if (num1 < 0)
                        return num1;
                    else
                        if (num1 > 0)
                        return num1;
                    int num2;
                    num2 = this.size.CompareTo((object)other.size, comp);
                    if (num2 < 0)
                        return num2;
                    else
                        if (num2 > 0)
                        return num2;
                    long num3;
                    var leftSteps = this.steps;
                    var rightSteps = other.steps;
                    num3 = leftSteps < rightSteps ? -1 : leftSteps > rightSteps ? 1 : 0;
                    if (num3 < 0)
                        return checked((int)num3);
                    else
                        if (num3 > 0)
                        return checked((int)num3);
                    long num4;
                    var leftCfgScale = this.cfgScale;
                    var rightCfgScale = other.cfgScale;
                    // Here the caller's comparer, not the default one, decides how a NaN cfgScale
                    // orders against another value.
                    num4 = leftCfgScale < rightCfgScale ? -1 : leftCfgScale > rightCfgScale ? 1 : leftCfgScale == rightCfgScale ? 0 : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, leftCfgScale, rightCfgScale);
                    if (num4 < 0)
                        return checked((int)num4);
                    else
                        if (num4 > 0)
                        return checked((int)num4);
                    long num6;
                    var leftSeed = this.seed;
                    var rightSeed = other.seed;
                    num6 = leftSeed < rightSeed ? -1 : leftSeed > rightSeed ? 1 : 0;
                    if (num6 < 0)
                        return checked((int)num6);
                    else
                        if (num6 > 0)
                        return checked((int)num6);
                    int num7;
                    num7 = this.sampler.CompareTo((object)other.sampler, comp);
                    if (num7 < 0)
                        return num7;
                    else
                        if (num7 > 0)
                        return num7;
                    long num8;
                    var leftClipSkip = this.clipSkip;
                    var rightClipSkip = other.clipSkip;
                    num8 = leftClipSkip < rightClipSkip ? -1 : leftClipSkip > rightClipSkip ? 1 : 0;
                    if (num8 < 0)
                        return checked((int)num8);
                    else
                        if (num8 > 0)
                        return checked((int)num8);
                    long num9;
                    var leftBatchCount = this.batchCount;
                    var rightBatchCount = other.batchCount;
                    num9 = leftBatchCount < rightBatchCount ? -1 : leftBatchCount > rightBatchCount ? 1 : 0;
                    if (num9 < 0)
                        return checked((int)num9);
                    else
                        if (num9 > 0)
                        return checked((int)num9);
                    return 0;
                }
                else
                    return 1;
            }
            else
                if ((object)other != null)
                return -1;
            else
                return 0;
        }
        /// <summary>
        /// Mixes the nine fields from batchCount back to prompt with the same step as the config
        /// hash: hash = -1640531527 + (fieldHash + (hash &lt;&lt; 6) + (hash &gt;&gt; 2)). For
        /// example, with hash 0 and batchCount 1, the first step gives -1640531526. Null strings
        /// add 0, and string hashes vary between processes on .NET Core and later, so this value is
        /// not for storage.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            if ((object)this != null)
            {
                var hash = 0;
                hash = -1640531527 + (this.batchCount + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (this.clipSkip + ((hash << 6) + (hash >> 2)));
                // sampler and size supply their own structural hashes with the passed comparer.
                hash = -1640531527 + (this.sampler.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                // long.GetHashCode folds the 64-bit seed into an int. Seeds that differ only in
                // ways that fold to the same int add the same amount here.
                hash = -1640531527 + (this.seed.GetHashCode() + ((hash << 6) + (hash >> 2)));
                // cfgScale is hashed through F# generic hashing with comp, not with
                // float.GetHashCode.
                hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.cfgScale) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (this.steps + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (this.size.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((this.negativePrompt != null ? this.negativePrompt.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((this.prompt != null ? this.prompt.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            else
                return 0;
        }
        /// <summary>
        /// Delegates to the comparer overload with F#'s GenericEqualityComparer, giving hashed
        /// collections the structural hash.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Checks fields in order with early exit. Strings use ordinal String.Equals and size and
        /// sampler receive comp. cfgScale is compared with ==, so under this overload a NaN
        /// cfgScale never equals anything, not even another NaN, while 0.0 and -0.0 compare equal.
        /// </summary>
        public bool Equals(global::Cyvivex.Image.Types.TextToImageParams obj, global::System.Collections.IEqualityComparer comp)
        {
            if ((object)this != null)
            {
                if ((object)obj != null)
                {
                    if (global::System.String.Equals(this.prompt, obj.prompt))
                    {
                        if (global::System.String.Equals(this.negativePrompt, obj.negativePrompt))
                        {
                            if (this.size.Equals(obj.size, comp))
                            {
                                if (this.steps == obj.steps)
                                {
                                    if (this.cfgScale == obj.cfgScale)
                                    {
                                        if (this.seed == obj.seed)
                                        {
                                            if (this.sampler.Equals(obj.sampler, comp))
                                            {
                                                if (this.clipSkip == obj.clipSkip)
                                                {
                                                    return this.batchCount == obj.batchCount;
                                                }
                                                else
                                                    return false;
                                            }
                                            else
                                                return false;
                                        }
                                        else
                                            return false;
                                    }
                                    else
                                        return false;
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return (object)obj == null;
        }
        /// <summary>
        /// Returns false for null or a foreign type, and otherwise uses the comparer-aware typed
        /// overload.
        /// </summary>
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            var other = obj as global::Cyvivex.Image.Types.TextToImageParams;
            if ((object)other != null)
                return this.Equals(other, comp);
            else
                return false;
        }
        /// <summary>
        /// The IEquatable overload differs from the comparer overload in two places: size and
        /// sampler use their plain Equals, and cfgScale treats two NaN values as equal. A request
        /// holding NaN therefore equals itself here but not under Equals with a comparer. All other
        /// fields and null rules match.
        /// </summary>
        public bool Equals(global::Cyvivex.Image.Types.TextToImageParams obj)
        {
            if ((object)this != null)
            {
                if ((object)obj != null)
                {
                    if (global::System.String.Equals(this.prompt, obj.prompt))
                    {
                        if (global::System.String.Equals(this.negativePrompt, obj.negativePrompt))
                        {
                            if (this.size.Equals(obj.size))
                            {
                                if (this.steps == obj.steps)
                                {
                                    var leftCfgScale = this.cfgScale;
                                    var rightCfgScale = obj.cfgScale;
                                    // x != x is true only for NaN, so the second clause accepts
                                    // the case where both sides are NaN. For example, 7.5 and 7.5
                                    // pass, NaN and NaN pass, and NaN and 7.5 fail.
                                    if (leftCfgScale == rightCfgScale || (leftCfgScale != leftCfgScale && rightCfgScale != rightCfgScale))
                                    {
                                        if (this.seed == obj.seed)
                                        {
                                            if (this.sampler.Equals(obj.sampler))
                                            {
                                                if (this.clipSkip == obj.clipSkip)
                                                {
                                                    return this.batchCount == obj.batchCount;
                                                }
                                                else
                                                    return false;
                                            }
                                            else
                                                return false;
                                        }
                                        else
                                            return false;
                                    }
                                    else
                                        return false;
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return (object)obj == null;
        }
        /// <summary>
        /// Routes object.Equals to the typed overload, so framework code calling object.Equals gets
        /// the NaN-equal-to-NaN rule. Null or a foreign type yields false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            var other = obj as global::Cyvivex.Image.Types.TextToImageParams;
            if ((object)other != null)
                return this.Equals(other);
            else
                return false;
        }
    }
}
