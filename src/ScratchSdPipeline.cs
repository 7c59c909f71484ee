using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using SkiaSharp;
using TorchSharp;
using static TorchSharp.torch;
using torch = TorchSharp.torch;
namespace Cyvivex.Image
{
  /// <summary>
  /// The scratch command's engine: Stable Diffusion 1.5 on the project's own TorchSharp modules
  /// (ScratchSdModels), loaded from a single-file safetensors checkpoint.
  /// </summary>
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static partial class ScratchSdPipeline
  {
    // ===== Parameters, sampler kind and progress =====
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    public sealed class ScratchSamplerKind : IEquatable<Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind>, IStructuralEquatable, IComparable<Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind>, IComparable, IStructuralComparable
    {
      public static class Tags
      {
        public const int Ddpm = 0;
        public const int Ddim = 1;
      }
      internal readonly int _tag;
      internal static readonly Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind _unique_Ddpm = new Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind(0);
      internal static readonly Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind _unique_Ddim = new Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind(1);
      internal ScratchSamplerKind(int _tag)
      {
        this._tag = _tag;
      }
      public int Tag => _tag;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
      public static Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind Ddpm => _unique_Ddpm;
      public bool IsDdpm => _tag == 0;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
      public static Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind Ddim => _unique_Ddim;
      public bool IsDdim => _tag == 1;
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind, string>>(new PrintfFormat<FSharpFunc<Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind, string>, Unit, string, string, Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind>("%+A")).Invoke(this);
      }
      /// <summary>
      /// Cases order by declaration: Ddpm before Ddim. null sorts first.
      /// </summary>
      public int CompareTo(Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind obj)
      {
        if (obj == null)
        {
          return 1;
        }
        return ((_tag > obj._tag) ? 1 : 0) - ((_tag < obj._tag) ? 1 : 0);
      }
      public int CompareTo(object obj) => this.CompareTo((Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind)obj);
      public int CompareTo(object obj, IComparer comp) => this.CompareTo((Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind)obj);
      public int GetHashCode(IEqualityComparer comp) => _tag;
      public sealed override int GetHashCode() => _tag;
      public bool Equals(Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind obj) => obj != null && _tag == obj._tag;
      public bool Equals(object obj, IEqualityComparer comp) => this.Equals(obj as Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind);
      public sealed override bool Equals(object obj) => this.Equals(obj as Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind);
    }
    /// <summary>
    /// Field by field in declaration order with F# generic comparison through comp; the first
    /// non-zero result wins.
    /// </summary>
    internal static int compareFields(IComparer comp, object[] a, object[] b)
    {
      for (int i = 0; i < a.Length; i++)
      {
        int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<object>(comp, a[i], b[i]);
        if (num != 0)
        {
          return num;
        }
      }
      return 0;
    }
    internal static bool equalsFields(IEqualityComparer comp, object[] a, object[] b)
    {
      for (int i = 0; i < a.Length; i++)
      {
        if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<object>(comp, a[i], b[i]))
        {
          return false;
        }
      }
      return true;
    }
    /// <summary>
    /// Folds every field, last declared first, like the compiled record hashes.
    /// </summary>
    internal static int hashFields(IEqualityComparer comp, object[] a)
    {
      int num = 0;
      for (int i = a.Length - 1; i >= 0; i--)
      {
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<object>(comp, a[i]) + ((num << 6) + (num >> 2)));
      }
      return num;
    }
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class ScratchGenerateParams : IEquatable<Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams>, IStructuralEquatable, IComparable<Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams>, IComparable, IStructuralComparable
    {
      internal string prompt;
      internal string negative;
      internal int steps;
      internal float cfg;
      internal long seed;
      internal int width;
      internal int height;
      internal FSharpOption<string> initImage;
      internal float strength;
      internal Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind sampler;
      internal int previewEvery;
      public ScratchGenerateParams(string prompt, string negative, int steps, float cfg, long seed, int width, int height, FSharpOption<string> initImage, float strength, Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind sampler, int previewEvery)
      {
        this.prompt = prompt;
        this.negative = negative;
        this.steps = steps;
        this.cfg = cfg;
        this.seed = seed;
        this.width = width;
        this.height = height;
        this.initImage = initImage;
        this.strength = strength;
        this.sampler = sampler;
        this.previewEvery = previewEvery;
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public string Prompt => prompt;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public string Negative => negative;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public int Steps => steps;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public float Cfg => cfg;
      /// <summary>
      /// -1 asks for a random seed.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
      public long Seed => seed;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
      public int Width => width;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
      public int Height => height;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
      public FSharpOption<string> InitImage => initImage;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
      public float Strength => strength;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
      public Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind Sampler => sampler;
      /// <summary>
      /// 0 writes no previews.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
      public int PreviewEvery => previewEvery;
      internal object[] fields() => new object[11]{ prompt, negative, steps, cfg, seed, width, height, initImage, strength, sampler, previewEvery };
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams, string>>(new PrintfFormat<FSharpFunc<Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams, string>, Unit, string, string, Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams>("%+A")).Invoke(this);
      }
      public int CompareTo(Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams obj) => (obj == null) ? 1 : Cyvivex.Image.ScratchSdPipeline.compareFields(LanguagePrimitives.GenericComparer, this.fields(), obj.fields());
      public int CompareTo(object obj) => this.CompareTo((Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams)obj);
      public int CompareTo(object obj, IComparer comp) => (obj == null) ? 1 : Cyvivex.Image.ScratchSdPipeline.compareFields(comp, this.fields(), ((Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams)obj).fields());
      public int GetHashCode(IEqualityComparer comp) => Cyvivex.Image.ScratchSdPipeline.hashFields(comp, this.fields());
      public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      public bool Equals(Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams obj, IEqualityComparer comp) => obj != null && Cyvivex.Image.ScratchSdPipeline.equalsFields(comp, this.fields(), obj.fields());
      public bool Equals(object obj, IEqualityComparer comp) => this.Equals(obj as Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams, comp);
      public bool Equals(Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams obj) => this.Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
      public sealed override bool Equals(object obj) => this.Equals(obj as Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams);
    }
    /// <summary>
    /// One report per denoising step: step counts from 1, totalSteps is the number of steps this
    /// run takes, preview the PNG when one was made at this step.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class ScratchProgress : IEquatable<Cyvivex.Image.ScratchSdPipeline.ScratchProgress>, IStructuralEquatable, IComparable<Cyvivex.Image.ScratchSdPipeline.ScratchProgress>, IComparable, IStructuralComparable
    {
      internal int step;
      internal int totalSteps;
      internal FSharpOption<byte[]> preview;
      public ScratchProgress(int step, int totalSteps, FSharpOption<byte[]> preview)
      {
        this.step = step;
        this.totalSteps = totalSteps;
        this.preview = preview;
      }
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public int Step => step;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public int TotalSteps => totalSteps;
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public FSharpOption<byte[]> Preview => preview;
      internal object[] fields() => new object[3]{ step, totalSteps, preview };
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Cyvivex.Image.ScratchSdPipeline.ScratchProgress, string>>(new PrintfFormat<FSharpFunc<Cyvivex.Image.ScratchSdPipeline.ScratchProgress, string>, Unit, string, string, Cyvivex.Image.ScratchSdPipeline.ScratchProgress>("%+A")).Invoke(this);
      }
      public int CompareTo(Cyvivex.Image.ScratchSdPipeline.ScratchProgress obj) => (obj == null) ? 1 : Cyvivex.Image.ScratchSdPipeline.compareFields(LanguagePrimitives.GenericComparer, this.fields(), obj.fields());
      public int CompareTo(object obj) => this.CompareTo((Cyvivex.Image.ScratchSdPipeline.ScratchProgress)obj);
      public int CompareTo(object obj, IComparer comp) => (obj == null) ? 1 : Cyvivex.Image.ScratchSdPipeline.compareFields(comp, this.fields(), ((Cyvivex.Image.ScratchSdPipeline.ScratchProgress)obj).fields());
      public int GetHashCode(IEqualityComparer comp) => Cyvivex.Image.ScratchSdPipeline.hashFields(comp, this.fields());
      public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      public bool Equals(Cyvivex.Image.ScratchSdPipeline.ScratchProgress obj, IEqualityComparer comp) => obj != null && Cyvivex.Image.ScratchSdPipeline.equalsFields(comp, this.fields(), obj.fields());
      public bool Equals(object obj, IEqualityComparer comp) => this.Equals(obj as Cyvivex.Image.ScratchSdPipeline.ScratchProgress, comp);
      public bool Equals(Cyvivex.Image.ScratchSdPipeline.ScratchProgress obj) => this.Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
      public sealed override bool Equals(object obj) => this.Equals(obj as Cyvivex.Image.ScratchSdPipeline.ScratchProgress);
    }
    /// <summary>
    /// What ScratchRun starts from before parsing flags: empty prompts, 20 DDIM steps, cfg 7.5, a
    /// random seed, 512x512, no init image, strength 0.75 (used only with an init image), no
    /// previews.
    /// </summary>
    public static Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams defaultParams
    {
      get
      {
        return new Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams("", "", 20, 7.5f, -1L, 512, 512, null, 0.75f, Cyvivex.Image.ScratchSdPipeline.ScratchSamplerKind.Ddim, 0);
      }
    }
    // ===== Noise schedule and sampler steps =====
    public const int TrainSteps = 1000;
    /// <summary>
    /// SD 1.5's scaled-linear schedule: betas = linspace(sqrt(0.00085), sqrt(0.012), 1000)^2, and
    /// alphasCumprod[t] = prod over s &lt;= t of (1 - betas[s]). [0] is 0.99915, [999] about 0.0047.
    /// </summary>
    internal static double[] alphasCumprod { get; } = Cyvivex.Image.ScratchSdPipeline.buildAlphasCumprod();
    internal static double[] buildAlphasCumprod()
    {
      double lo = Math.Sqrt(0.00085);
      double hi = Math.Sqrt(0.012);
      double[] result = new double[TrainSteps];
      double acc = 1.0;
      for (int t = 0; t < TrainSteps; t++)
      {
        double sqrtBeta = lo + (hi - lo) * t / (TrainSteps - 1);
        acc = acc * (1.0 - sqrtBeta * sqrtBeta);
        result[t] = acc;
      }
      return result;
    }
    /// <summary>
    /// The training timesteps a run of the given length visits, highest first, evenly spaced by
    /// 1000 / steps and ending at 0: 20 steps give 950, 900, ..., 50, 0.
    /// </summary>
    internal static int[] timesteps(int steps)
    {
      int ratio = TrainSteps / steps;
      int[] result = new int[steps];
      for (int i = 0; i < steps; i++)
      {
        result[i] = (steps - 1 - i) * ratio;
      }
      return result;
    }
    /// <summary>
    /// Cumulative alpha after step i: the next visited timestep's, or 1 (a clean image) after the
    /// last one.
    /// </summary>
    internal static double alphaPrev(int[] ts, int i)
    {
      return (i + 1 < ts.Length) ? alphasCumprod[ts[i + 1]] : 1.0;
    }
    /// <summary>
    /// img2img's first step index: strength covers int(steps * strength) of the steps, counted from
    /// the end, so 20 steps at 0.75 start at index 5 and run 15; strength 1 runs them all, 0 none.
    /// </summary>
    internal static int startStep(int steps, float strength)
    {
      int initSteps = Math.Min((int)((double)steps * strength), steps);
      return Math.Max(steps - initSteps, 0);
    }
    /// <summary>
    /// Clean-image estimate from eps prediction: x0 = (x - sqrt(1 - acT) * eps) / sqrt(acT).
    /// </summary>
    internal static Tensor predictX0(Tensor x, Tensor eps, double acT)
    {
      return (x - eps * Math.Sqrt(1.0 - acT)) / Math.Sqrt(acT);
    }
    /// <summary>
    /// Deterministic DDIM step (eta 0): x_prev = sqrt(acPrev) * x0 + sqrt(1 - acPrev) * eps.
    /// Returns (x_prev, x0).
    /// </summary>
    internal static Tuple<Tensor, Tensor> ddimStep(Tensor x, Tensor eps, double acT, double acPrev)
    {
      Tensor x0 = Cyvivex.Image.ScratchSdPipeline.predictX0(x, eps, acT);
      return Tuple.Create(x0 * Math.Sqrt(acPrev) + eps * Math.Sqrt(1.0 - acPrev), x0);
    }
    /// <summary>
    /// Ancestral DDPM step over a possibly strided schedule (fixed-small variance): with
    /// a = acT / acPrev, the posterior mean is sqrt(acPrev) * (1 - a) / (1 - acT) * x0 +
    /// sqrt(a) * (1 - acPrev) / (1 - acT) * x, and noise is added with variance
    /// (1 - acPrev) / (1 - acT) * (1 - a), which is 0 on the last step (acPrev = 1). Returns (x_prev, x0).
    /// </summary>
    internal static Tuple<Tensor, Tensor> ddpmStep(Tensor x, Tensor eps, double acT, double acPrev, Tensor noise)
    {
      Tensor x0 = Cyvivex.Image.ScratchSdPipeline.predictX0(x, eps, acT);
      double alphaT = acT / acPrev;
      double coefX0 = Math.Sqrt(acPrev) * (1.0 - alphaT) / (1.0 - acT);
      double coefXt = Math.Sqrt(alphaT) * (1.0 - acPrev) / (1.0 - acT);
      double variance = (1.0 - acPrev) / (1.0 - acT) * (1.0 - alphaT);
      return Tuple.Create(x0 * coefX0 + x * coefXt + noise * Math.Sqrt(variance), x0);
    }
    // ===== Safetensors checkpoint =====
    /// <summary>
    /// Reads the header of a safetensors file: an 8-byte little-endian length, then that much JSON
    /// mapping each tensor name to its dtype, shape and [begin, end) byte range. The ranges count
    /// from the returned data start, the first byte after the header.
    /// </summary>
    internal static Tuple<Dictionary<string, Tuple<string, long[], long, long>>, long> readSafetensorsHeader(Stream fs)
    {
      byte[] lenBytes = new byte[8];
      fs.Position = 0L;
      fs.ReadExactly(lenBytes, 0, 8);
      long headerLen = BitConverter.ToInt64(lenBytes, 0);
      if (headerLen <= 0L || headerLen > fs.Length - 8L)
      {
        throw new Exception("Not a safetensors file: bad header length " + headerLen.ToString());
      }
      byte[] json = new byte[headerLen];
      fs.ReadExactly(json, 0, json.Length);
      Dictionary<string, Tuple<string, long[], long, long>> entries = new Dictionary<string, Tuple<string, long[], long, long>>();
      using (JsonDocument doc = JsonDocument.Parse(json))
      {
        foreach (JsonProperty prop in doc.RootElement.EnumerateObject())
        {
          if (prop.Name == "__metadata__")
          {
            continue;
          }
          long[] shape = prop.Value.GetProperty("shape").EnumerateArray().Select(e => e.GetInt64()).ToArray();
          JsonElement offsets = prop.Value.GetProperty("data_offsets");
          entries[prop.Name] = Tuple.Create(prop.Value.GetProperty("dtype").GetString(), shape, offsets[0].GetInt64(), offsets[1].GetInt64());
        }
      }
      return Tuple.Create(entries, 8L + headerLen);
    }
    internal static string shapeText(long[] shape)
    {
      return "[" + string.Join(", ", shape) + "]";
    }
    /// <summary>
    /// Copies the checkpoint tensor prefix + name into every parameter of module, one tensor at a
    /// time (seek, read, copy with conversion to F32). A missing key, another shape or another
    /// dtype is refused with the tensor's name; checkpoint keys the module does not have are
    /// ignored.
    /// </summary>
    internal static void loadInto(Stream fs, Dictionary<string, Tuple<string, long[], long, long>> entries, long dataStart, string prefix, torch.nn.Module module)
    {
      foreach ((string name, TorchSharp.Modules.Parameter param) in module.named_parameters(true))
      {
        string key = prefix + name;
        Tuple<string, long[], long, long> entry;
        if (!entries.TryGetValue(key, out entry))
        {
          throw new Exception("Checkpoint has no tensor '" + key + "'");
        }
        if (!entry.Item2.SequenceEqual(param.shape))
        {
          throw new Exception("Checkpoint tensor '" + key + "' has shape " + Cyvivex.Image.ScratchSdPipeline.shapeText(entry.Item2) + ", the model expects " + Cyvivex.Image.ScratchSdPipeline.shapeText(param.shape));
        }
        long count = param.numel();
        int bytesPerValue = (entry.Item1 == "F32") ? 4 : ((entry.Item1 == "F16" || entry.Item1 == "BF16") ? 2 : 0);
        if (bytesPerValue == 0)
        {
          throw new Exception("Checkpoint tensor '" + key + "' has dtype " + entry.Item1 + "; only F32, F16 and BF16 are read");
        }
        if (entry.Item4 - entry.Item3 != count * bytesPerValue)
        {
          throw new Exception("Checkpoint tensor '" + key + "' has " + (entry.Item4 - entry.Item3).ToString() + " bytes for " + count.ToString() + " " + entry.Item1 + " values");
        }
        fs.Position = dataStart + entry.Item3;
        byte[] raw = new byte[count * bytesPerValue];
        fs.ReadExactly(raw, 0, raw.Length);
        ScalarType dtype = (entry.Item1 == "F32") ? ScalarType.Float32 : ((entry.Item1 == "F16") ? ScalarType.Float16 : ScalarType.BFloat16);
        using (torch.no_grad())
        {
          using (Tensor t = torch.empty(param.shape, dtype, (Device)null, false, (string[])null))
          {
            // The stored little-endian bytes go in as they are; copy_ converts F16/BF16 to F32.
            t.bytes = raw;
            param.copy_(t, false);
          }
        }
      }
    }
    /// <summary>
    /// Builds the three models from their configs and fills them from one SD 1.5 checkpoint:
    /// cond_stage_model.transformer.* (CLIP), first_stage_model.* (VAE), model.diffusion_model.*
    /// (U-Net). The models come back in eval mode.
    /// </summary>
    public static Tuple<Cyvivex.Image.ScratchSdModels.ClipTextModel, Cyvivex.Image.ScratchSdModels.VaeModel, Cyvivex.Image.ScratchSdModels.UnetModel> loadModels(string path, Cyvivex.Image.ScratchSdModels.SdClipConfig clipConfig, Cyvivex.Image.ScratchSdModels.SdVaeConfig vaeConfig, Cyvivex.Image.ScratchSdModels.SdUnetConfig unetConfig)
    {
      Cyvivex.Image.ScratchSdModels.ClipTextModel clip = new Cyvivex.Image.ScratchSdModels.ClipTextModel(clipConfig);
      Cyvivex.Image.ScratchSdModels.VaeModel vae = new Cyvivex.Image.ScratchSdModels.VaeModel(vaeConfig);
      Cyvivex.Image.ScratchSdModels.UnetModel unet = new Cyvivex.Image.ScratchSdModels.UnetModel(unetConfig);
      using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        Tuple<Dictionary<string, Tuple<string, long[], long, long>>, long> header = Cyvivex.Image.ScratchSdPipeline.readSafetensorsHeader(fs);
        Cyvivex.Image.ScratchSdPipeline.loadInto(fs, header.Item1, header.Item2, "cond_stage_model.transformer.", clip);
        Cyvivex.Image.ScratchSdPipeline.loadInto(fs, header.Item1, header.Item2, "first_stage_model.", vae);
        Cyvivex.Image.ScratchSdPipeline.loadInto(fs, header.Item1, header.Item2, "model.diffusion_model.", unet);
      }
      clip.eval();
      vae.eval();
      unet.eval();
      return Tuple.Create(clip, vae, unet);
    }
    // ===== Images =====
    /// <summary>
    /// [1, 3, H, W] in [-1, 1] to PNG bytes.
    /// </summary>
    internal static byte[] encodePng(Tensor image)
    {
      int h = (int)image.shape[2];
      int w = (int)image.shape[3];
      byte[] rgb;
      using (torch.NewDisposeScope())
      {
        Tensor u8 = ((image[0] + 1.0) * 127.5).clamp(TorchSharp.ScalarExtensionMethods.ToScalar(0f), TorchSharp.ScalarExtensionMethods.ToScalar(255f)).round().to_type(ScalarType.Byte).permute(new long[3]{ 1L, 2L, 0L }).contiguous();
        rgb = u8.data<byte>().ToArray();
      }
      byte[] rgba = new byte[w * h * 4];
      for (int i = 0; i < w * h; i++)
      {
        rgba[4 * i] = rgb[3 * i];
        rgba[4 * i + 1] = rgb[3 * i + 1];
        rgba[4 * i + 2] = rgb[3 * i + 2];
        rgba[4 * i + 3] = 255;
      }
      using (SKBitmap bmp = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Opaque)))
      {
        Marshal.Copy(rgba, 0, bmp.GetPixels(), rgba.Length);
        using (SKData data = bmp.Encode(SKEncodedImageFormat.Png, 100))
        {
          return data.ToArray();
        }
      }
    }
    /// <summary>
    /// A PNG or JPEG file, scaled to width x height, as [1, 3, height, width] in [-1, 1].
    /// </summary>
    internal static Tensor loadImage(string path, int width, int height)
    {
      byte[] rgba;
      using (SKBitmap src = SKBitmap.Decode(path))
      {
        if (src == null)
        {
          throw new Types.ImageException(Types.ImageError.NewSourceImageInvalid(path, "not a readable PNG or JPEG image"));
        }
        using (SKBitmap dst = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul)))
        using (SKCanvas canvas = new SKCanvas(dst))
        using (SKPaint paint = new SKPaint { FilterQuality = SKFilterQuality.High })
        {
          canvas.DrawBitmap(src, new SKRect(0f, 0f, width, height), paint);
          canvas.Flush();
          rgba = dst.Bytes;
        }
      }
      float[] chw = new float[3 * width * height];
      int plane = width * height;
      for (int i = 0; i < plane; i++)
      {
        for (int c = 0; c < 3; c++)
        {
          chw[c * plane + i] = rgba[4 * i + c] / 127.5f - 1f;
        }
      }
      return torch.tensor(chw, new long[4]{ 1L, 3L, height, width }, (ScalarType?)null, (Device)null, false, (string[])null);
    }
    // ===== Generation =====
    /// <summary>
    /// The prompt's ids (start, pieces, end) padded with the end id to the 77 the text model takes.
    /// </summary>
    internal static long[] encodePrompt(Cyvivex.Image.ScratchSdTokenizer.ClipTokenizer tok, string text)
    {
      long[] ids = Enumerable.Repeat((long)tok.eosId, Cyvivex.Image.ScratchSdTokenizer.ClipMaxTokens).ToArray();
      int i = 0;
      foreach (int id in Cyvivex.Image.ScratchSdTokenizer.encode(tok, text))
      {
        ids[i] = id;
        i = i + 1;
      }
      return ids;
    }
    /// <summary>
    /// Refuses what the models cannot run: steps outside 1..1000, cfg &lt;= 0, strength outside
    /// [0, 1], and sizes that do not divide by the VAE factor (8 for Sd15) times the U-Net's
    /// 2^(levels - 1) (64 in all for Sd15).
    /// </summary>
    internal static void checkParams(Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams p, Cyvivex.Image.ScratchSdModels.SdVaeConfig vaeConfig, Cyvivex.Image.ScratchSdModels.SdUnetConfig unetConfig)
    {
      if (p.steps <= 0 || p.steps > TrainSteps)
      {
        throw new Types.ImageException(Types.ImageError.NewInvalidSteps(p.steps));
      }
      if (!(p.cfg > 0f))
      {
        throw new Types.ImageException(Types.ImageError.NewInvalidCfgScale(p.cfg));
      }
      if (!(p.strength >= 0f && p.strength <= 1f))
      {
        throw new Types.ImageException(Types.ImageError.NewInvalidStrength(p.strength));
      }
      int vaeFactor = 1 << (vaeConfig.channelMult.Length - 1);
      int multiple = vaeFactor << (unetConfig.channelMult.Length - 1);
      if (p.width <= 0 || p.height <= 0 || p.width % multiple != 0 || p.height % multiple != 0)
      {
        throw new Types.ImageException(Types.ImageError.NewInvalidDimensions(p.width, p.height, "width and height must be positive multiples of " + multiple.ToString() + " (the VAE scales by " + vaeFactor.ToString() + ", the U-Net halves the latent " + (unetConfig.channelMult.Length - 1).ToString() + " times)"));
      }
    }
    /// <summary>
    /// The one-line refusals before anything is loaded: a missing model file, tokenizer folder or
    /// init image, and parameters the SD 1.5 models cannot run.
    /// </summary>
    public static void checkInputs(string modelPath, string tokenizerDir, Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams p)
    {
      if (string.IsNullOrEmpty(modelPath) || !File.Exists(modelPath))
      {
        throw new Types.ImageException(Types.ImageError.NewModelNotFound(modelPath ?? ""));
      }
      if (string.IsNullOrEmpty(tokenizerDir) || !Directory.Exists(tokenizerDir))
      {
        throw new Exception("Tokenizer folder not found: " + tokenizerDir);
      }
      if (p.initImage != null && !File.Exists(p.initImage.Value))
      {
        throw new Types.ImageException(Types.ImageError.NewSourceImageNotFound(p.initImage.Value));
      }
      Cyvivex.Image.ScratchSdPipeline.checkParams(p, Cyvivex.Image.ScratchSdModels.SdVaeConfig.Sd15, Cyvivex.Image.ScratchSdModels.SdUnetConfig.Sd15);
    }
    /// <summary>
    /// Runs one generation with loaded models and returns the PNG. The seed must be concrete (not
    /// -1). Classifier-free guidance runs the negative and the positive prompt as one batch of two;
    /// eps = neg + cfg * (pos - neg). Each step's tensors live in their own dispose scope, so memory
    /// stays flat over the run. progress gets every step; with previewEvery n, every n-th step also
    /// carries a PNG of the current x0 estimate.
    /// </summary>
    public static byte[] generateWith(Cyvivex.Image.ScratchSdModels.ClipTextModel clip, Cyvivex.Image.ScratchSdModels.VaeModel vae, Cyvivex.Image.ScratchSdModels.UnetModel unet, Cyvivex.Image.ScratchSdTokenizer.ClipTokenizer tok, Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams p, FSharpFunc<Cyvivex.Image.ScratchSdPipeline.ScratchProgress, Unit> progress)
    {
      Cyvivex.Image.ScratchSdPipeline.checkParams(p, vae.Config, unet.Config);
      int vaeFactor = 1 << (vae.Config.channelMult.Length - 1);
      long[] latentShape = new long[4]{ 1L, unet.Config.latentChannels, p.height / vaeFactor, p.width / vaeFactor };
      int[] ts = Cyvivex.Image.ScratchSdPipeline.timesteps(p.steps);
      int start = (p.initImage == null) ? 0 : Cyvivex.Image.ScratchSdPipeline.startStep(p.steps, p.strength);
      using (torch.no_grad())
      using (torch.NewDisposeScope())
      {
        torch.Generator gen = new torch.Generator((ulong)p.seed, (Device)null);
        long[] negIds = Cyvivex.Image.ScratchSdPipeline.encodePrompt(tok, p.negative);
        long[] posIds = Cyvivex.Image.ScratchSdPipeline.encodePrompt(tok, p.prompt);
        Tensor tokens = torch.tensor(negIds.Concat(posIds).ToArray(), new long[2]{ 2L, negIds.Length }, (ScalarType?)null, (Device)null, false, (string[])null);
        Tensor context = clip.Forward(tokens);
        Tensor noise = torch.randn(latentShape, ScalarType.Float32, (Device)null, false, gen, (string[])null);
        Tensor x;
        if (p.initImage == null)
        {
          x = noise;
        }
        else
        {
          // img2img: the init image's latent, noised forward to the first timestep this run visits.
          Tensor posterior = torch.randn(latentShape, ScalarType.Float32, (Device)null, false, gen, (string[])null);
          Tensor init = vae.Encode(Cyvivex.Image.ScratchSdPipeline.loadImage(p.initImage.Value, p.width, p.height), posterior);
          if (start < p.steps)
          {
            double ac = alphasCumprod[ts[start]];
            x = init * Math.Sqrt(ac) + noise * Math.Sqrt(1.0 - ac);
          }
          else
          {
            x = init;
          }
        }
        int total = p.steps - start;
        for (int i = start; i < p.steps; i++)
        {
          using (torch.NewDisposeScope())
          {
            double acT = alphasCumprod[ts[i]];
            double acPrev = Cyvivex.Image.ScratchSdPipeline.alphaPrev(ts, i);
            Tensor t = torch.tensor(new float[2]{ ts[i], ts[i] }, (ScalarType?)null, (Device)null, false, (string[])null);
            Tensor[] epsPair = unet.Forward(torch.cat(new Tensor[2]{ x, x }, 0L), t, context).chunk(2L, 0L);
            Tensor eps = epsPair[0] + (epsPair[1] - epsPair[0]) * p.cfg;
            Tuple<Tensor, Tensor> stepped;
            if (p.sampler.IsDdpm)
            {
              stepped = Cyvivex.Image.ScratchSdPipeline.ddpmStep(x, eps, acT, acPrev, torch.randn(latentShape, ScalarType.Float32, (Device)null, false, gen, (string[])null));
            }
            else
            {
              stepped = Cyvivex.Image.ScratchSdPipeline.ddimStep(x, eps, acT, acPrev);
            }
            int step = i - start + 1;
            FSharpOption<byte[]> preview = (p.previewEvery > 0 && step % p.previewEvery == 0) ? FSharpOption<byte[]>.Some(Cyvivex.Image.ScratchSdPipeline.encodePng(vae.Decode(stepped.Item2))) : null;
            Tensor previous = x;
            x = stepped.Item1.MoveToOuterDisposeScope();
            previous.Dispose();
            progress.Invoke(new Cyvivex.Image.ScratchSdPipeline.ScratchProgress(step, total, preview));
          }
        }
        return Cyvivex.Image.ScratchSdPipeline.encodePng(vae.Decode(x));
      }
    }
    /// <summary>
    /// The scratch command's generation: checks the inputs, loads the SD 1.5 models and the
    /// tokenizer, resolves a -1 seed to a random one and returns the PNG bytes. This build carries
    /// no CUDA, so --gpu runs on the CPU after a note on stderr.
    /// </summary>
    public static byte[] generate(string modelPath, string tokenizerDir, bool gpu, bool verbose, Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams p, FSharpFunc<Cyvivex.Image.ScratchSdPipeline.ScratchProgress, Unit> progress)
    {
      Cyvivex.Image.ScratchSdPipeline.checkInputs(modelPath, tokenizerDir, p);
      if (gpu)
      {
        PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Error, new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Note: --gpu needs CUDA, which this build of the scratch engine does not carry; running on the CPU."));
      }
      Cyvivex.Image.ScratchSdTokenizer.ClipTokenizer tok = Cyvivex.Image.ScratchSdTokenizer.ClipTokenizer.FromFolder(tokenizerDir);
      System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
      Tuple<Cyvivex.Image.ScratchSdModels.ClipTextModel, Cyvivex.Image.ScratchSdModels.VaeModel, Cyvivex.Image.ScratchSdModels.UnetModel> models = Cyvivex.Image.ScratchSdPipeline.loadModels(modelPath, Cyvivex.Image.ScratchSdModels.SdClipConfig.Sd15, Cyvivex.Image.ScratchSdModels.SdVaeConfig.Sd15, Cyvivex.Image.ScratchSdModels.SdUnetConfig.Sd15);
      long seed = (p.seed == -1L) ? new Random().Next() : p.seed;
      if (verbose)
      {
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<long, Unit>>(Console.Error, new PrintfFormat<FSharpFunc<long, Unit>, TextWriter, Unit, Unit, long>("Loaded checkpoint in %dms")).Invoke(watch.ElapsedMilliseconds);
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<long, Unit>>(Console.Error, new PrintfFormat<FSharpFunc<long, Unit>, TextWriter, Unit, Unit, long>("Seed: %d")).Invoke(seed);
      }
      Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams seeded = new Cyvivex.Image.ScratchSdPipeline.ScratchGenerateParams(p.prompt, p.negative, p.steps, p.cfg, seed, p.width, p.height, p.initImage, p.strength, p.sampler, p.previewEvery);
      return Cyvivex.Image.ScratchSdPipeline.generateWith(models.Item1, models.Item2, models.Item3, tok, seeded, progress);
    }
  }
}
