/*
 * Tests a from-scratch Stable Diffusion path on tiny models: the CLIP tokenizer, hand-checked DDIM
 * and DDPM step arithmetic, the noise schedule and img2img start step, U-Net parameter names and
 * shapes, checkpoint loading, and the whole generate pipeline. The helpers write a tokenizer
 * folder (vocab.json plus ranked merges) and a safetensors-style checkpoint built from freshly
 * initialized modules. Because the U-Net is written at half precision, the loader test can compare
 * the loaded weights with the source module's values rounded to half.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using SkiaSharp;
using TorchSharp;
using Xunit;
using static Cyvivex.Image.ScratchSdModels;
using static Cyvivex.Image.ScratchSdPipeline;
using static TorchSharp.torch;

namespace Cyvivex.Image.Tests
{
    public class ScratchTests
    {
        /// <summary>
        /// Builds the F# lists that the config constructors take.
        /// </summary>
        static FSharpList<int> L(params int[] xs) => ListModule.OfArray(xs);

        // Tiny stand-ins for the Sd15 presets: 4 VAE levels keep the /8 latent, 2 U-Net levels
        // make sizes multiples of 16.
        static readonly SdClipConfig Clip = new SdClipConfig(12, 77, 16, 1, 2);
        static readonly SdVaeConfig Vae = new SdVaeConfig(8, L(1, 1, 1, 1), 1, 4, 4);
        static readonly SdUnetConfig Unet = new SdUnetConfig(16, L(1, 2), 1, SetModule.OfArray(new[] { 0 }), 2, 16, 4, 4);

        /// <summary>
        /// A GUID-named folder per call keeps tests from sharing files; nothing deletes it
        /// afterwards.
        /// </summary>
        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "scratch-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string WriteTokenizer(string dir)
        {
            // Id 0 opens every prompt and id 1 both closes and pads it; ids 8 and 4 are the ones
            // the tokenizer test expects for "abc" and "a".
            var vocab = new Dictionary<string, int>
            {
                ["<|startoftext|>"] = 0, ["<|endoftext|>"] = 1, ["a"] = 2, ["b"] = 3, ["a</w>"] = 4,
                ["c</w>"] = 5, ["ab"] = 6, ["bc</w>"] = 7, ["abc</w>"] = 8,
            };
            File.WriteAllText(Path.Combine(dir, "vocab.json"), JsonSerializer.Serialize(vocab));
            // Merge rank follows line order after the "#version" header, so (a,b) ranks above
            // (b,c</w>), which ranks above (ab,c</w>).
            File.WriteAllText(Path.Combine(dir, "merges.txt"), "#version: 0.2\na b\nb c</w>\nab c</w>\n");
            return dir;
        }

        // Writes every parameter under its checkpoint prefix; F16 parts are rounded to half.
        static void WriteCheckpoint(string path, params (string prefix, torch.nn.Module module, bool f16)[] parts)
        {
            // Parameters go under their prefixed names next to this metadata entry, and their byte
            // ranges are relative to the start of the data section.
            var header = new Dictionary<string, object> { ["__metadata__"] = new { format = "pt" } };
            var blobs = new List<byte[]>();
            // Running byte offset into the data section; for example, a 12x16 F32 weight takes 768
            // bytes, so the first one gets [0, 768) and the next starts at 768.
            long offset = 0;
            foreach (var (prefix, module, f16) in parts)
                foreach (var (name, p) in module.named_parameters())
                {
                    float[] v = p.data<float>().ToArray();
                    // F16 stores each value cast to Half at 2 bytes each; F32 reuses the float
                    // array's own bytes.
                    byte[] b = f16 ? v.SelectMany(f => BitConverter.GetBytes((Half)f)).ToArray() : MemoryMarshal.AsBytes(v.AsSpan()).ToArray();
                    header[prefix + name] = new { dtype = f16 ? "F16" : "F32", shape = p.shape, data_offsets = new[] { offset, offset + b.Length } };
                    blobs.Add(b);
                    offset += b.Length;
                }
            byte[] json = JsonSerializer.SerializeToUtf8Bytes(header);
            using var fs = File.Create(path);
            // Layout is an 8-byte header length, the JSON header, then the blobs in the same order
            // their offsets were assigned; writing them in a different order would break every
            // data_offsets range.
            fs.Write(BitConverter.GetBytes((long)json.Length));
            fs.Write(json);
            foreach (var b in blobs) fs.Write(b);
        }

        /// <summary>
        /// Hands back the U-Net through out so callers can compare loaded weights with it; only the
        /// U-Net part is written as F16.
        /// </summary>
        static string WriteTinyCheckpoint(string dir, SdClipConfig clip, out UnetModel unet)
        {
            string path = Path.Combine(dir, "tiny.safetensors");
            unet = new UnetModel(Unet);
            WriteCheckpoint(path, ("cond_stage_model.transformer.", new ClipTextModel(clip), false),
                ("first_stage_model.", new VaeModel(Vae), false), ("model.diffusion_model.", unet, true));
            return path;
        }

        /// <summary>
        /// Flattens the tensor and reads its first element as a float.
        /// </summary>
        static float Scalar1(Tensor t) => t.reshape(-1)[0].ToSingle();

        [Fact]
        public void Tokenizer_reads_hf_folder_applies_merges_by_rank_and_pads_to_77()
        {
            var tok = ScratchSdTokenizer.ClipTokenizer.FromFolder(WriteTokenizer(TempDir()));
            // "abc": (a,b) outranks (b,c</w>), then (ab,c</w>) merges; "a" is a one-piece word.
            long[] ids = encodePrompt(tok, "  ABC   a ");
            // Uppercase input and extra spaces still give start 0, "abc</w>" 8, "a</w>" 4, then 74
            // pad ids, for 77 in total.
            Assert.Equal(new long[] { 0, 8, 4 }.Concat(Enumerable.Repeat(1L, 74)), ids);
        }

        [Fact]
        public void Ddim_step_matches_hand_worked_values()
        {
            // x0 = (1 - sqrt(0.75) * 0.5) / 0.5 = 2 - sqrt(0.75); x_prev = 0.8 * x0 + 0.6 * 0.5.
            var (xPrev, x0) = ddimStep(torch.ones(1), torch.full(1, 0.5f), 0.25, 0.64);
            Assert.Equal(1.1339746f, Scalar1(x0), 5);
            Assert.Equal(1.2071797f, Scalar1(xPrev), 5);
        }

        [Fact]
        public void Ddpm_step_matches_hand_worked_values_and_adds_no_noise_on_the_last_step()
        {
            // a = 0.25 / 0.64; mean = 0.65 * x0 + 0.3 * x; variance = 0.48 * (1 - a) = 0.2925.
            var (xPrev, _) = ddpmStep(torch.ones(1), torch.full(1, 0.5f), 0.25, 0.64, torch.ones(1));
            Assert.Equal(1.5779162f, Scalar1(xPrev), 5);
            // With a previous cumulative alpha of 1.0 the variance factor becomes 0, the x0
            // coefficient becomes 1 and the x coefficient 0, so the result must equal x0 even
            // though the noise is ones.
            var (xLast, x0) = ddpmStep(torch.ones(1), torch.full(1, 0.5f), 0.25, 1.0, torch.ones(1));
            Assert.Equal(Scalar1(x0), Scalar1(xLast), 6);
        }

        [Fact]
        public void Schedule_is_sd15_scaled_linear_and_img2img_runs_the_last_steps()
        {
            Assert.Equal(0.99915, alphasCumprod[0], 6);
            Assert.Equal(0.0046601, alphasCumprod[999], 6);
            // Four steps over 1000 timesteps are spaced 250 apart, counting down to 0.
            Assert.Equal(new[] { 750, 500, 250, 0 }, timesteps(4));
            // Strength 0.75 of 20 steps skips 5 and runs the last 15; strength 1 runs all 20 and
            // strength 0 runs none.
            Assert.Equal(5, startStep(20, 0.75f));
            Assert.Equal(0, startStep(20, 1f));
            Assert.Equal(20, startStep(20, 0f));
        }

        [Fact]
        public void Unet_keeps_the_latent_shape_and_uses_ldm_checkpoint_names()
        {
            var unet = new UnetModel(Unet);
            // Checking names maps to shapes makes sure the module tree matches the LDM checkpoint
            // key layout that the loader looks up by name.
            var names = unet.named_parameters().ToDictionary(p => p.name, p => p.parameter.shape);
            Assert.Equal(new long[] { 16, 16 }, names["input_blocks.1.1.transformer_blocks.0.attn2.to_k.weight"]);
            Assert.Equal(new long[] { 16, 16, 3, 3 }, names["input_blocks.2.0.op.weight"]);
            Assert.Equal(new long[] { 32, 64, 1, 1 }, names["output_blocks.0.0.skip_connection.weight"]);
            Assert.Equal(new long[] { 32, 32, 3, 3 }, names["output_blocks.1.1.conv.weight"]);
            Assert.Equal(new long[] { 16, 16, 1, 1 }, names["output_blocks.3.1.proj_out.weight"]);
            // 256 = 2 * 4 * 32, so the feed-forward input projection is four times the 32-channel
            // width, doubled.
            Assert.Equal(new long[] { 256, 32 }, names["middle_block.1.transformer_blocks.0.ff.net.0.proj.weight"]);
            Assert.Equal(new long[] { 4, 16, 3, 3 }, names["out.2.weight"]);
            using (torch.no_grad())
            {
                // A batch of two with timesteps at both ends of the schedule; the context is 77
                // tokens wide with a width of 16, matching the Clip config.
                var eps = unet.Forward(torch.randn(2, 4, 8, 16), torch.tensor(new float[] { 999f, 0f }), torch.randn(2, 77, 16));
                Assert.Equal(new long[] { 2, 4, 8, 16 }, eps.shape);
            }
        }

        [Fact]
        public void Checkpoint_loader_refuses_a_shape_mismatch()
        {
            // The checkpoint is written with CLIP width 16 and loaded as width 24, so the first
            // mismatching key is the token embedding, and the message names that key and both
            // shapes.
            string path = WriteTinyCheckpoint(TempDir(), Clip, out _);
            var wider = new SdClipConfig(12, 77, 24, 1, 2);
            var ex = Assert.Throws<Exception>(() => loadModels(path, wider, Vae, Unet));
            Assert.Contains("'cond_stage_model.transformer.text_model.embeddings.token_embedding.weight' has shape [12, 16], the model expects [12, 24]", ex.Message);
        }

        [Fact]
        public void Pipeline_loads_a_checkpoint_and_makes_seeded_pngs_of_the_asked_size()
        {
            string dir = TempDir();
            string path = WriteTinyCheckpoint(dir, Clip, out UnetModel source);
            var tok = ScratchSdTokenizer.ClipTokenizer.FromFolder(WriteTokenizer(dir));
            var (clip, vae, unet) = loadModels(path, Clip, Vae, Unet);
            // F16 tensors come back as their half-rounded values, at the right offsets.
            var loaded = unet.named_parameters().ToDictionary(p => p.name, p => p.parameter);
            foreach (var (name, p) in source.named_parameters())
                Assert.Equal(p.data<float>().Select(f => (float)(Half)f), loaded[name].data<float>().ToArray());

            var reports = new List<ScratchProgress>();
            // Adapts the list's Add method to the F# function type that generateWith takes for
            // progress reports.
            var record = FuncConvert.FromAction<ScratchProgress>(reports.Add);
            // This text-to-image run reports with previews; the img2img run below sets the last
            // argument to 0 instead of 1 and gets none.
            var txt = new ScratchGenerateParams("abc", "", 2, 7.5f, 42L, 32, 16, null, 0.75f, ScratchSamplerKind.Ddpm, 1);
            byte[] png = generateWith(clip, vae, unet, tok, txt, record);
            using (var bmp = SKBitmap.Decode(png))
            {
                Assert.Equal(32, bmp.Width);
                Assert.Equal(16, bmp.Height);
            }
            // One report per sampling step, each carrying the total of 2.
            Assert.Equal(new[] { (1, 2), (2, 2) }, reports.Select(r => (r.step, r.totalSteps)));
            Assert.All(reports, r => Assert.NotNull(SKBitmap.Decode(r.preview.Value)));

            // img2img: strength 0.5 of 4 steps runs the last 2; the same seed gives the same image.
            string init = Path.Combine(dir, "init.png");
            File.WriteAllBytes(init, png);
            reports.Clear();
            // Strength 0.5 of 4 steps starts at step 2, so only 2 steps run and each report says 2
            // in total.
            var img = new ScratchGenerateParams("abc", "a", 4, 7.5f, 7L, 32, 16, FSharpOption<string>.Some(init), 0.5f, ScratchSamplerKind.Ddim, 0);
            byte[] first = generateWith(clip, vae, unet, tok, img, record);
            Assert.Equal(new[] { (1, 2), (2, 2) }, reports.Select(r => (r.step, r.totalSteps)));
            Assert.All(reports, r => Assert.Null(r.preview));
            // The same seed and inputs must reproduce identical PNG bytes.
            Assert.Equal(first, generateWith(clip, vae, unet, tok, img, record));
        }
    }
}
