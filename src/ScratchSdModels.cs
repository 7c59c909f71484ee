/*
 * Defines, in TorchSharp, the three networks of a latent diffusion pipeline and the records that
 * size them. ClipTextModel turns token ids into per-token context vectors. VaeModel.Encode turns
 * an RGB image into scaled latents, and VaeModel.Decode turns latents back into an image.
 * UnetModel.Forward takes a latent, timesteps and that context and returns a tensor shaped like
 * the latent. SdClipConfig, SdVaeConfig and SdUnetConfig are immutable value records with Sd15
 * presets; every constructor reads one to size its layers, and RegisterComponents turns field
 * names into parameter names. Shared helpers handle attention, the sequence and image layout
 * reshapes, timestep sinusoids and group normalization, and several of them wrap work in dispose
 * scopes to free intermediate tensors early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.Modules;
using static TorchSharp.torch;
using static TorchSharp.torch.nn;
using torch = TorchSharp.torch;
namespace Cyvivex.Image
{
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static partial class ScratchSdModels
  {
    /// <summary>
    ///  SD 1.5 VAE scaling constant:
    ///  encode multiplies the posterior sample by this; decode divides back.
    ///  </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public const float LatentScale = 0.18215f;
    /// <summary>
    /// Multi-head scaled dot-product attention over already projected q [batch, L1, d] and k, v
    /// [batch, L2, d], returning [batch, L1, d]. Heads come from splitting d, so d must be a
    /// multiple of numHeads. Example: 77 text tokens of width 768 with 12 heads gives dh 64, a
    /// scale of 1/8 and scores shaped [1, 12, 77, 77]. The causal mask is built as [L1, L2] and
    /// only makes sense when q and k come from the same sequence.
    /// </summary>
    internal static Tensor attend(int numHeads, Tensor q, Tensor k, Tensor v, bool causalMask)
    {
      // The score matrices are the largest tensors of a step; a scope frees them on return.
      using DisposeScope scope = torch.NewDisposeScope();
      long batch = q.shape[0];
      long L1 = q.shape[1];
      // Lengths come from q and k separately, so one routine serves self- and cross-attention; L2
      // may differ from L1, e.g. 4096 latent tokens attending to 77 text tokens.
      long L2 = k.shape[1];
      long d = q.shape[2];
      // Integer division: if d is not a multiple of numHeads, the element count no longer matches
      // in splitHeads and its reshape fails.
      long dh = d / numHeads;
      Tensor qh = Cyvivex.Image.ScratchSdModels.splitHeads(numHeads, batch, dh, q, L1);
      Tensor kh = Cyvivex.Image.ScratchSdModels.splitHeads(numHeads, batch, dh, k, L2);
      Tensor vh = Cyvivex.Image.ScratchSdModels.splitHeads(numHeads, batch, dh, v, L2);
      // The usual 1/sqrt(dh) factor on the dot products; dh 40 (width 320 with 8 heads) gives
      // about 0.158.
      float scale = 1f / (float)Math.Sqrt((float)dh);
      Tensor scores = (qh.matmul(kh.transpose(-2L, -1L)) * scale);
      Tensor scores2;
      if (causalMask)
      {
        // A matrix of -inf with everything on and below the diagonal zeroed by triu(1); it
        // broadcasts over batch and heads, and softmax turns the -inf entries into zero weights,
        // so token 3 draws only on tokens 0 to 3. It is built on qh's device so the addition does
        // not mix devices.
        scores2 = (scores + torch.full(new long[2]{ L1, L2 }, TorchSharp.ScalarExtensionMethods.ToScalar(float.NegativeInfinity), (ScalarType?)null, qh.device, false, (string[])null).triu(1L));
      }
      else
      {
        scores2 = scores;
      }
      // Softmax over the key axis, so each query's weights sum to one.
      Tensor attn = torch.nn.functional.softmax(scores2, -1L, (ScalarType?)null);
      // [batch, heads, L1, dh] goes back to [batch, L1, heads, dh] and is made contiguous so view
      // can merge the last two axes into d. MoveToOuterDisposeScope keeps only this result alive
      // when the scope frees the scores and other intermediates.
      return torch.matmul(attn, vh).transpose(1L, 2L).contiguous().view(new long[3]{ batch, L1, d }).MoveToOuterDisposeScope();
    }
    /// <summary>
    /// Hash for SdUnetConfig under comp. Each field, starting from the last declared, is folded in
    /// as constant + field + (num &lt;&lt; 6) + (num &gt;&gt; 2), and int arithmetic wraps on
    /// overflow. The list and set fields hash by content through comp, so configs equal under
    /// equalsUnetConfig hash equal.
    /// </summary>
    internal static int hashUnetConfig(IEqualityComparer comp, Cyvivex.Image.ScratchSdModels.SdUnetConfig config, Unit unitVar)
    {
      int num = 0;
      num = -1640531527 + (config.normGroups + ((num << 6) + (num >> 2)));
      num = -1640531527 + (config.latentChannels + ((num << 6) + (num >> 2)));
      num = -1640531527 + (config.contextDim + ((num << 6) + (num >> 2)));
      num = -1640531527 + (config.numHeads + ((num << 6) + (num >> 2)));
      // The set hashes by its contents, so two sets holding the same levels hash the same however
      // they were built.
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpSet<int>>(comp, config.attentionLevels) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (config.numResBlocks + ((num << 6) + (num >> 2)));
      num = -1640531527 + (config.channelMult.GetHashCode(comp) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (config.modelChannels + ((num << 6) + (num >> 2)));
      return num;
    }
    /// <summary>
    /// Builds the broadcast shape for ScratchGroupNorm's weight and bias: channels at axis 1 and 1
    /// everywhere else, e.g. [1, 320, 1, 1] for a 4-D input with 320 channels.
    /// </summary>
    internal static long groupNormShapeDim(Cyvivex.Image.ScratchSdModels.ScratchGroupNorm norm, int i)
    {
      if (i == 1)
      {
        return norm.channels;
      }
      return 1L;
    }
    /// <summary>
    /// [batch, L, heads * dh] to [batch, heads, L, dh], the layout attend's transpose(1, 2) undoes.
    /// </summary>
    internal static Tensor splitHeads(int numHeads, long batch, long dh, Tensor x, long L)
    {
      // x must hold exactly batch * L * numHeads * dh elements; the transpose returns a strided
      // view, which matmul in attend accepts as is.
      return x.reshape(new long[4]{ batch, L, numHeads, dh }).transpose(1L, 2L);
    }
    /// <summary>
    /// [batch, ch, H, W] to [batch, H * W, ch]: one token per spatial position, row by row.
    /// </summary>
    internal static Tensor flattenSpatial(long batch, long ch, long H, long W, Tensor x)
    {
      // Merges H and W, then moves channels last: a 64x64 map with 320 channels becomes 4096
      // tokens of width 320. Callers undo it with transpose(1, 2) followed by a view or reshape
      // back to [batch, ch, H, W].
      return x.reshape(new long[3]{ batch, ch, H * W }).transpose(1L, 2L);
    }
    /// <summary>
    /// Sinusoidal timestep embedding (ldm timestep_embedding, max period 10000): for [batch]
    /// timesteps, [batch, dim] holding cos of every frequency first, then sin.
    /// </summary>
    internal static Tensor timestepEmbedding(Tensor timesteps, int dim)
    {
      // Integer half: an odd dim yields only dim - 1 output columns. For dim 320 there are 160
      // frequencies.
      long half = dim / 2;
      // freqs[i] = exp(-ln(10000) * i / half), falling from 1 at i = 0 to 10000^(-159/160) at i =
      // 159 when half is 160; created on the timesteps' device so the product below stays on one
      // device.
      Tensor freqs = torch.exp(torch.arange(0L, half, 1L, ScalarType.Float32, timesteps.device, false) * (float)(-Math.Log(10000.0) / half));
      // Outer product of [batch, 1] and [1, half]: args[b, i] = t_b * freqs[i]. Timesteps are cast
      // to float first, so integer step tensors work; for t = 500, column 0 of args holds 500.
      Tensor args = timesteps.to_type(ScalarType.Float32).unsqueeze(1L) * freqs.unsqueeze(0L);
      // Concatenated on the last axis, so column i and column i + half share one frequency.
      return torch.cat(new Tensor[2]{ torch.cos(args), torch.sin(args) }, -1L);
    }
    /// <summary>
    /// The fields after vocabSize, in declaration order; the first non-zero comparison wins.
    /// </summary>
    internal static int compareClipConfigFields(Cyvivex.Image.ScratchSdModels.SdClipConfig @this, Cyvivex.Image.ScratchSdModels.SdClipConfig obj, IComparer unused)
    {
      // Two boolean tests give exactly -1, 0 or 1 rather than a difference of the two values.
      int num = ((@this.maxTokens > obj.maxTokens) ? 1 : 0) - ((@this.maxTokens < obj.maxTokens) ? 1 : 0);
      if (num != 0)
      {
        return num;
      }
      num = ((@this.embedDim > obj.embedDim) ? 1 : 0) - ((@this.embedDim < obj.embedDim) ? 1 : 0);
      if (num != 0)
      {
        return num;
      }
      num = ((@this.numLayers > obj.numLayers) ? 1 : 0) - ((@this.numLayers < obj.numLayers) ? 1 : 0);
      if (num != 0)
      {
        return num;
      }
      // numHeads is compared last, so configs that differ only there order by it: 12 against 16
      // gives -1.
      return ((@this.numHeads > obj.numHeads) ? 1 : 0) - ((@this.numHeads < obj.numHeads) ? 1 : 0);
    }
    /// <summary>
    /// All fields are ints, so the structural order is the plain one.
    /// </summary>
    internal static int compareClipConfigFieldsStructural(Cyvivex.Image.ScratchSdModels.SdClipConfig @this, Cyvivex.Image.ScratchSdModels.SdClipConfig obj, IComparer unused)
    {
      return Cyvivex.Image.ScratchSdModels.compareClipConfigFields(@this, obj, unused);
    }
    internal static int compareVaeConfigFields(Cyvivex.Image.ScratchSdModels.SdVaeConfig @this, Cyvivex.Image.ScratchSdModels.SdVaeConfig obj, IComparer unused)
    {
      // Runs the structural comparison with the F# generic comparer, so channelMult is ordered
      // element by element as ints.
      return Cyvivex.Image.ScratchSdModels.compareVaeConfigFieldsStructural(LanguagePrimitives.GenericComparer, @this, obj, unused);
    }
    /// <summary>
    /// The fields after baseChannels, in declaration order. channelMult compares element by element
    /// through comp, and a shorter list that is a prefix of the other sorts first.
    /// </summary>
    internal static int compareVaeConfigFieldsStructural(IComparer comp, Cyvivex.Image.ScratchSdModels.SdVaeConfig @this, Cyvivex.Image.ScratchSdModels.SdVaeConfig obj, IComparer unused)
    {
      // Compared first among the remaining fields: [1, 2, 4] against [1, 2, 4, 4] gives -1 as a
      // prefix, while [1, 4] against [1, 2, 4, 4] gives 1 at the second element before length
      // matters.
      int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<int>>(comp, @this.channelMult, obj.channelMult);
      if (num != 0)
      {
        return num;
      }
      // Only reached when both channelMult lists are equal.
      num = ((@this.numResBlocks > obj.numResBlocks) ? 1 : 0) - ((@this.numResBlocks < obj.numResBlocks) ? 1 : 0);
      if (num != 0)
      {
        return num;
      }
      num = ((@this.latentChannels > obj.latentChannels) ? 1 : 0) - ((@this.latentChannels < obj.latentChannels) ? 1 : 0);
      if (num != 0)
      {
        return num;
      }
      return ((@this.normGroups > obj.normGroups) ? 1 : 0) - ((@this.normGroups < obj.normGroups) ? 1 : 0);
    }
    internal static int compareUnetConfig(Cyvivex.Image.ScratchSdModels.SdUnetConfig @this, Cyvivex.Image.ScratchSdModels.SdUnetConfig obj, IComparer unused)
    {
      // Runs the structural comparison with the F# generic comparer for the list and set fields.
      return Cyvivex.Image.ScratchSdModels.compareUnetConfigStructural(LanguagePrimitives.GenericComparer, @this, obj, unused);
    }
    /// <summary>
    /// All eight fields in declaration order; list and set fields compare through comp.
    /// </summary>
    internal static int compareUnetConfigStructural(IComparer comp, Cyvivex.Image.ScratchSdModels.SdUnetConfig @this, Cyvivex.Image.ScratchSdModels.SdUnetConfig obj, IComparer unused)
    {
      // Unlike the other two records, whose CompareTo checks the first field itself, every
      // UnetConfig field including the first is compared here.
      int num = ((@this.modelChannels > obj.modelChannels) ? 1 : 0) - ((@this.modelChannels < obj.modelChannels) ? 1 : 0);
      if (num != 0)
      {
        return num;
      }
      num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<int>>(comp, @this.channelMult, obj.channelMult);
      if (num != 0)
      {
        return num;
      }
      num = ((@this.numResBlocks > obj.numResBlocks) ? 1 : 0) - ((@this.numResBlocks < obj.numResBlocks) ? 1 : 0);
      if (num != 0)
      {
        return num;
      }
      // Sets are ordered by their contents, so the order their elements were added in never
      // matters.
      num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpSet<int>>(comp, @this.attentionLevels, obj.attentionLevels);
      if (num != 0)
      {
        return num;
      }
      num = ((@this.numHeads > obj.numHeads) ? 1 : 0) - ((@this.numHeads < obj.numHeads) ? 1 : 0);
      if (num != 0)
      {
        return num;
      }
      num = ((@this.contextDim > obj.contextDim) ? 1 : 0) - ((@this.contextDim < obj.contextDim) ? 1 : 0);
      if (num != 0)
      {
        return num;
      }
      num = ((@this.latentChannels > obj.latentChannels) ? 1 : 0) - ((@this.latentChannels < obj.latentChannels) ? 1 : 0);
      if (num != 0)
      {
        return num;
      }
      return ((@this.normGroups > obj.normGroups) ? 1 : 0) - ((@this.normGroups < obj.normGroups) ? 1 : 0);
    }
    /// <summary>
    /// All eight fields; list and set fields compare by content through comp. A null obj is
    /// unequal.
    /// </summary>
    internal static bool equalsUnetConfig(Cyvivex.Image.ScratchSdModels.SdUnetConfig @this, Cyvivex.Image.ScratchSdModels.SdUnetConfig obj, IEqualityComparer comp, Unit unitVar)
    {
      // Short-circuits left to right: the ints are checked between the list and set tests, and
      // channelMult uses the F# list's structural Equals with comp while attentionLevels uses
      // generic equality with comp.
      if (obj != null && @this.modelChannels == obj.modelChannels && @this.channelMult.Equals((object)obj.channelMult, comp) && @this.numResBlocks == obj.numResBlocks && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpSet<int>>(comp, @this.attentionLevels, obj.attentionLevels) && @this.numHeads == obj.numHeads && @this.contextDim == obj.contextDim && @this.latentChannels == obj.latentChannels)
      {
        return @this.normGroups == obj.normGroups;
      }
      return false;
    }
    /// <summary>
    /// Immutable record of text-encoder sizes. Equality, hashing and ordering all use the five
    /// fields by value; ordering checks vocabSize first, then the rest in declaration order through
    /// compareClipConfigFields. Each read of Sd15 builds a fresh instance.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class SdClipConfig : IEquatable<Cyvivex.Image.ScratchSdModels.SdClipConfig>, IStructuralEquatable, IComparable<Cyvivex.Image.ScratchSdModels.SdClipConfig>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Set only by the constructor; the module classes read these fields directly, outsiders
      /// through the properties.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int vocabSize;
      /// <summary>
      /// Upper bound on tokens per sequence: the position embedding table has exactly this many
      /// rows.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int maxTokens;
      /// <summary>
      /// Width of every token vector through the text encoder; must be a multiple of numHeads for
      /// attend.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int embedDim;
      /// <summary>
      /// Number of ClipEncoderLayer instances that ClipEncoder builds and runs in order.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int numLayers;
      /// <summary>
      /// Heads per attention layer; 768 / 12 gives 64 per head in Sd15.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int numHeads;
      /// <summary>
      /// The CompilationMapping index records each property's position in the record for F#
      /// reflection, which the %+A printing in ToString relies on.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public int VocabSize
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.vocabSize;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public int MaxTokens
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.maxTokens;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public int EmbedDim
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.embedDim;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public int NumLayers
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.numLayers;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
      public int NumHeads
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.numHeads;
        }
      }
      /// <summary>
      /// DynamicDependency keeps all fields and properties of the type when trimming, since
      /// reflection-based F# operations reach them.
      /// </summary>
      [global::System.Diagnostics.CodeAnalysis.DynamicDependency((global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties), typeof (Cyvivex.Image.ScratchSdModels.SdClipConfig))]
      public SdClipConfig(int vocabSize, int maxTokens, int embedDim, int numLayers, int numHeads)
      {
        this.vocabSize = vocabSize;
        this.maxTokens = maxTokens;
        this.embedDim = embedDim;
        this.numLayers = numLayers;
        this.numHeads = numHeads;
      }
      public override string ToString()
      {
        // Formats with F#'s %+A structured printer, which lists each field by name.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Cyvivex.Image.ScratchSdModels.SdClipConfig, string>>(new PrintfFormat<FSharpFunc<Cyvivex.Image.ScratchSdModels.SdClipConfig, string>, Unit, string, string, Cyvivex.Image.ScratchSdModels.SdClipConfig>("%+A")).Invoke(this);
      }
      /// <summary>
      /// Orders null below any instance. Otherwise vocabSize decides first and
      /// compareClipConfigFields takes the other four in order, e.g. equal vocabSize and maxTokens
      /// with embedDim 768 against 1024 gives -1.
      /// </summary>
      public int CompareTo(Cyvivex.Image.ScratchSdModels.SdClipConfig obj)
      {
        if (this == null)
        {
          int result;
          if (obj == null)
          {
            result = 0;
            return result;
          }
          result = -1;
          return result;
        }
        if (obj == null)
        {
          return 1;
        }
        int num;
        int leftVocabSize = this.vocabSize;
        int rightVocabSize = obj.vocabSize;
        num = ((leftVocabSize > rightVocabSize) ? 1 : 0) - ((leftVocabSize < rightVocabSize) ? 1 : 0);
        if (num < 0)
        {
          return num;
        }
        if (num > 0)
        {
          return num;
        }
        return Cyvivex.Image.ScratchSdModels.compareClipConfigFields(this, obj, null);
      }
      public int CompareTo(object obj)
      {
        // The cast throws InvalidCastException for an object of another type; a null obj becomes a
        // null SdClipConfig and compares as greater, giving 1.
        return this.CompareTo((Cyvivex.Image.ScratchSdModels.SdClipConfig)obj);
      }
      public int CompareTo(object obj, IComparer comp)
      {
        // Casts before the null checks, so a non-SdClipConfig obj throws here; a null obj still
        // gives 1 below.
        Cyvivex.Image.ScratchSdModels.SdClipConfig sdClipConfig = (Cyvivex.Image.ScratchSdModels.SdClipConfig)obj;
        if (this == null)
        {
          int result;
          if (obj == null)
          {
            result = 0;
            return result;
          }
          result = -1;
          return result;
        }
        if (sdClipConfig == null)
        {
          return 1;
        }
        int num;
        int leftVocabSize = this.vocabSize;
        int rightVocabSize = sdClipConfig.vocabSize;
        num = ((leftVocabSize > rightVocabSize) ? 1 : 0) - ((leftVocabSize < rightVocabSize) ? 1 : 0);
        if (num < 0)
        {
          return num;
        }
        if (num > 0)
        {
          return num;
        }
        return Cyvivex.Image.ScratchSdModels.compareClipConfigFieldsStructural(this, sdClipConfig, null);
      }
      /// <summary>
      /// Folds the five ints with the same constant-plus-shift step as hashUnetConfig, numHeads
      /// first and vocabSize last, so equal records hash equal.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        int num = 0;
        num = -1640531527 + (this.numHeads + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.numLayers + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.embedDim + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.maxTokens + ((num << 6) + (num >> 2)));
        return -1640531527 + (this.vocabSize + ((num << 6) + (num >> 2)));
      }
      public sealed override int GetHashCode()
      {
        // Routes through the structural overload with the F# generic equality comparer, so both
        // hash entry points give the same value.
        return ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// True only when all five ints match; a null obj is unequal.
      /// </summary>
      public bool Equals(Cyvivex.Image.ScratchSdModels.SdClipConfig obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null && this.vocabSize == obj.vocabSize && this.maxTokens == obj.maxTokens && this.embedDim == obj.embedDim && this.numLayers == obj.numLayers)
          {
            return this.numHeads == obj.numHeads;
          }
          return false;
        }
        return obj == null;
      }
      public bool Equals(object obj, IEqualityComparer comp)
      {
        // An object of another type, or null, is unequal; the as cast yields null instead of
        // throwing.
        Cyvivex.Image.ScratchSdModels.SdClipConfig other = obj as Cyvivex.Image.ScratchSdModels.SdClipConfig;
        if (other != null)
        {
          return this.Equals(other, comp);
        }
        return false;
      }
      public static Cyvivex.Image.ScratchSdModels.SdClipConfig Sd15
      {
        get
        {
          // Takes the token limit from the tokenizer's ClipMaxTokens, so the position table always
          // has as many rows as the tokenizer's limit.
          return new Cyvivex.Image.ScratchSdModels.SdClipConfig(49408, Cyvivex.Image.ScratchSdTokenizer.ClipMaxTokens, 768, 12, 12);
        }
      }
      /// <summary>
      /// Same five-field test as the comparer overload; used by IEquatable and by Equals(object).
      /// </summary>
      public bool Equals(Cyvivex.Image.ScratchSdModels.SdClipConfig obj)
      {
        if (this != null)
        {
          if (obj != null && this.vocabSize == obj.vocabSize && this.maxTokens == obj.maxTokens && this.embedDim == obj.embedDim && this.numLayers == obj.numLayers)
          {
            return this.numHeads == obj.numHeads;
          }
          return false;
        }
        return obj == null;
      }
      public sealed override bool Equals(object obj)
      {
        Cyvivex.Image.ScratchSdModels.SdClipConfig sdClipConfig = obj as Cyvivex.Image.ScratchSdModels.SdClipConfig;
        if (sdClipConfig != null)
        {
          return this.Equals(sdClipConfig);
        }
        return false;
      }
    }
    /// <summary>
    /// Immutable record of autoencoder sizes. channelMult holds one multiplier of baseChannels per
    /// resolution level, so its length sets the number of levels and the number of halvings (length
    /// - 1). Equality and hashing treat channelMult by content; ordering checks baseChannels first,
    /// then the other fields through compareVaeConfigFieldsStructural.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class SdVaeConfig : IEquatable<Cyvivex.Image.ScratchSdModels.SdVaeConfig>, IStructuralEquatable, IComparable<Cyvivex.Image.ScratchSdModels.SdVaeConfig>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Width after conv_in and the unit channelMult scales: 128 with [1, 2, 4, 4] gives level
      /// widths 128, 256, 512 and 512.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int baseChannels;
      /// <summary>
      /// Needs at least one element: encoder and decoder index the last level as length - 1.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal FSharpList<int> channelMult;
      /// <summary>
      /// Res blocks per encoder level; each decoder level gets one more.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int numResBlocks;
      /// <summary>
      /// Latent channels; the encoder emits twice this many, mean followed by log-variance.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int latentChannels;
      /// <summary>
      /// Group count for every ScratchGroupNorm here; each normalized width must be a multiple of
      /// it, e.g. 128 / 32 gives 4 channels per group.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int normGroups;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public int BaseChannels
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.baseChannels;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public FSharpList<int> ChannelMult
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.channelMult;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public int NumResBlocks
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.numResBlocks;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public int LatentChannels
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.latentChannels;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
      public int NormGroups
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.normGroups;
        }
      }
      [global::System.Diagnostics.CodeAnalysis.DynamicDependency((global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties), typeof (Cyvivex.Image.ScratchSdModels.SdVaeConfig))]
      public SdVaeConfig(int baseChannels, FSharpList<int> channelMult, int numResBlocks, int latentChannels, int normGroups)
      {
        this.baseChannels = baseChannels;
        this.channelMult = channelMult;
        this.numResBlocks = numResBlocks;
        this.latentChannels = latentChannels;
        this.normGroups = normGroups;
      }
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Cyvivex.Image.ScratchSdModels.SdVaeConfig, string>>(new PrintfFormat<FSharpFunc<Cyvivex.Image.ScratchSdModels.SdVaeConfig, string>, Unit, string, string, Cyvivex.Image.ScratchSdModels.SdVaeConfig>("%+A")).Invoke(this);
      }
      /// <summary>
      /// Null sorts first; otherwise baseChannels decides, then channelMult, numResBlocks,
      /// latentChannels and normGroups.
      /// </summary>
      public int CompareTo(Cyvivex.Image.ScratchSdModels.SdVaeConfig obj)
      {
        if (this == null)
        {
          int result;
          if (obj == null)
          {
            result = 0;
            return result;
          }
          result = -1;
          return result;
        }
        if (obj == null)
        {
          return 1;
        }
        int num;
        int leftBaseChannels = this.baseChannels;
        int rightBaseChannels = obj.baseChannels;
        num = ((leftBaseChannels > rightBaseChannels) ? 1 : 0) - ((leftBaseChannels < rightBaseChannels) ? 1 : 0);
        if (num < 0)
        {
          return num;
        }
        if (num > 0)
        {
          return num;
        }
        return Cyvivex.Image.ScratchSdModels.compareVaeConfigFields(this, obj, null);
      }
      public int CompareTo(object obj)
      {
        return this.CompareTo((Cyvivex.Image.ScratchSdModels.SdVaeConfig)obj);
      }
      /// <summary>
      /// The caller's comp reaches the channelMult comparison; the plain CompareTo uses the F#
      /// generic comparer instead.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        Cyvivex.Image.ScratchSdModels.SdVaeConfig sdVaeConfig = (Cyvivex.Image.ScratchSdModels.SdVaeConfig)obj;
        if (this == null)
        {
          int result;
          if (obj == null)
          {
            result = 0;
            return result;
          }
          result = -1;
          return result;
        }
        if (sdVaeConfig == null)
        {
          return 1;
        }
        int num;
        int leftBaseChannels = this.baseChannels;
        int rightBaseChannels = sdVaeConfig.baseChannels;
        num = ((leftBaseChannels > rightBaseChannels) ? 1 : 0) - ((leftBaseChannels < rightBaseChannels) ? 1 : 0);
        if (num < 0)
        {
          return num;
        }
        if (num > 0)
        {
          return num;
        }
        return Cyvivex.Image.ScratchSdModels.compareVaeConfigFieldsStructural(comp, this, sdVaeConfig, null);
      }
      /// <summary>
      /// Same folding step as the other records, normGroups first and baseChannels last;
      /// channelMult adds its structural hash under comp, so equal lists in different instances
      /// hash equal.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        int num = 0;
        num = -1640531527 + (this.normGroups + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.latentChannels + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.numResBlocks + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.channelMult.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        return -1640531527 + (this.baseChannels + ((num << 6) + (num >> 2)));
      }
      public sealed override int GetHashCode()
      {
        return ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// channelMult is compared with the list's structural Equals under comp; a null obj is
      /// unequal.
      /// </summary>
      public bool Equals(Cyvivex.Image.ScratchSdModels.SdVaeConfig obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null && this.baseChannels == obj.baseChannels && this.channelMult.Equals((object)obj.channelMult, comp) && this.numResBlocks == obj.numResBlocks && this.latentChannels == obj.latentChannels)
          {
            return this.normGroups == obj.normGroups;
          }
          return false;
        }
        return obj == null;
      }
      public bool Equals(object obj, IEqualityComparer comp)
      {
        Cyvivex.Image.ScratchSdModels.SdVaeConfig other = obj as Cyvivex.Image.ScratchSdModels.SdVaeConfig;
        if (other != null)
        {
          return this.Equals(other, comp);
        }
        return false;
      }
      public static Cyvivex.Image.ScratchSdModels.SdVaeConfig Sd15
      {
        get
        {
          // Four levels of widths 128, 256, 512 and 512, two res blocks per encoder level, 4
          // latent channels and 32 groups; a new list and record on every read.
          return new Cyvivex.Image.ScratchSdModels.SdVaeConfig(128, FSharpList<int>.Cons(1, FSharpList<int>.Cons(2, FSharpList<int>.Cons(4, FSharpList<int>.Cons(4, FSharpList<int>.Empty)))), 2, 4, 32);
        }
      }
      public bool Equals(Cyvivex.Image.ScratchSdModels.SdVaeConfig obj)
      {
        if (this != null)
        {
          // F# equality on the list compares elements by value, not by reference.
          if (obj != null && this.baseChannels == obj.baseChannels && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<int>>(this.channelMult, obj.channelMult) && this.numResBlocks == obj.numResBlocks && this.latentChannels == obj.latentChannels)
          {
            return this.normGroups == obj.normGroups;
          }
          return false;
        }
        return obj == null;
      }
      public sealed override bool Equals(object obj)
      {
        Cyvivex.Image.ScratchSdModels.SdVaeConfig sdVaeConfig = obj as Cyvivex.Image.ScratchSdModels.SdVaeConfig;
        if (sdVaeConfig != null)
        {
          return this.Equals(sdVaeConfig);
        }
        return false;
      }
    }
    /// <summary>
    /// Immutable record of denoiser sizes. channelMult scales modelChannels per level,
    /// attentionLevels names the 0-based levels that get SpatialTransformer blocks, and the context
    /// passed to UnetModel.Forward must have contextDim as its last axis because the
    /// cross-attention key and value projections read that width. Equality, hashing and ordering
    /// use all eight fields, with the list and set by content.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class SdUnetConfig : IEquatable<Cyvivex.Image.ScratchSdModels.SdUnetConfig>, IStructuralEquatable, IComparable<Cyvivex.Image.ScratchSdModels.SdUnetConfig>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Base width; the time embedding is four times it, 1280 for 320.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int modelChannels;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal FSharpList<int> channelMult;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int numResBlocks;
      /// <summary>
      /// A level missing from the set gets res blocks only, on both the input and the output side.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal FSharpSet<int> attentionLevels;
      /// <summary>
      /// Heads in every transformer; each attended width must be a multiple of it, e.g. 320 / 8 =
      /// 40 per head.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int numHeads;
      /// <summary>
      /// Width of the context tokens that feed the cross-attention keys and values.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int contextDim;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int latentChannels;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int normGroups;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public int ModelChannels
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.modelChannels;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public FSharpList<int> ChannelMult
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.channelMult;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public int NumResBlocks
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.numResBlocks;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public FSharpSet<int> AttentionLevels
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.attentionLevels;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
      public int NumHeads
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.numHeads;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
      public int ContextDim
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.contextDim;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
      public int LatentChannels
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.latentChannels;
        }
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
      public int NormGroups
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.normGroups;
        }
      }
      [global::System.Diagnostics.CodeAnalysis.DynamicDependency((global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties), typeof (Cyvivex.Image.ScratchSdModels.SdUnetConfig))]
      public SdUnetConfig(int modelChannels, FSharpList<int> channelMult, int numResBlocks, FSharpSet<int> attentionLevels, int numHeads, int contextDim, int latentChannels, int normGroups)
      {
        this.modelChannels = modelChannels;
        this.channelMult = channelMult;
        this.numResBlocks = numResBlocks;
        this.attentionLevels = attentionLevels;
        this.numHeads = numHeads;
        this.contextDim = contextDim;
        this.latentChannels = latentChannels;
        this.normGroups = normGroups;
      }
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Cyvivex.Image.ScratchSdModels.SdUnetConfig, string>>(new PrintfFormat<FSharpFunc<Cyvivex.Image.ScratchSdModels.SdUnetConfig, string>, Unit, string, string, Cyvivex.Image.ScratchSdModels.SdUnetConfig>("%+A")).Invoke(this);
      }
      /// <summary>
      /// Null sorts first; otherwise all eight fields go to compareUnetConfig in declaration order.
      /// </summary>
      public int CompareTo(Cyvivex.Image.ScratchSdModels.SdUnetConfig obj)
      {
        if (this == null)
        {
          int result;
          if (obj == null)
          {
            result = 0;
            return result;
          }
          result = -1;
          return result;
        }
        if (obj == null)
        {
          return 1;
        }
        return Cyvivex.Image.ScratchSdModels.compareUnetConfig(this, obj, null);
      }
      public int CompareTo(object obj)
      {
        return this.CompareTo((Cyvivex.Image.ScratchSdModels.SdUnetConfig)obj);
      }
      public int CompareTo(object obj, IComparer comp)
      {
        Cyvivex.Image.ScratchSdModels.SdUnetConfig sdUnetConfig = (Cyvivex.Image.ScratchSdModels.SdUnetConfig)obj;
        if (this == null)
        {
          int result;
          if (obj == null)
          {
            result = 0;
            return result;
          }
          result = -1;
          return result;
        }
        if (sdUnetConfig == null)
        {
          return 1;
        }
        return Cyvivex.Image.ScratchSdModels.compareUnetConfigStructural(comp, this, sdUnetConfig, null);
      }
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        // A null this gives 0 above; otherwise hashUnetConfig folds all eight fields with comp.
        return Cyvivex.Image.ScratchSdModels.hashUnetConfig(comp, this, null);
      }
      public sealed override int GetHashCode()
      {
        return ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      public bool Equals(Cyvivex.Image.ScratchSdModels.SdUnetConfig obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          // The eight-field test lives in equalsUnetConfig, which also treats a null obj as
          // unequal.
          return Cyvivex.Image.ScratchSdModels.equalsUnetConfig(this, obj, comp, null);
        }
        return obj == null;
      }
      public bool Equals(object obj, IEqualityComparer comp)
      {
        Cyvivex.Image.ScratchSdModels.SdUnetConfig other = obj as Cyvivex.Image.ScratchSdModels.SdUnetConfig;
        if (other != null)
        {
          return this.Equals(other, comp);
        }
        return false;
      }
      public static Cyvivex.Image.ScratchSdModels.SdUnetConfig Sd15
      {
        get
        {
          // Four levels of widths 320, 640, 1280 and 1280 with attention at levels 0, 1 and 2, two
          // res blocks per level, 8 heads, 768-wide context, 4 latent channels and 32 groups.
          return new Cyvivex.Image.ScratchSdModels.SdUnetConfig(320, FSharpList<int>.Cons(1, FSharpList<int>.Cons(2, FSharpList<int>.Cons(4, FSharpList<int>.Cons(4, FSharpList<int>.Empty)))), 2, new FSharpSet<int>(FSharpList<int>.Cons(0, FSharpList<int>.Cons(1, FSharpList<int>.Cons(2, FSharpList<int>.Empty)))), 8, 768, 4, 32);
        }
      }
      public bool Equals(Cyvivex.Image.ScratchSdModels.SdUnetConfig obj)
      {
        if (this != null)
        {
          // F# equality compares the list and the set by content and the ints directly.
          if (obj != null && this.modelChannels == obj.modelChannels && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<int>>(this.channelMult, obj.channelMult) && this.numResBlocks == obj.numResBlocks && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpSet<int>>(this.attentionLevels, obj.attentionLevels) && this.numHeads == obj.numHeads && this.contextDim == obj.contextDim && this.latentChannels == obj.latentChannels)
          {
            return this.normGroups == obj.normGroups;
          }
          return false;
        }
        return obj == null;
      }
      public sealed override bool Equals(object obj)
      {
        Cyvivex.Image.ScratchSdModels.SdUnetConfig sdUnetConfig = obj as Cyvivex.Image.ScratchSdModels.SdUnetConfig;
        if (sdUnetConfig != null)
        {
          return this.Equals(sdUnetConfig);
        }
        return false;
      }
    }
    /// <summary>
    /// Group normalization written with plain tensor ops. Channels are split into numGroups runs of
    /// adjacent channels; each run is normalized to zero mean and unit variance over its channels
    /// and all positions, then scaled and shifted per channel. channels must be a multiple of
    /// numGroups and equal x's axis 1.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ScratchGroupNorm : Module<Tensor, Tensor>
    {
      internal long numGroups;
      internal long channels;
      internal double eps;
      /// <summary>
      /// Per-channel scale, starting at ones, with bias starting at zeros, so before loading the
      /// module only normalizes.
      /// </summary>
      internal Parameter weight;
      internal Parameter bias;
      /// <summary>
      /// Set last in the constructor; every forward checks it before touching the other fields.
      /// </summary>
      internal int initialized;
      public ScratchGroupNorm(long numGroups, long channels, double eps) : base("ScratchGroupNorm")
      {
        this.numGroups = numGroups;
        this.channels = channels;
        this.eps = eps;
        // Created on the default device; as registered parameters they move along when the module
        // is moved.
        this.weight = torch.nn.Parameter(torch.ones(channels, (ScalarType?)null, (Device)null, false), true);
        this.bias = torch.nn.Parameter(torch.zeros(channels, (ScalarType?)null, (Device)null, false), true);
        // Registers weight and bias under those field names, so they appear as weight and bias in
        // the module's state.
        this.RegisterComponents();
        this.initialized = 1;
      }
      public override Tensor forward(Tensor x)
      {
        // Guards against a call made before the constructor finished; FailInit raises an error
        // instead of running on half-set fields.
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        using DisposeScope scope = torch.NewDisposeScope();
        long[] shape = x.shape;
        long batch = shape[0];
        // [batch, C, H, W] becomes [batch, groups, C / groups * H * W]; a group's channels are
        // adjacent, so each row is one group. With 320 channels, 32 groups and a 64x64 input, each
        // row has 10 * 4096 = 40960 values.
        Tensor grouped = x.reshape(new long[3]{ batch, numGroups, -1L });
        Tensor mean = grouped.mean(new long[1]{ 2L }, true, (ScalarType?)null);
        Tensor xc = (grouped - mean);
        // Biased variance: the mean of squared deviations, dividing by the count rather than count
        // - 1.
        Tensor variance = xc.pow(TorchSharp.ScalarExtensionMethods.ToScalar(2f)).mean(new long[1]{ 2L }, true, (ScalarType?)null);
        // eps inside the square root keeps a constant group from dividing by zero; the VAE norms
        // pass 1e-6 and the U-Net res blocks 1e-5.
        Tensor xn = (xc / (variance + eps).sqrt());
        // Restores the caller's shape before the per-channel scale and shift.
        Tensor normalized = xn.reshape(shape);
        long[] wb;
        int N = shape.Length;
        // Works for any rank, yielding [1, channels, 1, 1] for a 4-D map and [1, channels] for a
        // 2-D input.
        long[] array = new long[N];
        int n = 0;
        while (n < array.Length)
        {
          array[n] = Cyvivex.Image.ScratchSdModels.groupNormShapeDim(this, n);
          n = n + 1;
        }
        wb = array;
        // Only the result leaves the scope; grouped, mean, xc and the others are freed here.
        return (normalized * ((Tensor)weight).reshape(wb) + ((Tensor)bias).reshape(wb)).MoveToOuterDisposeScope();
      }
    }
    // ===== CLIP-L text encoder (SD 1.5 prompt conditioning) =====
    // Token embedding lookup; encoder layers with
    // causal-masked self-attention; final layer is hidden_states
    // (not pooled_output) for SD 1.5's CLIP-L. Output shape:
    // [batch, 77, 768].
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClipEncoderLayer : Module
    {
      /// <summary>
      /// Pre-norm transformer layer on [batch, tokens, embedDim]: add attention over layer_norm1 of
      /// the input, then add the MLP over layer_norm2 of that sum. The shape never changes.
      /// </summary>
      internal LayerNorm layer_norm1;
      internal LayerNorm layer_norm2;
      internal Cyvivex.Image.ScratchSdModels.ClipAttention self_attn;
      internal Cyvivex.Image.ScratchSdModels.ClipMlp mlp;
      internal int initialized;
      public ClipEncoderLayer(Cyvivex.Image.ScratchSdModels.SdClipConfig config) : base("ClipEncoderLayer")
      {
        // The field names layer_norm1, self_attn, layer_norm2 and mlp become segments of the
        // parameter names when RegisterComponents runs.
        this.layer_norm1 = torch.nn.LayerNorm((long)config.embedDim, 1E-05, true, true, (Device)null, (ScalarType?)null);
        this.self_attn = new Cyvivex.Image.ScratchSdModels.ClipAttention(config);
        this.layer_norm2 = torch.nn.LayerNorm((long)config.embedDim, 1E-05, true, true, (Device)null, (ScalarType?)null);
        this.mlp = new Cyvivex.Image.ScratchSdModels.ClipMlp(config);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // Residual around attention: the unnormalized x is added back, and the norm applies only
        // to the attention branch.
        Tensor attn = x + self_attn.Forward(layer_norm1.forward(x));
        return attn + mlp.Forward(layer_norm2.forward(attn));
      }
    }
    /// <summary>
    /// Causal self-attention: q, k and v are separate linear projections of the same x, attend
    /// masks so token i draws only on tokens 0 to i, and out_proj mixes the heads back to embedDim.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClipAttention : Module
    {
      internal Cyvivex.Image.ScratchSdModels.SdClipConfig config;
      internal Linear q_proj;
      internal Linear k_proj;
      internal Linear v_proj;
      internal Linear out_proj;
      internal int initialized;
      public ClipAttention(Cyvivex.Image.ScratchSdModels.SdClipConfig config) : base("ClipAttention")
      {
        this.config = config;
        this.q_proj = torch.nn.Linear((long)config.embedDim, (long)config.embedDim, true, (Device)null, (ScalarType?)null);
        this.k_proj = torch.nn.Linear((long)config.embedDim, (long)config.embedDim, true, (Device)null, (ScalarType?)null);
        this.v_proj = torch.nn.Linear((long)config.embedDim, (long)config.embedDim, true, (Device)null, (ScalarType?)null);
        this.out_proj = torch.nn.Linear((long)config.embedDim, (long)config.embedDim, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor q = q_proj.forward(x);
        Tensor k = k_proj.forward(x);
        Tensor v = v_proj.forward(x);
        // true requests the causal mask, which fits here because q and k come from the same x and
        // so have equal lengths.
        return out_proj.forward(Cyvivex.Image.ScratchSdModels.attend(config.numHeads, q, k, v, true));
      }
    }
    /// <summary>
    /// Two-layer MLP that widens to four times embedDim and uses the approximation x *
    /// sigmoid(1.702 x) between the layers.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClipMlp : Module
    {
      internal Linear fc1;
      internal Linear fc2;
      internal int initialized;
      /// <summary>
      /// Hidden width is 4 * embedDim (3072 for Sd15).
      /// </summary>
      public ClipMlp(Cyvivex.Image.ScratchSdModels.SdClipConfig config) : base("ClipMlp")
      {
        this.fc1 = torch.nn.Linear((long)config.embedDim, (long)(4 * config.embedDim), true, (Device)null, (ScalarType?)null);
        this.fc2 = torch.nn.Linear((long)(4 * config.embedDim), (long)config.embedDim, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor preAct = fc1.forward(x);
        // The activation gives about 0.846 at 1, since sigmoid(1.702) ≈ 0.846, and exactly 0 at 0;
        // the product stays 4 * embedDim wide until fc2.
        return fc2.forward(preAct * torch.sigmoid(preAct * 1.702f));
      }
    }
    /// <summary>
    /// Token lookup plus a learned position vector for each index; token ids must lie in [0,
    /// vocabSize) and the length may not exceed maxTokens, or the embedding lookups fail.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClipEmbeddings : Module
    {
      internal Embedding token_embedding;
      internal Embedding position_embedding;
      internal int initialized;
      public ClipEmbeddings(Cyvivex.Image.ScratchSdModels.SdClipConfig config) : base("ClipEmbeddings")
      {
        this.token_embedding = torch.nn.Embedding((long)config.vocabSize, (long)config.embedDim, (long?)null, (double?)null, 2.0, false, false, (Device)null, (ScalarType?)null);
        this.position_embedding = torch.nn.Embedding((long)config.maxTokens, (long)config.embedDim, (long?)null, (double?)null, 2.0, false, false, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor tokens)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // Sequence length from axis 1 of the [batch, length] token ids.
        Scalar length = tokens.shape[1];
        Tensor positionIds = torch.arange(length, (ScalarType?)null, tokens.device, false);
        // [batch, length, embedDim] plus [length, embedDim]: the position rows broadcast over the
        // batch.
        return token_embedding.forward(tokens) + position_embedding.forward(positionIds);
      }
    }
    /// <summary>
    /// Embeddings, then every encoder layer in order, then one final LayerNorm; the hidden state of
    /// every token is returned, with no pooling.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClipTextModelInner : Module
    {
      internal Cyvivex.Image.ScratchSdModels.ClipEmbeddings embeddings;
      internal Cyvivex.Image.ScratchSdModels.ClipEncoder encoder;
      internal LayerNorm final_layer_norm;
      internal int initialized;
      public ClipTextModelInner(Cyvivex.Image.ScratchSdModels.SdClipConfig config) : base("ClipTextModelInner")
      {
        this.embeddings = new Cyvivex.Image.ScratchSdModels.ClipEmbeddings(config);
        this.encoder = new Cyvivex.Image.ScratchSdModels.ClipEncoder(config);
        this.final_layer_norm = torch.nn.LayerNorm((long)config.embedDim, 1E-05, true, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor tokens)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor h = encoder.Forward(embeddings.Forward(tokens));
        return final_layer_norm.forward(h);
      }
    }
    /// <summary>
    /// Outer wrapper whose only child field is text_model, so that name prefixes every parameter
    /// beneath it.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClipTextModel : Module
    {
      internal Cyvivex.Image.ScratchSdModels.SdClipConfig config;
      internal Cyvivex.Image.ScratchSdModels.ClipTextModelInner text_model;
      internal int initialized;
      public ClipTextModel(Cyvivex.Image.ScratchSdModels.SdClipConfig config) : base("ClipTextModel")
      {
        this.config = config;
        this.text_model = new Cyvivex.Image.ScratchSdModels.ClipTextModelInner(config);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor tokens)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        return text_model.Forward(tokens);
      }
      /// <summary>
      /// Returns the same record the constructor received, after the initialization guard.
      /// </summary>
      public Cyvivex.Image.ScratchSdModels.SdClipConfig Config
      {
        get
        {
          if (initialized < 1)
          {
            global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
          }
          return config;
        }
      }
    }
    // ===== VAE encoder + decoder (SD 1.5 latent-diffusion bridge) =====
    // Decoder: [1, 4, 64, 64] -> [1, 3, 512, 512] via
    // post_quant_conv + a mid block with self-attention + the
    // upsample levels. Encoder output after quant_conv holds
    // mean ++ logvar concatenated along the channel axis; Encode
    // samples mean + std * noise and multiplies by LatentScale.
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeResBlock : Module
    {
      /// <summary>
      /// Residual block with no time input: norm, SiLU and 3x3 conv, twice, added to a shortcut of
      /// x. Padding 1 keeps the spatial size, while the width goes from inCh to outCh.
      /// </summary>
      internal Cyvivex.Image.ScratchSdModels.ScratchGroupNorm norm1;
      internal Conv2d conv1;
      internal Cyvivex.Image.ScratchSdModels.ScratchGroupNorm norm2;
      internal Conv2d conv2;
      internal torch.nn.Module<Tensor, Tensor> nin_shortcut;
      internal int initialized;
      /// <summary>
      /// nin_shortcut is a 1x1 conv only when the width changes; otherwise it is an identity with no
      /// parameters, as in the checkpoint.
      /// </summary>
      public VaeResBlock(Cyvivex.Image.ScratchSdModels.SdVaeConfig config, int inCh, int outCh) : base("VaeResBlock")
      {
        this.norm1 = new Cyvivex.Image.ScratchSdModels.ScratchGroupNorm((long)config.normGroups, (long)inCh, 1E-06);
        this.conv1 = torch.nn.Conv2d((long)inCh, (long)outCh, 3L, 1L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.norm2 = new Cyvivex.Image.ScratchSdModels.ScratchGroupNorm((long)config.normGroups, (long)outCh, 1E-06);
        this.conv2 = torch.nn.Conv2d((long)outCh, (long)outCh, 3L, 1L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        if (inCh == outCh)
        {
          this.nin_shortcut = torch.nn.Identity();
        }
        else
        {
          this.nin_shortcut = torch.nn.Conv2d((long)inCh, (long)outCh, 1L, 1L, 0L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        }
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor conv1_out = conv1.forward(torch.nn.functional.silu(norm1.forward(x), false));
        // The shortcut takes the original x, so both terms of the sum are outCh wide.
        return nin_shortcut.forward(x) + conv2.forward(torch.nn.functional.silu(norm2.forward(conv1_out), false));
      }
    }
    /// <summary>
    /// Single-head self-attention over all H * W positions, with 1x1 convs for q, k, v and the
    /// output, added back to x. Cost grows with (H * W)^2: at 64x64 the score matrix is 4096 by
    /// 4096 per image.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeAttnBlock : Module
    {
      internal Cyvivex.Image.ScratchSdModels.ScratchGroupNorm norm;
      internal Conv2d q;
      internal Conv2d k;
      internal Conv2d v;
      internal Conv2d proj_out;
      internal int initialized;
      public VaeAttnBlock(Cyvivex.Image.ScratchSdModels.SdVaeConfig config, int ch) : base("VaeAttnBlock")
      {
        this.norm = new Cyvivex.Image.ScratchSdModels.ScratchGroupNorm((long)config.normGroups, (long)ch, 1E-06);
        this.q = torch.nn.Conv2d((long)ch, (long)ch, 1L, 1L, 0L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.k = torch.nn.Conv2d((long)ch, (long)ch, 1L, 1L, 0L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.v = torch.nn.Conv2d((long)ch, (long)ch, 1L, 1L, 0L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.proj_out = torch.nn.Conv2d((long)ch, (long)ch, 1L, 1L, 0L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        long batch = x.shape[0];
        long ch = x.shape[1];
        long H = x.shape[2];
        long W = x.shape[3];
        Tensor h = norm.forward(x);
        Tensor qh = Cyvivex.Image.ScratchSdModels.flattenSpatial(batch, ch, H, W, q.forward(h));
        Tensor kh = Cyvivex.Image.ScratchSdModels.flattenSpatial(batch, ch, H, W, k.forward(h));
        Tensor vh = Cyvivex.Image.ScratchSdModels.flattenSpatial(batch, ch, H, W, v.forward(h));
        // One head, so dh equals ch and the score scale is 1/sqrt(ch), e.g. 1/sqrt(512).
        Tensor attn = Cyvivex.Image.ScratchSdModels.attend(1, qh, kh, vh, false);
        Tensor attnT = attn.transpose(1L, 2L);
        // The transpose gives [batch, ch, H * W]; view then splits only the last axis into H and
        // W.
        Tensor attn2D = attnT.view(new long[4]{ batch, ch, H, W });
        Tensor projected = proj_out.forward(attn2D);
        return x + projected;
      }
    }
    /// <summary>
    /// Res block, attention, res block, all at one width and resolution; used between the levels in
    /// both encoder and decoder.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeMid : Module
    {
      internal Cyvivex.Image.ScratchSdModels.VaeResBlock block_1;
      internal Cyvivex.Image.ScratchSdModels.VaeAttnBlock attn_1;
      internal Cyvivex.Image.ScratchSdModels.VaeResBlock block_2;
      internal int initialized;
      public VaeMid(Cyvivex.Image.ScratchSdModels.SdVaeConfig config, int ch) : base("VaeMid")
      {
        this.block_1 = new Cyvivex.Image.ScratchSdModels.VaeResBlock(config, ch, ch);
        this.attn_1 = new Cyvivex.Image.ScratchSdModels.VaeAttnBlock(config, ch);
        this.block_2 = new Cyvivex.Image.ScratchSdModels.VaeResBlock(config, ch, ch);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        return block_2.Forward(attn_1.Forward(block_1.Forward(x)));
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeDownsample : Module
    {
      internal Conv2d conv;
      internal int initialized;
      /// <summary>
      /// Stride 2 with no padding of its own: Forward pads right and bottom, so 65x65 becomes 32x32.
      /// </summary>
      public VaeDownsample(int ch) : base("VaeDownsample")
      {
        this.conv = torch.nn.Conv2d((long)ch, (long)ch, 3L, 2L, 0L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // pad lists (left, right, top, bottom) for the last two axes: one zero column on the right
        // and one zero row at the bottom. 64x64 becomes 65x65, and the 3x3 stride-2 conv gives (65
        // - 3) / 2 + 1 = 32.
        return conv.forward(torch.nn.functional.pad(x, new long[4]{ 0L, 1L, 0L, 1L }, PaddingModes.Constant, 0.0));
      }
    }
    /// <summary>
    /// Doubles height and width by nearest-neighbour copying, then a padded 3x3 conv keeps the new
    /// size: 64x64 becomes 128x128.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeUpsample : Module
    {
      internal Conv2d conv;
      internal int initialized;
      public VaeUpsample(int ch) : base("VaeUpsample")
      {
        this.conv = torch.nn.Conv2d((long)ch, (long)ch, 3L, 1L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        return conv.forward(torch.nn.functional.interpolate(x, (long[])null, new double[2]{ 2.0, 2.0 }, InterpolationMode.Nearest, (bool?)null, false));
      }
    }
    /// <summary>
    /// Maps an RGB image [batch, 3, H, W] to [batch, 2 * latentChannels, H / 2^(levels - 1), W /
    /// 2^(levels - 1)]; with the Sd15 record a 512x512 image becomes 8 channels at 64x64.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeEncoder : Module
    {
      internal Cyvivex.Image.ScratchSdModels.SdVaeConfig config;
      internal int[] mult;
      internal Conv2d conv_in;
      internal ModuleList<Cyvivex.Image.ScratchSdModels.VaeDownLevel> down;
      internal Cyvivex.Image.ScratchSdModels.VaeMid mid;
      internal Cyvivex.Image.ScratchSdModels.ScratchGroupNorm norm_out;
      internal Conv2d conv_out;
      internal int initialized;
      /// <summary>
      /// Level i takes the previous level's width (baseChannels at level 0) to chAt(i); every level
      /// but the last halves the resolution. conv_out gives mean ++ logvar, 2 * latentChannels.
      /// </summary>
      public VaeEncoder(Cyvivex.Image.ScratchSdModels.SdVaeConfig config) : base("VaeEncoder")
      {
        this.config = config;
        // channelMult copied into an array so chAt can index it by level.
        this.mult = ListModule.ToArray<int>(config.channelMult);
        int numLevels = this.mult.Length;
        this.conv_in = torch.nn.Conv2d(3L, (long)config.baseChannels, 3L, 1L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        Cyvivex.Image.ScratchSdModels.VaeDownLevel[] levels = new Cyvivex.Image.ScratchSdModels.VaeDownLevel[numLevels];
        for (int level = 0; level < numLevels; level++)
        {
          // Sd15 widths: level 0 goes 128 to 128, level 1 128 to 256, level 2 256 to 512 and level
          // 3 512 to 512; only level 3 lacks a downsample.
          int inCh = (level == 0) ? config.baseChannels : this.chAt(level - 1);
          levels[level] = new Cyvivex.Image.ScratchSdModels.VaeDownLevel(config, inCh, this.chAt(level), level != numLevels - 1);
        }
        // The ModuleList names the levels by index, so parameters appear under down.0, down.1 and
        // so on.
        this.down = new ModuleList<Cyvivex.Image.ScratchSdModels.VaeDownLevel>(levels);
        this.mid = new Cyvivex.Image.ScratchSdModels.VaeMid(config, this.chAt(numLevels - 1));
        this.norm_out = new Cyvivex.Image.ScratchSdModels.ScratchGroupNorm((long)config.normGroups, (long)this.chAt(numLevels - 1), 1E-06);
        this.conv_out = torch.nn.Conv2d((long)this.chAt(numLevels - 1), (long)(2 * config.latentChannels), 3L, 1L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor h = conv_in.forward(x);
        // Levels run from 0 upward, halving the size after each one but the last: 512, 256, 128,
        // then 64 twice.
        for (int level = 0; level < down.Count; level++)
        {
          h = down[level].Forward(h);
        }
        h = mid.Forward(h);
        // Final norm and SiLU before conv_out; quant_conv is applied afterwards by
        // VaeModel.Encode, not here.
        return conv_out.forward(torch.nn.functional.silu(norm_out.forward(h), false));
      }
      /// <summary>
      /// Width of a level, baseChannels times its multiplier; level must lie in [0, mult.Length).
      /// </summary>
      internal int chAt(int level)
      {
        return config.baseChannels * mult[level];
      }
    }
    /// <summary>
    /// Maps a latent [batch, latentChannels, h, w] to RGB [batch, 3, h * 2^(levels - 1), w *
    /// 2^(levels - 1)]; 64x64 becomes 512x512 with the Sd15 record.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeDecoder : Module
    {
      internal Cyvivex.Image.ScratchSdModels.SdVaeConfig config;
      internal int[] mult;
      internal int numLevels;
      internal Conv2d conv_in;
      internal Cyvivex.Image.ScratchSdModels.VaeMid mid;
      internal ModuleList<Cyvivex.Image.ScratchSdModels.VaeUpLevel> up;
      internal Cyvivex.Image.ScratchSdModels.ScratchGroupNorm norm_out;
      internal Conv2d conv_out;
      internal int initialized;
      /// <summary>
      /// Mirrors the encoder: conv_in lifts the latent to the last level's width; up[i] takes the
      /// width of level i + 1 (or the last level's) to chAt(i) and doubles the size unless i is 0.
      /// </summary>
      public VaeDecoder(Cyvivex.Image.ScratchSdModels.SdVaeConfig config) : base("VaeDecoder")
      {
        this.config = config;
        this.mult = ListModule.ToArray<int>(config.channelMult);
        this.numLevels = this.mult.Length;
        int top = this.chAt(this.numLevels - 1);
        this.conv_in = torch.nn.Conv2d((long)config.latentChannels, (long)top, 3L, 1L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.mid = new Cyvivex.Image.ScratchSdModels.VaeMid(config, top);
        Cyvivex.Image.ScratchSdModels.VaeUpLevel[] levels = new Cyvivex.Image.ScratchSdModels.VaeUpLevel[this.numLevels];
        for (int level = 0; level < this.numLevels; level++)
        {
          // Sd15: up[3] goes 512 to 512, up[2] 512 to 512, up[1] 512 to 256 and up[0] 256 to 128;
          // only up[0] has no upsample.
          int inCh = (level == this.numLevels - 1) ? top : this.chAt(level + 1);
          levels[level] = new Cyvivex.Image.ScratchSdModels.VaeUpLevel(config, inCh, this.chAt(level), level != 0);
        }
        // Stored in level order, so parameter names follow the level index even though Forward
        // walks them from the top down.
        this.up = new ModuleList<Cyvivex.Image.ScratchSdModels.VaeUpLevel>(levels);
        this.norm_out = new Cyvivex.Image.ScratchSdModels.ScratchGroupNorm((long)config.normGroups, (long)this.chAt(0), 1E-06);
        this.conv_out = torch.nn.Conv2d((long)this.chAt(0), 3L, 3L, 1L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor z)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor h = mid.Forward(conv_in.forward(z));
        // Walks from the coarsest level to level 0: up[3] takes 64 to 128, up[2] to 256, up[1] to
        // 512, and up[0] keeps 512.
        for (int level = numLevels - 1; level >= 0; level--)
        {
          h = up[level].Forward(h);
        }
        return conv_out.forward(torch.nn.functional.silu(norm_out.forward(h), false));
      }
      internal int chAt(int level)
      {
        return config.baseChannels * mult[level];
      }
    }
    /// <summary>
    /// Pairs encoder and decoder with the 1x1 quant_conv and post_quant_conv and the LatentScale
    /// factor; Encode returns latents multiplied by it and Decode divides them out again.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeModel : Module
    {
      internal Cyvivex.Image.ScratchSdModels.SdVaeConfig config;
      internal Cyvivex.Image.ScratchSdModels.VaeEncoder encoder;
      internal Cyvivex.Image.ScratchSdModels.VaeDecoder decoder;
      internal Conv2d quant_conv;
      internal Conv2d post_quant_conv;
      internal int initialized;
      public VaeModel(Cyvivex.Image.ScratchSdModels.SdVaeConfig config) : base("VaeModel")
      {
        this.config = config;
        this.encoder = new Cyvivex.Image.ScratchSdModels.VaeEncoder(config);
        this.decoder = new Cyvivex.Image.ScratchSdModels.VaeDecoder(config);
        this.quant_conv = torch.nn.Conv2d((long)(2 * config.latentChannels), (long)(2 * config.latentChannels), 1L, 1L, 0L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.post_quant_conv = torch.nn.Conv2d((long)config.latentChannels, (long)config.latentChannels, 1L, 1L, 0L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      /// <summary>
      /// x is [batch, 3, H, W]; noise must match the latent shape, [batch, latentChannels, H / 8, W
      /// / 8] with the Sd15 record, since it multiplies std elementwise. Zero noise returns the
      /// scaled mean.
      /// </summary>
      public Tensor Encode(Tensor x, Tensor noise)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor moments = quant_conv.forward(encoder.Forward(x));
        // chunk(2, 1) halves axis 1: the first latentChannels channels are the mean, the rest the
        // log-variance.
        Tensor[] halves = moments.chunk(2L, 1L);
        Tensor mean = halves[0];
        Tensor logvar = halves[1];
        // Clamping to [-30, 20] bounds std between exp(-15) and exp(10) before the exponential.
        Tensor clampedLogvar = logvar.clamp(TorchSharp.ScalarExtensionMethods.ToScalar(-30f), TorchSharp.ScalarExtensionMethods.ToScalar(20f));
        // std = exp(logvar / 2); a log-variance of 0 gives std 1.
        Tensor std = torch.exp(clampedLogvar * 0.5f);
        // The sample is scaled by LatentScale: a raw value of 5.49 becomes about 1.0.
        return (mean + std * noise) * Cyvivex.Image.ScratchSdModels.LatentScale;
      }
      public Tensor Decode(Tensor z)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // Division happens first, undoing Encode's scaling, so post_quant_conv sees unscaled
        // latents.
        Tensor scaled = z / Cyvivex.Image.ScratchSdModels.LatentScale;
        return decoder.Forward(post_quant_conv.forward(scaled));
      }
      public Cyvivex.Image.ScratchSdModels.SdVaeConfig Config
      {
        get
        {
          if (initialized < 1)
          {
            global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
          }
          return config;
        }
      }
    }
    // ===== SD U-Net (the diffusion denoiser) =====
    [Serializable]
    [global::Microsoft.FSharp.Core.SealedAttribute(true)]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public sealed class UnetResBlock : Module
    {
      /// <summary>
      /// Res block conditioned on the timestep: after in_layers, the projected embedding is added
      /// once per channel, then out_layers and the skip connection finish it.
      /// </summary>
      internal Sequential in_layers;
      internal Sequential emb_layers;
      internal Sequential out_layers;
      /// <summary>
      /// Identity or 1x1 conv, depending on whether inCh equals outCh, so x can be added to an
      /// outCh-wide result.
      /// </summary>
      internal torch.nn.Module<Tensor, Tensor> skip_connection;
      internal int initialized;
      /// <summary>
      /// ldm ResBlock: in_layers = norm, SiLU, conv (checkpoint .0 and .2); emb_layers = SiLU,
      /// linear (.1); out_layers = norm, SiLU, dropout, conv (.0 and .3).
      /// </summary>
      public UnetResBlock(Cyvivex.Image.ScratchSdModels.SdUnetConfig config, int inCh, int outCh, int embDim) : base("UnetResBlock")
      {
        this.in_layers = torch.nn.Sequential(new torch.nn.Module<Tensor, Tensor>[3]{ new Cyvivex.Image.ScratchSdModels.ScratchGroupNorm((long)config.normGroups, (long)inCh, 1E-05), torch.nn.SiLU(), torch.nn.Conv2d((long)inCh, (long)outCh, 3L, 1L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null) });
        this.emb_layers = torch.nn.Sequential(new torch.nn.Module<Tensor, Tensor>[2]{ torch.nn.SiLU(), torch.nn.Linear((long)embDim, (long)outCh, true, (Device)null, (ScalarType?)null) });
        this.out_layers = torch.nn.Sequential(new torch.nn.Module<Tensor, Tensor>[4]{ new Cyvivex.Image.ScratchSdModels.ScratchGroupNorm((long)config.normGroups, (long)outCh, 1E-05), torch.nn.SiLU(), torch.nn.Dropout(0.0, false), torch.nn.Conv2d((long)outCh, (long)outCh, 3L, 1L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null) });
        if (inCh == outCh)
        {
          this.skip_connection = torch.nn.Identity();
        }
        else
        {
          this.skip_connection = torch.nn.Conv2d((long)inCh, (long)outCh, 1L, 1L, 0L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        }
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x, Tensor emb)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor h = in_layers.forward(x);
        Tensor eProj = emb_layers.forward(emb);
        // [batch, outCh] becomes [batch, outCh, 1, 1], so one value per channel is added at every
        // spatial position.
        Tensor embBroadcast = eProj.unsqueeze(-1L).unsqueeze(-1L);
        Tensor h2 = h + embBroadcast;
        // The skip takes the raw x, not the normalized one.
        return skip_connection.forward(x) + out_layers.forward(h2);
      }
    }
    /// <summary>
    /// Gated GELU: one linear layer makes 2 * dimOut values, and the first half is multiplied by
    /// GELU of the second half, returning dimOut. Exchanging the halves would give loaded weights
    /// the other role and change the output.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.SealedAttribute(true)]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public sealed class Geglu : Module
    {
      internal Linear proj;
      internal int initialized;
      public Geglu(int dimIn, int dimOut) : base("Geglu")
      {
        this.proj = torch.nn.Linear((long)dimIn, (long)(2 * dimOut), true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor h = proj.forward(x);
        Tensor[] parts = h.chunk(2L, -1L);
        // chunk(2, -1) splits the last axis evenly: for dim 320, proj gives 2560 values and each
        // part 1280.
        return parts[0] * torch.nn.functional.gelu(parts[1]);
      }
    }
    /// <summary>
    /// Multi-head attention with queries from x and keys and values from context; with context set
    /// to x it is self-attention. The output is queryDim wide whatever contextDim is.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class CrossAttention : Module
    {
      internal int numHeads;
      internal Linear to_q;
      internal Linear to_k;
      internal Linear to_v;
      internal Sequential to_out;
      internal int initialized;
      /// <summary>
      /// The inner width equals queryDim (numHeads * queryDim / numHeads); q, k and v carry no bias,
      /// to_out.0 does.
      /// </summary>
      public CrossAttention(int queryDim, int contextDim, int numHeads) : base("CrossAttention")
      {
        this.numHeads = numHeads;
        this.to_q = torch.nn.Linear((long)queryDim, (long)queryDim, false, (Device)null, (ScalarType?)null);
        this.to_k = torch.nn.Linear((long)contextDim, (long)queryDim, false, (Device)null, (ScalarType?)null);
        this.to_v = torch.nn.Linear((long)contextDim, (long)queryDim, false, (Device)null, (ScalarType?)null);
        this.to_out = torch.nn.Sequential(new torch.nn.Module<Tensor, Tensor>[2]{ torch.nn.Linear((long)queryDim, (long)queryDim, true, (Device)null, (ScalarType?)null), torch.nn.Dropout(0.0, false) });
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x, Tensor context)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor q = to_q.forward(x);
        Tensor k = to_k.forward(context);
        Tensor v = to_v.forward(context);
        // No mask: every query sees every key.
        return to_out.forward(Cyvivex.Image.ScratchSdModels.attend(numHeads, q, k, v, false));
      }
    }
    /// <summary>
    /// Position-wise feed-forward: GEGLU widening to 4 * dim, then a linear layer back to dim, both
    /// applied to each token independently.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class FeedForward : Module
    {
      internal ModuleList<torch.nn.Module> net;
      internal int initialized;
      /// <summary>
      /// net.0 = Geglu to 4 * dim, net.1 = dropout, net.2 = linear back to dim.
      /// </summary>
      public FeedForward(int dim) : base("FeedForward")
      {
        this.net = new ModuleList<torch.nn.Module>(new torch.nn.Module[3]{ new Cyvivex.Image.ScratchSdModels.Geglu(dim, 4 * dim), torch.nn.Dropout(0.0, false), torch.nn.Linear((long)(4 * dim), (long)dim, true, (Device)null, (ScalarType?)null) });
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // UnboxGeneric casts net[0] back to Geglu so its Forward can be called; net[2] is cast to
        // Module<Tensor, Tensor> to reach the Linear layer's forward.
        Cyvivex.Image.ScratchSdModels.Geglu geglu = global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<Cyvivex.Image.ScratchSdModels.Geglu>(net[0]);
        Tensor h = geglu.Forward(x);
        return ((Module<Tensor, Tensor>)net[2]).forward(h);
      }
    }
    /// <summary>
    /// Pre-norm block of three residual steps on [batch, tokens, dim]: self-attention,
    /// cross-attention to the text context, then the feed-forward.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class BasicTransformerBlock : Module
    {
      internal Cyvivex.Image.ScratchSdModels.CrossAttention attn1;
      internal Cyvivex.Image.ScratchSdModels.CrossAttention attn2;
      internal Cyvivex.Image.ScratchSdModels.FeedForward ff;
      internal LayerNorm norm1;
      internal LayerNorm norm2;
      internal LayerNorm norm3;
      internal int initialized;
      public BasicTransformerBlock(int dim, int contextDim, int numHeads) : base("BasicTransformerBlock")
      {
        this.attn1 = new Cyvivex.Image.ScratchSdModels.CrossAttention(dim, dim, numHeads);
        this.ff = new Cyvivex.Image.ScratchSdModels.FeedForward(dim);
        this.attn2 = new Cyvivex.Image.ScratchSdModels.CrossAttention(dim, contextDim, numHeads);
        this.norm1 = torch.nn.LayerNorm((long)dim, 1E-05, true, true, (Device)null, (ScalarType?)null);
        this.norm2 = torch.nn.LayerNorm((long)dim, 1E-05, true, true, (Device)null, (ScalarType?)null);
        this.norm3 = torch.nn.LayerNorm((long)dim, 1E-05, true, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x, Tensor context)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor n1 = norm1.forward(x);
        // attn1 gets the normalized tokens as both query and context, so keys and values come from
        // the same positions.
        Tensor x2 = x + attn1.Forward(n1, n1);
        Tensor n2 = norm2.forward(x2);
        // attn2 takes keys and values from context without normalizing it; context's last axis
        // must be the contextDim given to the constructor.
        Tensor x3 = x2 + attn2.Forward(n2, context);
        Tensor n3 = norm3.forward(x3);
        return x3 + ff.Forward(n3);
      }
    }
    /// <summary>
    /// SpatialTransformer (ldm, SD 1.5 form): group norm, 1x1 proj_in, one BasicTransformerBlock
    /// over the H * W tokens with cross-attention to the text context, 1x1 proj_out, plus the input.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class SpatialTransformer : Module
    {
      /// <summary>
      /// The group norm uses eps 1e-6; the two 1x1 convs keep width ch, so the input can be added
      /// back at the end.
      /// </summary>
      internal Cyvivex.Image.ScratchSdModels.ScratchGroupNorm norm;
      internal Conv2d proj_in;
      internal ModuleList<Cyvivex.Image.ScratchSdModels.BasicTransformerBlock> transformer_blocks;
      internal Conv2d proj_out;
      internal int initialized;
      public SpatialTransformer(Cyvivex.Image.ScratchSdModels.SdUnetConfig config, int ch) : base("SpatialTransformer")
      {
        this.norm = new Cyvivex.Image.ScratchSdModels.ScratchGroupNorm((long)config.normGroups, (long)ch, 1E-06);
        this.proj_in = torch.nn.Conv2d((long)ch, (long)ch, 1L, 1L, 0L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.transformer_blocks = new ModuleList<Cyvivex.Image.ScratchSdModels.BasicTransformerBlock>(new Cyvivex.Image.ScratchSdModels.BasicTransformerBlock[1]{ new Cyvivex.Image.ScratchSdModels.BasicTransformerBlock(ch, config.contextDim, config.numHeads) });
        this.proj_out = torch.nn.Conv2d((long)ch, (long)ch, 1L, 1L, 0L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x, Tensor context)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        long batch = x.shape[0];
        long ch = x.shape[1];
        long H = x.shape[2];
        long W = x.shape[3];
        // Normalizes and projects in the 2-D layout, then flattens to H * W tokens of width ch.
        Tensor h = Cyvivex.Image.ScratchSdModels.flattenSpatial(batch, ch, H, W, proj_in.forward(norm.forward(x)));
        foreach (Cyvivex.Image.ScratchSdModels.BasicTransformerBlock block in transformer_blocks)
        {
          h = block.Forward(h, context);
        }
        // Transposed back to [batch, ch, H * W]; reshape copies when the transposed strides do not
        // allow a view.
        Tensor h2D = h.transpose(1L, 2L).reshape(new long[4]{ batch, ch, H, W });
        return x + proj_out.forward(h2D);
      }
    }
    /// <summary>
    /// Stride-2 3x3 conv with padding 1: 64 becomes (64 + 2 - 3) / 2 + 1 = 32, and 63 also becomes
    /// 32, so odd sizes do not come back to their size after upsampling.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.SealedAttribute(true)]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public sealed class UnetDownsample : Module
    {
      internal Conv2d op;
      internal int initialized;
      public UnetDownsample(int ch) : base("UnetDownsample")
      {
        this.op = torch.nn.Conv2d((long)ch, (long)ch, 3L, 2L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        return op.forward(x);
      }
    }
    /// <summary>
    /// Nearest-neighbour doubling followed by a padded 3x3 conv: 32x32 becomes 64x64.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.SealedAttribute(true)]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public sealed class UnetUpsample : Module
    {
      internal Conv2d conv;
      internal int initialized;
      public UnetUpsample(int ch) : base("UnetUpsample")
      {
        this.conv = torch.nn.Conv2d((long)ch, (long)ch, 3L, 1L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        return conv.forward(torch.nn.functional.interpolate(x, (long[])null, new double[2]{ 2.0, 2.0 }, InterpolationMode.Nearest, (bool?)null, false));
      }
    }
    /// <summary>
    /// Noise-prediction U-Net. A sinusoidal timestep embedding passed through time_embed conditions
    /// every res block, the text context feeds every SpatialTransformer, and each input block's
    /// output is pushed as a skip that an output block later concatenates on the channel axis. Both
    /// block lists always have numLevels * (numResBlocks + 1) entries, so every skip is consumed.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class UnetModel : Module
    {
      internal Cyvivex.Image.ScratchSdModels.SdUnetConfig config;
      internal int[] mult;
      internal int modelCh;
      /// <summary>
      /// Linear from modelCh to 4 * modelCh, SiLU, then a second linear; its input is the
      /// modelCh-wide sinusoidal embedding.
      /// </summary>
      internal Sequential time_embed;
      internal ModuleList<torch.nn.Module> input_blocks;
      internal ModuleList<torch.nn.Module> middle_block;
      internal ModuleList<torch.nn.Module> output_blocks;
      internal Sequential @out;
      internal int initialized;
      /// <summary>
      /// ldm openaimodel layout: input_blocks.0.0 is conv_in; each level adds numResBlocks blocks
      /// of [resblock, transformer if the level has attention] and, below the last level, a
      /// [downsample]; middle_block is [resblock, transformer, resblock]; output_blocks run the
      /// levels in reverse with numResBlocks + 1 blocks each, every resblock taking the matching
      /// skip's channels on top, and end each level but 0 with an upsample.
      /// </summary>
      public UnetModel(Cyvivex.Image.ScratchSdModels.SdUnetConfig config) : base("UnetModel")
      {
        this.config = config;
        this.mult = ListModule.ToArray<int>(config.channelMult);
        this.modelCh = config.modelChannels;
        int numLevels = this.mult.Length;
        // 1280 when modelChannels is 320.
        int embDim = 4 * this.modelCh;
        this.time_embed = torch.nn.Sequential(new torch.nn.Module<Tensor, Tensor>[3]{ torch.nn.Linear((long)this.modelCh, (long)embDim, true, (Device)null, (ScalarType?)null), torch.nn.SiLU(), torch.nn.Linear((long)embDim, (long)embDim, true, (Device)null, (ScalarType?)null) });
        List<torch.nn.Module> inputs = new List<torch.nn.Module>();
        // Width of each input block's output in push order; the output loop pops it in reverse to
        // size each concatenation.
        List<int> skipChannels = new List<int>();
        // conv_in sits in its own one-element ModuleList, so it is named input_blocks.0.0 and runs
        // through runBlock like every other block.
        inputs.Add(new ModuleList<torch.nn.Module>(new torch.nn.Module[1]{ torch.nn.Conv2d((long)config.latentChannels, (long)this.modelCh, 3L, 1L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null) }));
        skipChannels.Add(this.modelCh);
        int ch = this.modelCh;
        for (int level = 0; level < numLevels; level++)
        {
          for (int n = 0; n < config.numResBlocks; n++)
          {
            // The first block of a level changes width (320 to 640 at level 1 for Sd15); ch is
            // updated afterwards so the level's later blocks keep it.
            inputs.Add(this.resAttnBlock(ch, this.chAt(level), embDim, level, (torch.nn.Module)null));
            ch = this.chAt(level);
            skipChannels.Add(ch);
          }
          // Sd15 widths pushed: 320 for conv_in; 320, 320 and 320 for level 0 with its downsample;
          // 640 three times; 1280 three times; then 1280 twice at level 3, which has no
          // downsample: 12 entries.
          if (level != numLevels - 1)
          {
            inputs.Add(new ModuleList<torch.nn.Module>(new torch.nn.Module[1]{ new Cyvivex.Image.ScratchSdModels.UnetDownsample(ch) }));
            skipChannels.Add(ch);
          }
        }
        this.input_blocks = new ModuleList<torch.nn.Module>(inputs.ToArray());
        // The middle keeps the bottom width and resolution, and its output is not pushed as a
        // skip.
        this.middle_block = new ModuleList<torch.nn.Module>(new torch.nn.Module[3]{ new Cyvivex.Image.ScratchSdModels.UnetResBlock(config, ch, ch, embDim), new Cyvivex.Image.ScratchSdModels.SpatialTransformer(config, ch), new Cyvivex.Image.ScratchSdModels.UnetResBlock(config, ch, ch, embDim) });
        List<torch.nn.Module> outputs = new List<torch.nn.Module>();
        for (int level = numLevels - 1; level >= 0; level--)
        {
          for (int n = 0; n <= config.numResBlocks; n++)
          {
            // Pops the matching input width; each res block's input is the current width plus that
            // skip, e.g. 1280 + 1280 = 2560 first, and 640 + 320 = 960 for the last level-1 block.
            int skip = skipChannels[skipChannels.Count - 1];
            skipChannels.RemoveAt(skipChannels.Count - 1);
            // Only the last block of each level except 0 upsamples, doubling the size to match the
            // next level's skips.
            torch.nn.Module upsample = (level != 0 && n == config.numResBlocks) ? new Cyvivex.Image.ScratchSdModels.UnetUpsample(this.chAt(level)) : null;
            outputs.Add(this.resAttnBlock(ch + skip, this.chAt(level), embDim, level, upsample));
            ch = this.chAt(level);
          }
        }
        this.output_blocks = new ModuleList<torch.nn.Module>(outputs.ToArray());
        // ch ends as chAt(0), 320 for Sd15; the head maps it to latentChannels so the output has
        // x's shape.
        this.@out = torch.nn.Sequential(new torch.nn.Module<Tensor, Tensor>[3]{ new Cyvivex.Image.ScratchSdModels.ScratchGroupNorm((long)config.normGroups, (long)ch, 1E-05), torch.nn.SiLU(), torch.nn.Conv2d((long)ch, (long)config.latentChannels, 3L, 1L, 1L, 1L, PaddingModes.Zeros, 1L, true, (Device)null, (ScalarType?)null) });
        this.RegisterComponents();
        this.initialized = 1;
      }
      /// <summary>
      /// [resblock inCh to outCh, transformer if level has attention, then upsample if given].
      /// </summary>
      internal ModuleList<torch.nn.Module> resAttnBlock(int inCh, int outCh, int embDim, int level, torch.nn.Module upsample)
      {
        List<torch.nn.Module> parts = new List<torch.nn.Module>();
        parts.Add(new Cyvivex.Image.ScratchSdModels.UnetResBlock(config, inCh, outCh, embDim));
        // Attention is decided per level, so every block of a level, on the input and the output
        // side, either has a transformer or lacks one.
        if (config.attentionLevels.Contains(level))
        {
          parts.Add(new Cyvivex.Image.ScratchSdModels.SpatialTransformer(config, outCh));
        }
        if (upsample != null)
        {
          parts.Add(upsample);
        }
        return new ModuleList<torch.nn.Module>(parts.ToArray());
      }
      /// <summary>
      /// Runs one block's parts in order: resblocks get the time embedding, transformers the text
      /// context, anything else (conv_in, down- and upsamplers) only the tensor.
      /// </summary>
      internal static Tensor runBlock(ModuleList<torch.nn.Module> block, Tensor x, Tensor emb, Tensor context)
      {
        Tensor h = x;
        foreach (torch.nn.Module m in block)
        {
          using DisposeScope scope = torch.NewDisposeScope();
          if (m is Cyvivex.Image.ScratchSdModels.UnetResBlock resBlock)
          {
            h = resBlock.Forward(h, emb);
          }
          else if (m is Cyvivex.Image.ScratchSdModels.SpatialTransformer transformer)
          {
            h = transformer.Forward(h, context);
          }
          else if (m is Cyvivex.Image.ScratchSdModels.UnetDownsample downsample)
          {
            h = downsample.Forward(h);
          }
          else if (m is Cyvivex.Image.ScratchSdModels.UnetUpsample upsample)
          {
            h = upsample.Forward(h);
          }
          else
          {
            // This branch serves conv_in; a module that is not a Module<Tensor, Tensor> would fail
            // the cast.
            h = ((Module<Tensor, Tensor>)m).forward(h);
          }
          // Without this move, h would be freed with the part's scope before the next part or the
          // caller read it.
          h = h.MoveToOuterDisposeScope();
        }
        return h;
      }
      /// <summary>
      /// x is [batch, latentChannels, H, W] with H and W divisible by 2^(levels - 1); timesteps is
      /// [batch]; context is [batch, tokens, contextDim]. Returns the predicted noise, shaped as x.
      /// </summary>
      public Tensor Forward(Tensor x, Tensor timesteps, Tensor context)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // [batch] timesteps become [batch, modelCh] sinusoids and then [batch, 4 * modelCh]; the
        // same emb goes to every res block.
        Tensor emb = time_embed.forward(Cyvivex.Image.ScratchSdModels.timestepEmbedding(timesteps, modelCh));
        Stack<Tensor> skips = new Stack<Tensor>();
        Tensor h = x;
        foreach (torch.nn.Module block in input_blocks)
        {
          h = Cyvivex.Image.ScratchSdModels.UnetModel.runBlock((ModuleList<torch.nn.Module>)block, h, emb, context);
          // Every input block's output is kept, including conv_in's and each downsample's.
          skips.Push(h);
        }
        h = Cyvivex.Image.ScratchSdModels.UnetModel.runBlock(middle_block, h, emb, context);
        foreach (torch.nn.Module block in output_blocks)
        {
          // Concatenates the current features with the most recent skip on the channel axis; the
          // spatial sizes must match, which holds when H and W halve evenly, e.g. 64x64 latents
          // with four levels go 64, 32, 16, 8.
          h = Cyvivex.Image.ScratchSdModels.UnetModel.runBlock((ModuleList<torch.nn.Module>)block, torch.cat(new Tensor[2]{ h, skips.Pop() }, 1L), emb, context);
        }
        // Norm, SiLU and a conv back to latentChannels.
        return @out.forward(h);
      }
      public Cyvivex.Image.ScratchSdModels.SdUnetConfig Config
      {
        get
        {
          if (initialized < 1)
          {
            global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
          }
          return config;
        }
      }
      /// <summary>
      /// modelCh times the level's multiplier: 320 * 4 = 1280 at level 2 for Sd15.
      /// </summary>
      internal int chAt(int level)
      {
        return modelCh * mult[level];
      }
    }
    // ===== Encoder and level containers =====
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClipEncoder : Module
    {
      /// <summary>
      /// Stack of numLayers identical layers run in order, named layers.0 through layers.(numLayers
      /// - 1).
      /// </summary>
      internal ModuleList<Cyvivex.Image.ScratchSdModels.ClipEncoderLayer> layers;
      internal int initialized;
      public ClipEncoder(Cyvivex.Image.ScratchSdModels.SdClipConfig config) : base("ClipEncoder")
      {
        Cyvivex.Image.ScratchSdModels.ClipEncoderLayer[] encoderLayers = new Cyvivex.Image.ScratchSdModels.ClipEncoderLayer[config.numLayers];
        for (int i = 0; i < encoderLayers.Length; i++)
        {
          encoderLayers[i] = new Cyvivex.Image.ScratchSdModels.ClipEncoderLayer(config);
        }
        this.layers = new ModuleList<Cyvivex.Image.ScratchSdModels.ClipEncoderLayer>(encoderLayers);
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor h = x;
        foreach (Cyvivex.Image.ScratchSdModels.ClipEncoderLayer layer in layers)
        {
          h = layer.Forward(h);
        }
        return h;
      }
    }
    /// <summary>
    /// A VAE level's res blocks: the first takes inCh to outCh, the rest keep outCh.
    /// </summary>
    internal static ModuleList<Cyvivex.Image.ScratchSdModels.VaeResBlock> vaeResBlocks(Cyvivex.Image.ScratchSdModels.SdVaeConfig config, int count, int inCh, int outCh)
    {
      // For the Sd15 up level 1 this builds three blocks: 512 to 256, then 256 to 256 twice.
      Cyvivex.Image.ScratchSdModels.VaeResBlock[] blocks = new Cyvivex.Image.ScratchSdModels.VaeResBlock[count];
      for (int i = 0; i < blocks.Length; i++)
      {
        blocks[i] = new Cyvivex.Image.ScratchSdModels.VaeResBlock(config, (i == 0) ? inCh : outCh, outCh);
      }
      return new ModuleList<Cyvivex.Image.ScratchSdModels.VaeResBlock>(blocks);
    }
    internal static Tensor runVaeResBlocks(ModuleList<Cyvivex.Image.ScratchSdModels.VaeResBlock> blocks, Tensor x)
    {
      // Chains the blocks in list order; x itself stays owned by the caller's scope.
      Tensor h = x;
      foreach (Cyvivex.Image.ScratchSdModels.VaeResBlock b in blocks)
      {
        // One scope per block keeps a full-resolution level's peak to a single block's tensors.
        using (torch.NewDisposeScope())
        {
          h = b.Forward(h).MoveToOuterDisposeScope();
        }
      }
      return h;
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeDownLevel : Module
    {
      /// <summary>
      /// numResBlocks res blocks followed by an optional downsample, the blocks stored under the
      /// field name block.
      /// </summary>
      internal ModuleList<Cyvivex.Image.ScratchSdModels.VaeResBlock> block;
      internal Cyvivex.Image.ScratchSdModels.VaeDownsample downsample;
      internal int initialized;
      /// <summary>
      /// numResBlocks blocks, the first taking inCh to outCh; downsample stays null at the last
      /// level, which has no downsample key in the checkpoint.
      /// </summary>
      public VaeDownLevel(Cyvivex.Image.ScratchSdModels.SdVaeConfig config, int inCh, int outCh, bool hasDownsample) : base("VaeDownLevel")
      {
        this.block = Cyvivex.Image.ScratchSdModels.vaeResBlocks(config, config.numResBlocks, inCh, outCh);
        this.downsample = hasDownsample ? new Cyvivex.Image.ScratchSdModels.VaeDownsample(outCh) : null;
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor h = Cyvivex.Image.ScratchSdModels.runVaeResBlocks(block, x);
        // With a null downsample, at the last level, the tensor leaves at the blocks' resolution.
        return (downsample == null) ? h : downsample.Forward(h);
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeUpLevel : Module
    {
      /// <summary>
      /// Like VaeDownLevel, but with one extra res block and a nearest-neighbour upsample after the
      /// blocks, left null at level 0.
      /// </summary>
      internal ModuleList<Cyvivex.Image.ScratchSdModels.VaeResBlock> block;
      internal Cyvivex.Image.ScratchSdModels.VaeUpsample upsample;
      internal int initialized;
      /// <summary>
      /// numResBlocks + 1 blocks, the first taking inCh to outCh; upsample stays null at level 0.
      /// </summary>
      public VaeUpLevel(Cyvivex.Image.ScratchSdModels.SdVaeConfig config, int inCh, int outCh, bool hasUpsample) : base("VaeUpLevel")
      {
        this.block = Cyvivex.Image.ScratchSdModels.vaeResBlocks(config, config.numResBlocks + 1, inCh, outCh);
        this.upsample = hasUpsample ? new Cyvivex.Image.ScratchSdModels.VaeUpsample(outCh) : null;
        this.RegisterComponents();
        this.initialized = 1;
      }
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor h = Cyvivex.Image.ScratchSdModels.runVaeResBlocks(block, x);
        // Level 0 returns full-resolution features for the decoder's norm_out.
        return (upsample == null) ? h : upsample.Forward(h);
      }
    }
  }
}
