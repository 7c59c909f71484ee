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
    /// Multi-head scaled dot-product attention. q is [batch, L1, d]; k and v are [batch, L2, d] and
    /// must share the same d. The result is [batch, L1, d]. Self-attention passes the same sequence
    /// for all three; cross-attention lets L2 differ from L1.
    /// </summary>
    internal static Tensor attend(int numHeads, Tensor q, Tensor k, Tensor v, bool causalMask)
    {
      long batch = q.shape[0];
      long L1 = q.shape[1];
      long L2 = k.shape[1];
      long d = q.shape[2];
      // Integer division, so any remainder of d / numHeads is dropped here and only caught by the
      // view at the end.
      long dh = d / ((long)numHeads);
      Tensor qh = Cyvivex.Image.ScratchSdModels.splitHeads(numHeads, batch, dh, q, L1);
      Tensor kh = Cyvivex.Image.ScratchSdModels.splitHeads(numHeads, batch, dh, k, L2);
      Tensor vh = Cyvivex.Image.ScratchSdModels.splitHeads(numHeads, batch, dh, v, L2);
      // Scores are scaled by 1 / sqrt(dh) before softmax. CLIP Sd15: 768 / 12 = 64, scale 0.125.
      // U-Net Sd15 first level: 320 / 8 = 40, scale about 0.158. Single-head VAE attention at 512
      // channels: about 0.0442.
      float scale = 1f / (float)Math.Sqrt((double)((float)dh));
      Tensor scores = (qh.matmul(kh.transpose(-2L, -1L)) * scale);
      Tensor scores2;
      if (causalMask)
      {
        // Causal mask: an [L1, L2] block of negative infinity that triu(1) keeps only above the
        // main diagonal, with zeros elsewhere. After softmax, query i gives no weight to any key j
        // > i. For L1 = L2 = 3 the added rows are [0, -inf, -inf], [0, 0, -inf], [0, 0, 0]. The
        // mask broadcasts over the batch and head axes. Column 0 is always finite, so no row is
        // all -inf and softmax cannot produce NaN.
        scores2 = (scores + torch.full(new long[2]{ L1, L2 }, TorchSharp.ScalarExtensionMethods.ToScalar(float.NegativeInfinity), (ScalarType?)null, qh.device, false, (string[])null).triu(1L));
      }
      else
      {
        scores2 = scores;
      }
      Tensor scores3 = scores2;
      Tensor attn = torch.nn.functional.softmax(scores3, -1L, (ScalarType?)null);
      // The transpose(1, 2) expects splitHeads to put heads on axis 1, so [batch, heads, L1, dh]
      // becomes [batch, L1, heads, dh]. contiguous() is required because view cannot reshape the
      // strided result of a transpose. The final view needs numHeads * dh == d. Since dh comes
      // from integer division, a width that numHeads does not divide fails here.
      return torch.matmul(attn, vh).transpose(1L, 2L).contiguous().view(new long[3]{ batch, L1, d });
    }
    /// <summary>
    /// Folds all eight fields, last declared first. List and set fields are hashed by content
    /// through comp, so configs equal under Equals hash alike.
    /// </summary>
    internal static int hashUnetConfig(IEqualityComparer comp, Cyvivex.Image.ScratchSdModels.SdUnetConfig config, Unit unitVar)
    {
      int num = 0;
      num = -1640531527 + (config.normGroups + ((num << 6) + (num >> 2)));
      num = -1640531527 + (config.latentChannels + ((num << 6) + (num >> 2)));
      num = -1640531527 + (config.contextDim + ((num << 6) + (num >> 2)));
      num = -1640531527 + (config.numHeads + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpSet<int>>(comp, config.attentionLevels) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (config.numResBlocks + ((num << 6) + (num >> 2)));
      num = -1640531527 + (config.channelMult.GetHashCode(comp) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (config.modelChannels + ((num << 6) + (num >> 2)));
      return num;
    }
    /// <summary>
    /// Axis 1 carries the channel count; every other axis is 1 so it broadcasts.
    /// </summary>
    internal static long groupNormShapeDim(Cyvivex.Image.ScratchSdModels.ScratchGroupNorm norm, int i)
    {
      if (i == 1)
      {
        return norm.channels;
      }
      return 1L;
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class SdClipConfig : IEquatable<Cyvivex.Image.ScratchSdModels.SdClipConfig>, IStructuralEquatable, IComparable<Cyvivex.Image.ScratchSdModels.SdClipConfig>, IComparable, IStructuralComparable
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int vocabSize;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int maxTokens;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int embedDim;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int numLayers;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int numHeads;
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
        return PrintfModule.PrintFormatToString<FSharpFunc<Cyvivex.Image.ScratchSdModels.SdClipConfig, string>>(new PrintfFormat<FSharpFunc<Cyvivex.Image.ScratchSdModels.SdClipConfig, string>, Unit, string, string, Cyvivex.Image.ScratchSdModels.SdClipConfig>("%+A")).Invoke(this);
      }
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
        int num2 = this.vocabSize;
        int num3 = obj.vocabSize;
        // vocabSize decides first; only a tie falls through to the remaining fields.
        num = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
        if (num < 0)
        {
          return num;
        }
        if (num > 0)
        {
          return num;
        }
        return Cyvivex.Image.ScratchSdModels.compareClipConfigFields(this, obj, (IComparer)null);
      }
      public int CompareTo(object obj)
      {
        // A non-null argument of another type throws InvalidCastException. Null sorts before any
        // instance, so this returns 1.
        return this.CompareTo((Cyvivex.Image.ScratchSdModels.SdClipConfig)obj);
      }
      public int CompareTo(object obj, IComparer comp)
      {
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
        if ((Cyvivex.Image.ScratchSdModels.SdClipConfig)obj == null)
        {
          return 1;
        }
        int num;
        int num2 = this.vocabSize;
        int num3 = sdClipConfig.vocabSize;
        num = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
        if (num < 0)
        {
          return num;
        }
        if (num > 0)
        {
          return num;
        }
        return Cyvivex.Image.ScratchSdModels.compareClipConfigFieldsStructural(this, sdClipConfig, (IComparer)null);
      }
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        int num = 0;
        // Folds the same five fields Equals compares, in reverse order ending with vocabSize, so
        // equal configs get equal hashes.
        num = -1640531527 + (this.numHeads + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.numLayers + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.embedDim + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.maxTokens + ((num << 6) + (num >> 2)));
        return -1640531527 + (this.vocabSize + ((num << 6) + (num >> 2)));
      }
      public sealed override int GetHashCode()
      {
        return ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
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
        return !(obj != null);
      }
      public bool Equals(object obj, IEqualityComparer comp)
      {
        Cyvivex.Image.ScratchSdModels.SdClipConfig sdClipConfig = this;
        Cyvivex.Image.ScratchSdModels.SdClipConfig sdClipConfig2 = obj as Cyvivex.Image.ScratchSdModels.SdClipConfig;
        if (sdClipConfig2 != null)
        {
          return sdClipConfig.Equals(sdClipConfig2, comp);
        }
        return false;
      }
      public static Cyvivex.Image.ScratchSdModels.SdClipConfig Sd15
      {
        get
        {
          // Sd15 text encoder: 49408 tokens, 77 positions, width 768, 12 layers, 12 heads (64 wide
          // each). Each get builds a new instance; equality compares values, not references.
          return new Cyvivex.Image.ScratchSdModels.SdClipConfig(49408, 77, 768, 12, 12);
        }
      }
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
        return !(obj != null);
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
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class SdVaeConfig : IEquatable<Cyvivex.Image.ScratchSdModels.SdVaeConfig>, IStructuralEquatable, IComparable<Cyvivex.Image.ScratchSdModels.SdVaeConfig>, IComparable, IStructuralComparable
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int baseChannels;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal FSharpList<int> channelMult;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int numResBlocks;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int latentChannels;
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
        return PrintfModule.PrintFormatToString<FSharpFunc<Cyvivex.Image.ScratchSdModels.SdVaeConfig, string>>(new PrintfFormat<FSharpFunc<Cyvivex.Image.ScratchSdModels.SdVaeConfig, string>, Unit, string, string, Cyvivex.Image.ScratchSdModels.SdVaeConfig>("%+A")).Invoke(this);
      }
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
        int num2 = this.baseChannels;
        int num3 = obj.baseChannels;
        num = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
        if (num < 0)
        {
          return num;
        }
        if (num > 0)
        {
          return num;
        }
        return Cyvivex.Image.ScratchSdModels.compareVaeConfigFields(this, obj, (IComparer)null);
      }
      public int CompareTo(object obj)
      {
        return this.CompareTo((Cyvivex.Image.ScratchSdModels.SdVaeConfig)obj);
      }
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
        if ((Cyvivex.Image.ScratchSdModels.SdVaeConfig)obj == null)
        {
          return 1;
        }
        int num;
        int num2 = this.baseChannels;
        int num3 = sdVaeConfig.baseChannels;
        num = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
        if (num < 0)
        {
          return num;
        }
        if (num > 0)
        {
          return num;
        }
        return Cyvivex.Image.ScratchSdModels.compareVaeConfigFieldsStructural(comp, this, sdVaeConfig, (IComparer)null);
      }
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
        // channelMult is hashed by content through comp, so two separately built [1, 2, 4, 4]
        // lists hash alike.
        num = -1640531527 + (this.channelMult.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        return -1640531527 + (this.baseChannels + ((num << 6) + (num >> 2)));
      }
      public sealed override int GetHashCode()
      {
        return ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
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
        return !(obj != null);
      }
      public bool Equals(object obj, IEqualityComparer comp)
      {
        Cyvivex.Image.ScratchSdModels.SdVaeConfig sdVaeConfig = this;
        Cyvivex.Image.ScratchSdModels.SdVaeConfig sdVaeConfig2 = obj as Cyvivex.Image.ScratchSdModels.SdVaeConfig;
        if (sdVaeConfig2 != null)
        {
          return sdVaeConfig.Equals(sdVaeConfig2, comp);
        }
        return false;
      }
      public static Cyvivex.Image.ScratchSdModels.SdVaeConfig Sd15
      {
        get
        {
          // Sd15 VAE: channels per level 128, 256, 512, 512, with 2 res blocks per level and 4
          // latent channels. 32 groups divide every level evenly (4, 8, 16, 16 channels per
          // group).
          return new Cyvivex.Image.ScratchSdModels.SdVaeConfig(128, FSharpList<int>.Cons(1, FSharpList<int>.Cons(2, FSharpList<int>.Cons(4, FSharpList<int>.Cons(4, FSharpList<int>.Empty)))), 2, 4, 32);
        }
      }
      public bool Equals(Cyvivex.Image.ScratchSdModels.SdVaeConfig obj)
      {
        if (this != null)
        {
          if (obj != null && this.baseChannels == obj.baseChannels && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<int>>(this.channelMult, obj.channelMult) && this.numResBlocks == obj.numResBlocks && this.latentChannels == obj.latentChannels)
          {
            return this.normGroups == obj.normGroups;
          }
          return false;
        }
        return !(obj != null);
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
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class SdUnetConfig : IEquatable<Cyvivex.Image.ScratchSdModels.SdUnetConfig>, IStructuralEquatable, IComparable<Cyvivex.Image.ScratchSdModels.SdUnetConfig>, IComparable, IStructuralComparable
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int modelChannels;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal FSharpList<int> channelMult;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int numResBlocks;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal FSharpSet<int> attentionLevels;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal int numHeads;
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
        return PrintfModule.PrintFormatToString<FSharpFunc<Cyvivex.Image.ScratchSdModels.SdUnetConfig, string>>(new PrintfFormat<FSharpFunc<Cyvivex.Image.ScratchSdModels.SdUnetConfig, string>, Unit, string, string, Cyvivex.Image.ScratchSdModels.SdUnetConfig>("%+A")).Invoke(this);
      }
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
        return Cyvivex.Image.ScratchSdModels.compareUnetConfig(this, obj, (IComparer)null);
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
        if ((Cyvivex.Image.ScratchSdModels.SdUnetConfig)obj == null)
        {
          return 1;
        }
        return Cyvivex.Image.ScratchSdModels.compareUnetConfigStructural(comp, this, sdUnetConfig, (IComparer)null);
      }
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        return Cyvivex.Image.ScratchSdModels.hashUnetConfig(comp, this, (Unit)null);
      }
      public sealed override int GetHashCode()
      {
        return ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      public bool Equals(Cyvivex.Image.ScratchSdModels.SdUnetConfig obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          return Cyvivex.Image.ScratchSdModels.equalsUnetConfig(this, obj, comp, (Unit)null);
        }
        return !(obj != null);
      }
      public bool Equals(object obj, IEqualityComparer comp)
      {
        Cyvivex.Image.ScratchSdModels.SdUnetConfig sdUnetConfig = this;
        Cyvivex.Image.ScratchSdModels.SdUnetConfig sdUnetConfig2 = obj as Cyvivex.Image.ScratchSdModels.SdUnetConfig;
        if (sdUnetConfig2 != null)
        {
          return sdUnetConfig.Equals(sdUnetConfig2, comp);
        }
        return false;
      }
      public static Cyvivex.Image.ScratchSdModels.SdUnetConfig Sd15
      {
        get
        {
          // Sd15 U-Net: level widths 320, 640, 1280, 1280, with attention at levels 0, 1 and 2. 8
          // heads give head widths 40, 80 and 160. contextDim 768 matches the text encoder's
          // embedDim, and 4 latent channels match the VAE.
          return new Cyvivex.Image.ScratchSdModels.SdUnetConfig(320, FSharpList<int>.Cons(1, FSharpList<int>.Cons(2, FSharpList<int>.Cons(4, FSharpList<int>.Cons(4, FSharpList<int>.Empty)))), 2, new FSharpSet<int>(FSharpList<int>.Cons(0, FSharpList<int>.Cons(1, FSharpList<int>.Cons(2, FSharpList<int>.Empty)))), 8, 768, 4, 32);
        }
      }
      public bool Equals(Cyvivex.Image.ScratchSdModels.SdUnetConfig obj)
      {
        if (this != null)
        {
          if (obj != null && this.modelChannels == obj.modelChannels && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<int>>(this.channelMult, obj.channelMult) && this.numResBlocks == obj.numResBlocks && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpSet<int>>(this.attentionLevels, obj.attentionLevels) && this.numHeads == obj.numHeads && this.contextDim == obj.contextDim && this.latentChannels == obj.latentChannels)
          {
            return this.normGroups == obj.normGroups;
          }
          return false;
        }
        return !(obj != null);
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
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ScratchGroupNorm : Module<Tensor, Tensor>
    {
      internal long numGroups;
      internal long channels;
      internal double eps;
      internal Parameter weight;
      internal Parameter bias;
      internal int initialized;
      public override Tensor forward(Tensor x)
      {
        // Throws if forward runs before the object's construction has finished; every module here
        // carries the same guard.
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        long[] shape = x.shape;
        long batch = shape[0];
        // Groups are formed by flattening each sample to [numGroups, rest], so the per-sample
        // element count must divide by numGroups. In NCHW layout each group then holds consecutive
        // channels with all their spatial positions. Example: 128 channels, 32 groups, 64x64 gives
        // 4 channels x 4096 = 16384 values per group.
        Tensor x2 = x.reshape(new long[3]{ batch, numGroups, -1L });
        Tensor mean = x2.mean(new long[1]{ 2L }, true, (ScalarType?)null);
        Tensor xc = (x2 - mean);
        // Variance divides by the count, not count - 1. eps is added before sqrt, so a constant
        // group normalizes to 0 instead of NaN.
        Tensor var = xc.pow(TorchSharp.ScalarExtensionMethods.ToScalar(2f)).mean(new long[1]{ 2L }, true, (ScalarType?)null);
        Tensor xn = (xc / (var + eps).sqrt());
        Tensor xn2 = xn.reshape(shape);
        long[] wb;
        int N = shape.Length;
        long[] array = new long[N];
        int n = 0;
        while (n < array.Length)
        {
          // Builds the broadcast shape for weight and bias: [1, C, 1, 1] for 4-D input, [1, C, 1]
          // for 3-D input, so each channel gets its own scale and shift.
          array[n] = Cyvivex.Image.ScratchSdModels.groupNormShapeDim(this, n);
          n = n + 1;
        }
        wb = array;
        return xn2 * ((Tensor)weight).reshape(wb) + ((Tensor)bias).reshape(wb);
      }
    }
    // ===== CLIP-L text encoder (SD 1.5 textual inversion source) =====
    // Token embedding lookup; encoder layers with
    // causal-masked self-attention; final layer is hidden_states
    // (not pooled_output) for SD 1.5's CLIP-L. Output shape:
    // [batch, 77, 768].
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClipEncoderLayer : Module
    {
      internal LayerNorm layer_norm1;
      internal LayerNorm layer_norm2;
      internal Cyvivex.Image.ScratchSdModels.ClipAttention self_attn;
      internal Cyvivex.Image.ScratchSdModels.ClipMlp mlp;
      internal int initialized;
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // Pre-norm residual: the layer norm feeds the sublayer, and the raw input is added back.
        // The MLP step repeats this on the attention result, so the order matters.
        Tensor attn = x + self_attn.Forward(((Module<Tensor, Tensor>)layer_norm1).forward(x));
        return attn + mlp.Forward(((Module<Tensor, Tensor>)layer_norm2).forward(attn));
      }
    }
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
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor q = ((Module<Tensor, Tensor>)q_proj).forward(x);
        Tensor k = ((Module<Tensor, Tensor>)k_proj).forward(x);
        Tensor v = ((Module<Tensor, Tensor>)v_proj).forward(x);
        // Causal mask on: each token attends only to itself and earlier tokens.
        return ((Module<Tensor, Tensor>)out_proj).forward(Cyvivex.Image.ScratchSdModels.attend(config.numHeads, q, k, v, true));
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClipMlp : Module
    {
      internal Linear fc1;
      internal Linear fc2;
      internal int initialized;
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Linear fc2 = this.fc2;
        Tensor preAct = ((Module<Tensor, Tensor>)fc1).forward(x);
        // x * sigmoid(1.702 * x) is the sigmoid approximation of GELU. Swapping in exact gelu
        // shifts the outputs slightly.
        return ((Module<Tensor, Tensor>)fc2).forward(preAct * torch.sigmoid(preAct * 1.702f));
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClipEmbeddings : Module
    {
      internal Embedding token_embedding;
      internal Embedding position_embedding;
      internal int initialized;
      public Tensor Forward(Tensor tokens)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Scalar length = tokens.shape[1];
        // Position ids are 0..L-1 and come out as int64 from a long length, as Embedding needs. L
        // must not exceed position_embedding's rows (77 in Sd15). The [L, dim] positions broadcast
        // over the batch.
        Tensor positionIds = torch.arange(length, (ScalarType?)null, tokens.device, false);
        return ((Module<Tensor, Tensor>)token_embedding).forward(tokens) + ((Module<Tensor, Tensor>)position_embedding).forward(positionIds);
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClipTextModelInner : Module
    {
      internal Cyvivex.Image.ScratchSdModels.ClipEmbeddings embeddings;
      internal Cyvivex.Image.ScratchSdModels.ClipEncoder encoder;
      internal LayerNorm final_layer_norm;
      internal int initialized;
      public Tensor Forward(Tensor tokens)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor h = encoder.Forward(embeddings.Forward(tokens));
        // The final LayerNorm applies to every token's hidden state; the whole sequence is
        // returned, not a single pooled vector.
        return ((Module<Tensor, Tensor>)final_layer_norm).forward(h);
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClipTextModel : Module
    {
      internal Cyvivex.Image.ScratchSdModels.SdClipConfig config;
      internal Cyvivex.Image.ScratchSdModels.ClipTextModelInner text_model;
      internal int initialized;
      public Tensor Forward(Tensor tokens)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        return text_model.Forward(tokens);
      }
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
      internal Cyvivex.Image.ScratchSdModels.ScratchGroupNorm norm1;
      internal Conv2d conv1;
      internal Cyvivex.Image.ScratchSdModels.ScratchGroupNorm norm2;
      internal Conv2d conv2;
      internal torch.nn.Module<Tensor, Tensor> nin_shortcut;
      internal int initialized;
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor conv1_out = ((Module<Tensor, Tensor>)conv1).forward(torch.nn.functional.silu(norm1.forward(x), false));
        return nin_shortcut.forward(x) + ((Module<Tensor, Tensor>)conv2).forward(torch.nn.functional.silu(norm2.forward(conv1_out), false));
      }
    }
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
        Tensor qh = Cyvivex.Image.ScratchSdModels.flattenSpatial(batch, ch, H, W, ((Module<Tensor, Tensor>)q).forward(h));
        Tensor kh = Cyvivex.Image.ScratchSdModels.flattenSpatial(batch, ch, H, W, ((Module<Tensor, Tensor>)k).forward(h));
        Tensor vh = Cyvivex.Image.ScratchSdModels.flattenSpatial(batch, ch, H, W, ((Module<Tensor, Tensor>)v).forward(h));
        // One head, with channels as the embedding width and every spatial position as a token. At
        // 64x64 that is 4096 tokens and a 4096 x 4096 score matrix per image, about 16.8 million
        // floats.
        Tensor attn = Cyvivex.Image.ScratchSdModels.attend(1, qh, kh, vh, false);
        // attend returns tokens by channels; swapping back to channels first lets the view restore
        // [batch, ch, H, W].
        Tensor attnT = attn.transpose(1L, 2L);
        Tensor attn2D = attnT.view(new long[4]{ batch, ch, H, W });
        Tensor projected = ((Module<Tensor, Tensor>)proj_out).forward(attn2D);
        // Residual: the attention output is added to the unnormalized input.
        return x + projected;
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeMid : Module
    {
      internal Cyvivex.Image.ScratchSdModels.VaeResBlock block_1;
      internal Cyvivex.Image.ScratchSdModels.VaeAttnBlock attn_1;
      internal Cyvivex.Image.ScratchSdModels.VaeResBlock block_2;
      internal int initialized;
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
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // Pad order is (left, right, top, bottom), so one zero column goes on the right and one
        // zero row at the bottom only. 64x64 becomes 65x65 before the conv, whose settings decide
        // the output size.
        return ((Module<Tensor, Tensor>)conv).forward(torch.nn.functional.pad(x, new long[4]{ 0L, 1L, 0L, 1L }, PaddingModes.Constant, 0.0));
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeUpsample : Module
    {
      internal Conv2d conv;
      internal int initialized;
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // Nearest-neighbour doubling, 64x64 to 128x128, then a conv. Three such steps take a 64
        // latent to 512 pixels.
        return ((Module<Tensor, Tensor>)conv).forward(torch.nn.functional.interpolate(x, (long[])null, new double[2]{ 2.0, 2.0 }, InterpolationMode.Nearest, (bool?)null, false, false));
      }
    }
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
      /// Per-level width: Sd15 gives 128 * 1 = 128 at level 0 and 128 * 4 = 512 at level 3.
      /// </summary>
      internal int chAt(int level)
      {
        return config.baseChannels * mult[level];
      }
    }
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
      public Tensor Forward(Tensor z)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // conv_in lifts the latent channels, then the mid block (with attention) runs at latent
        // resolution before any upsampling.
        Tensor h = mid.Forward(((Module<Tensor, Tensor>)conv_in).forward(z));
        int upLevels = numLevels - 1;
        // Levels run from the highest index down to 0, mirroring the encoder's order. up must hold
        // numLevels entries; with numLevels 0 the loop does not run.
        for (int level = upLevels; level >= 0; level--)
        {
          h = up[level].Forward(h);
        }
        return ((Module<Tensor, Tensor>)conv_out).forward(torch.nn.functional.silu(norm_out.forward(h), false));
      }
      internal int chAt(int level)
      {
        return config.baseChannels * mult[level];
      }
    }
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
      public Tensor Encode(Tensor x, Tensor noise)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor moments = ((Module<Tensor, Tensor>)quant_conv).forward(encoder.Forward(x));
        // quant_conv output splits into two equal halves along the channel axis: the first is the
        // mean, the second the log-variance. For 4 latent channels it must output 8, giving 4
        // each.
        Tensor[] halves = moments.chunk(2L, 1L);
        Tensor mean = halves[0];
        Tensor logvar = halves[1];
        // logvar is clamped to [-30, 20] before exp, so std = exp(logvar / 2) stays between about
        // 3.1e-7 and 22026. A large encoder output therefore cannot overflow to infinity or
        // collapse std to exactly zero.
        Tensor clampedLogvar = logvar.clamp(TorchSharp.ScalarExtensionMethods.ToScalar(-30f), TorchSharp.ScalarExtensionMethods.ToScalar(20f));
        Tensor std = torch.exp(clampedLogvar * 0.5f);
        // The caller supplies noise, which must broadcast to the mean's shape, so sampling is
        // reproducible from outside. Zero noise returns the scaled mean. The scale is applied
        // after sampling, to mean and noise alike.
        return (mean + std * noise) * Cyvivex.Image.ScratchSdModels.LatentScale;
      }
      public Tensor Decode(Tensor z)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // Undoes Encode's multiplication, so z must already be in scaled latent space. A latent
        // value of 0.18215 becomes 1.0 before post_quant_conv.
        Tensor scaled = z / Cyvivex.Image.ScratchSdModels.LatentScale;
        return decoder.Forward(((Module<Tensor, Tensor>)post_quant_conv).forward(scaled));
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
      internal Sequential in_layers;
      internal Sequential emb_layers;
      internal Sequential out_layers;
      internal torch.nn.Module<Tensor, Tensor> skip_connection;
      internal int initialized;
      public Tensor Forward(Tensor x, Tensor emb)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor h = ((Module<Tensor, Tensor>)in_layers).forward(x);
        Tensor eProj = ((Module<Tensor, Tensor>)emb_layers).forward(emb);
        // Turns [batch, C] into [batch, C, 1, 1] so one embedding value per channel is added at
        // every spatial position. emb_layers' output width must equal in_layers' channel count.
        Tensor eUnsq2 = eProj.unsqueeze(-1L).unsqueeze(-1L);
        Tensor h2 = h + eUnsq2;
        // skip_connection must produce the same shape as out_layers for the sum to hold.
        return skip_connection.forward(x) + ((Module<Tensor, Tensor>)out_layers).forward(h2);
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.SealedAttribute(true)]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public sealed class Geglu : Module
    {
      internal Linear proj;
      internal int initialized;
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor h = ((Module<Tensor, Tensor>)proj).forward(x);
        Tensor[] parts = h.chunk(2L, -1L);
        // The first half carries the value and the second half, through gelu, acts as the gate.
        // proj's output width must be even, and the result is half that width. Swapping the halves
        // changes the output for the same weights.
        return parts[0] * torch.nn.functional.gelu(parts[1]);
      }
    }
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
      public Tensor Forward(Tensor x, Tensor context)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor q = ((Module<Tensor, Tensor>)to_q).forward(x);
        // The context's last axis must match the input width of to_k and to_v (contextDim, 768 in
        // Sd15).
        Tensor k = ((Module<Tensor, Tensor>)to_k).forward(context);
        Tensor v = ((Module<Tensor, Tensor>)to_v).forward(context);
        // No causal mask: every image position sees every context token. The context length (77
        // tokens for Sd15 CLIP) need not match the number of positions.
        return ((Module<Tensor, Tensor>)to_out).forward(Cyvivex.Image.ScratchSdModels.attend(numHeads, q, k, v, false));
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class FeedForward : Module
    {
      internal ModuleList<torch.nn.Module> net;
      internal int initialized;
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // net[0] must be a Geglu, or UnboxGeneric throws InvalidCastException. net[2] must map a
        // tensor to a tensor.
        Cyvivex.Image.ScratchSdModels.Geglu gelu = global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<Cyvivex.Image.ScratchSdModels.Geglu>(net[0]);
        Tensor h = gelu.Forward(x);
        ModuleList<torch.nn.Module> modules = net;
        return ((Module<Tensor, Tensor>)modules[2]).forward(h);
      }
    }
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
      public Tensor Forward(Tensor x, Tensor context)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        Tensor n1 = ((Module<Tensor, Tensor>)norm1).forward(x);
        // attn1 is self-attention, with n1 as both query and context. attn2 then attends to the
        // text context. Each of the three steps normalizes first and adds back its input.
        Tensor x2 = x + attn1.Forward(n1, n1);
        Tensor n2 = ((Module<Tensor, Tensor>)norm2).forward(x2);
        Tensor x3 = x2 + attn2.Forward(n2, context);
        Tensor n3 = ((Module<Tensor, Tensor>)norm3).forward(x3);
        return x3 + ff.Forward(n3);
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.SealedAttribute(true)]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public sealed class UnetDownsample : Module
    {
      internal Conv2d op;
      internal int initialized;
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        return ((Module<Tensor, Tensor>)op).forward(x);
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.SealedAttribute(true)]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public sealed class UnetUpsample : Module
    {
      internal Conv2d conv;
      internal int initialized;
      public Tensor Forward(Tensor x)
      {
        if (initialized < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        return ((Module<Tensor, Tensor>)conv).forward(torch.nn.functional.interpolate(x, (long[])null, new double[2]{ 2.0, 2.0 }, InterpolationMode.Nearest, (bool?)null, false, false));
      }
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class UnetModel : Module
    {
      internal Cyvivex.Image.ScratchSdModels.SdUnetConfig config;
      internal int[] mult;
      internal int modelCh;
      internal Sequential time_embed;
      internal ModuleList<torch.nn.Module> input_blocks;
      internal ModuleList<torch.nn.Module> middle_block;
      internal ModuleList<torch.nn.Module> output_blocks;
      internal Sequential @out;
      internal int initialized;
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
      /// level must lie within mult, or IndexOutOfRangeException is thrown. Sd15: 320 * 4 = 1280 at
      /// level 3.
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
      internal ModuleList<Cyvivex.Image.ScratchSdModels.ClipEncoderLayer> layers;
      internal int initialized;
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeDownLevel : Module
    {
      internal ModuleList<Cyvivex.Image.ScratchSdModels.VaeResBlock> block;
      internal Cyvivex.Image.ScratchSdModels.VaeDownsample downsample;
      internal int initialized;
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class VaeUpLevel : Module
    {
      internal ModuleList<Cyvivex.Image.ScratchSdModels.VaeResBlock> block;
      internal Cyvivex.Image.ScratchSdModels.VaeUpsample upsample;
      internal int initialized;
    }
  }
}
