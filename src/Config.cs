/*
 * Turns a command-line token list into immutable settings records for each generation or
 * captioning mode, plus a small output-settings record. Each parse function walks an FSharpList
 * from head to tail and matches the head token against known flags. On a match it rebuilds the
 * relevant record with one constructor argument replaced, so later flags win and the caller's
 * starting records are never edited. Value-taking flags consume two tokens, switches consume one,
 * and anything unmatched is skipped. Numeric and enum text goes through the small parse helpers,
 * whose exceptions escape the loop and abort the whole parse. CliConfig holds output path, format,
 * verbosity and an optional audio path, with ordinal equality, ordering and hashing over those
 * four fields.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;


namespace Cyvivex.Image
{
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class Config
    {
        /// <summary>
        /// Uses the invariant culture so the accepted text does not depend on the machine's locale.
        /// The default integer style allows surrounding whitespace and a leading sign but no
        /// decimal point or group separator. So "512" gives 512, "512.0" or "1,024" throws
        /// FormatException, and "3000000000" throws OverflowException.
        /// </summary>
        internal static int parseInt(string s) => int.Parse(s, global::System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Follows the same rules as parseInt but over the 64-bit range, so a seed such as
        /// "3000000000" parses where parseInt would overflow; a value past long.MaxValue still
        /// throws OverflowException.
        /// </summary>
        internal static long parseLong(string s) => long.Parse(s, global::System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// NumberStyles.Float accepts a sign, a decimal point and an exponent but no thousands
        /// separator, and the invariant culture fixes the decimal point to '.'. So "7.5" gives 7.5f
        /// and "1e-1" gives 0.1f on any locale, while "7,5" throws FormatException.
        /// </summary>
        internal static float parseFloat(string s) => float.Parse(s, global::System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Maps a sampler name to a Types.Sampler case by exact match after lowercasing, so
        /// "Euler_A", "EULERA" and "euler_a" all give EulerA, while "euler a" or "euler-a" fall
        /// through. Some cases accept two spellings, one with punctuation and one without. Any
        /// other text throws System.Exception, and no parse function catches it, so one bad
        /// --sampler value ends the whole argument parse.
        /// </summary>
        internal static Types.Sampler parseSampler(string s)
        {
            // ToLowerInvariant keeps the mapping identical on every locale; a culture-aware
            // lowercase could turn some letters into different characters under certain cultures
            // and miss a match.
            var p = s.ToLowerInvariant();

            if (string.Equals(p, "euler"))
            {
                return Types.Sampler.Euler;
            }
            else if (string.Equals(p, "euler_a") || string.Equals(p, "eulera"))
            {
                return Types.Sampler.EulerA;
            }
            else if (string.Equals(p, "heun"))
            {
                return Types.Sampler.Heun;
            }
            else if (string.Equals(p, "dpm2"))
            {
                return Types.Sampler.Dpm2;
            }
            else if (string.Equals(p, "dpm++2s") || string.Equals(p, "dpmpp2s"))
            {
                return Types.Sampler.DpmPlusPlus2s;
            }
            else if (string.Equals(p, "lcm"))
            {
                return Types.Sampler.Lcm;
            }
            else
            {
                // The message shows the lowercased form, not the text as typed, so "DDIM" is
                // reported as "ddim".
                throw new global::System.Exception("Unknown sampler: " + p);
            }
        }

        /// <summary>
        /// Maps a quantization name to a Types.Quantization case after lowercasing. "native" and
        /// "none" are synonyms, and each q-level accepts both its full name and a short form, so
        /// "Q8" and "q8_0" both give Q8_0. Unmatched text throws System.Exception, which propagates
        /// through whichever parser called it.
        /// </summary>
        internal static Types.Quantization parseQuantization(string s)
        {
            var p = s.ToLowerInvariant();

            if (string.Equals(p, "native") || string.Equals(p, "none"))
            {
                return Types.Quantization.Native;
            }
            else if (string.Equals(p, "f32"))
            {
                return Types.Quantization.F32;
            }
            else if (string.Equals(p, "f16"))
            {
                return Types.Quantization.F16;
            }
            else if (string.Equals(p, "q8_0") || string.Equals(p, "q8"))
            {
                return Types.Quantization.Q8_0;
            }
            else if (string.Equals(p, "q5_1") || string.Equals(p, "q5"))
            {
                return Types.Quantization.Q5_1;
            }
            else if (string.Equals(p, "q4_0") || string.Equals(p, "q4"))
            {
                return Types.Quantization.Q4_0;
            }
            else
            {
                throw new global::System.Exception("Unknown quantization: " + p);
            }
        }

        /// <summary>
        /// Accepts exactly three lowercased level names and, unlike the sampler and quantization
        /// parsers, has no short forms. So "Brief" works, but "b" or "short" throws
        /// System.Exception.
        /// </summary>
        internal static Types.CaptionDetail parseCaptionDetail(string s)
        {
            var p = s.ToLowerInvariant();

            if (string.Equals(p, "brief"))
            {
                return Types.CaptionDetail.Brief;
            }
            else if (string.Equals(p, "standard"))
            {
                return Types.CaptionDetail.Standard;
            }
            else if (string.Equals(p, "detailed"))
            {
                return Types.CaptionDetail.Detailed;
            }
            else
            {
                throw new global::System.Exception("Unknown detail level: " + p);
            }
        }

        /// <summary>
        /// Pulls the shared output options out of a token list. It returns the updated CliConfig
        /// together with every token it did not consume, in their original order, so a
        /// mode-specific parser can run on the leftovers. For example,
        /// ["--prompt","cat","--output","a.png"] yields outputPath "a.png" and leftovers
        /// ["--prompt","cat"].
        /// </summary>
        internal static Tuple<CliConfig, FSharpList<string>> parseCliOptions(CliConfig config, FSharpList<string> remaining, FSharpList<string> args)
        {
            // An empty FSharpList has a null TailOrNull, so this tests for a non-empty list. Every
            // branch below shortens args by one or two tokens, which guarantees the loop ends.
            while (args.TailOrNull is not null)
            {
                var flag = args.HeadOrDefault;
                var rest = args.TailOrNull;
                // True when at least one token follows the flag. It is checked before the flag
                // name, so --output or --format as the final token is not treated as a flag and
                // lands in the leftovers instead.
                var hasValue = rest.TailOrNull is not null;

                if (hasValue && string.Equals(flag, "--output"))
                {
                    config = new CliConfig(rest.HeadOrDefault, config.outputFormat, config.verbose, config.audioPath);
                    // Skips both the flag and its value. The value is taken as is, even if it
                    // starts with "--", so "--output --verbose" sets outputPath to "--verbose" and
                    // verbosity stays off.
                    args = rest.TailOrNull;
                }
                else if (hasValue && string.Equals(flag, "--format"))
                {
                    config = new CliConfig(config.outputPath, rest.HeadOrDefault, config.verbose, config.audioPath);
                    args = rest.TailOrNull;
                }
                else if (string.Equals(flag, "--verbose"))
                {
                    config = new CliConfig(config.outputPath, config.outputFormat, true, config.audioPath);
                    // --verbose is a switch and consumes only itself; repeating it changes nothing
                    // further.
                    args = rest;
                }
                else
                {
                    // Leftovers are prepended, which builds the list backwards at constant cost
                    // per token; the Reverse at the end restores input order. A value after an
                    // unrecognised flag also arrives here as its own token, so flag-value pairs
                    // stay adjacent in the output.
                    remaining = FSharpList<string>.Cons(flag, remaining);
                    args = rest;
                }
            }

            // The incoming remaining list is reversed together with the new tokens, so seeded
            // items come first but in the reverse of the order given: seeding [b; a] and then
            // reading x, y returns [a; b; x; y]. Passing an empty list gives the leftovers in
            // plain input order.
            return new Tuple<CliConfig, FSharpList<string>>(config, ListModule.Reverse(remaining));
        }

        /// <summary>
        /// Folds text-to-image flags into three records at once: model settings, generation
        /// parameters and output settings. Every match builds a new record with one constructor
        /// argument replaced and the rest copied, so a flag given twice keeps its last value and
        /// the records passed in stay as they were. Parse errors from the helpers escape, and no
        /// partial result is returned.
        /// </summary>
        internal static Tuple<Types.DiffusionModelConfig, Types.TextToImageParams, CliConfig> parseTextToImageArgs(Types.DiffusionModelConfig modelCfg, Types.TextToImageParams imgParams, CliConfig cliCfg, FSharpList<string> args)
        {
            while (args.TailOrNull is not null)
            {
                var flag = args.HeadOrDefault;
                var rest = args.TailOrNull;
                var hasValue = rest.TailOrNull is not null;
                // value and next are read before the code knows whether the flag takes a value.
                // When args has one element, rest is empty and HeadOrDefault yields the default
                // instead of throwing; the !hasValue branch below keeps that default from ever
                // being stored.
                var value = rest.HeadOrDefault;
                var next = rest.TailOrNull;

                // The two switches are tested before the !hasValue check so they still work as the
                // last token. --gpu sets the seventh argument to true, and no flag here sets it
                // back to false.
                if (string.Equals(flag, "--gpu"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, true);
                    args = rest;
                }
                else if (string.Equals(flag, "--verbose"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, cliCfg.outputFormat, true, cliCfg.audioPath);
                    args = rest;
                }
                else if (!hasValue)
                {
                    // Reached only for the final token when it is not a switch. A value-taking
                    // flag with nothing after it, or a stray value, is dropped, and the loop ends.
                    args = rest;
                }
                else if (string.Equals(flag, "--model"))
                {
                    // Replaces the first argument, modelPath, with the value exactly as typed; nothing
                    // here checks that the path exists.
                    modelCfg = new Types.DiffusionModelConfig(value, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--prompt"))
                {
                    imgParams = new Types.TextToImageParams(value, imgParams.negativePrompt, imgParams.size, imgParams.steps, imgParams.cfgScale, imgParams.seed, imgParams.sampler, imgParams.clipSkip, imgParams.batchCount);
                    args = next;
                }
                else if (string.Equals(flag, "--negative"))
                {
                    imgParams = new Types.TextToImageParams(imgParams.prompt, value, imgParams.size, imgParams.steps, imgParams.cfgScale, imgParams.seed, imgParams.sampler, imgParams.clipSkip, imgParams.batchCount);
                    args = next;
                }
                else if (string.Equals(flag, "--width"))
                {
                    var size = imgParams.size;
                    // Only the first ImageSize argument changes; the second is copied from the
                    // current size, so --width and --height compose in either order. Starting from
                    // ImageSize(512, 512), "--height 768 --width 1024" yields ImageSize(1024,
                    // 768).
                    imgParams = new Types.TextToImageParams(imgParams.prompt, imgParams.negativePrompt, new Types.ImageSize(parseInt(value), size.Height), imgParams.steps, imgParams.cfgScale, imgParams.seed, imgParams.sampler, imgParams.clipSkip, imgParams.batchCount);
                    args = next;
                }
                else if (string.Equals(flag, "--height"))
                {
                    var size = imgParams.size;
                    // Mirrors --width by keeping the first ImageSize argument, Width, and replacing
                    // the second. No range or multiple-of check is applied, so "--height 0" or a
                    // negative number is stored unchanged.
                    imgParams = new Types.TextToImageParams(imgParams.prompt, imgParams.negativePrompt, new Types.ImageSize(size.Width, parseInt(value)), imgParams.steps, imgParams.cfgScale, imgParams.seed, imgParams.sampler, imgParams.clipSkip, imgParams.batchCount);
                    args = next;
                }
                else if (string.Equals(flag, "--steps"))
                {
                    imgParams = new Types.TextToImageParams(imgParams.prompt, imgParams.negativePrompt, imgParams.size, parseInt(value), imgParams.cfgScale, imgParams.seed, imgParams.sampler, imgParams.clipSkip, imgParams.batchCount);
                    args = next;
                }
                else if (string.Equals(flag, "--cfg"))
                {
                    imgParams = new Types.TextToImageParams(imgParams.prompt, imgParams.negativePrompt, imgParams.size, imgParams.steps, parseFloat(value), imgParams.seed, imgParams.sampler, imgParams.clipSkip, imgParams.batchCount);
                    args = next;
                }
                else if (string.Equals(flag, "--seed"))
                {
                    // Uses parseLong, so seeds beyond the int range are accepted. A negative seed
                    // such as "-1" parses and is stored as is.
                    imgParams = new Types.TextToImageParams(imgParams.prompt, imgParams.negativePrompt, imgParams.size, imgParams.steps, imgParams.cfgScale, parseLong(value), imgParams.sampler, imgParams.clipSkip, imgParams.batchCount);
                    args = next;
                }
                else if (string.Equals(flag, "--sampler"))
                {
                    // parseSampler throws on an unknown name, which ends the whole parse rather
                    // than leaving the previous sampler in place.
                    imgParams = new Types.TextToImageParams(imgParams.prompt, imgParams.negativePrompt, imgParams.size, imgParams.steps, imgParams.cfgScale, imgParams.seed, parseSampler(value), imgParams.clipSkip, imgParams.batchCount);
                    args = next;
                }
                else if (string.Equals(flag, "--batch"))
                {
                    // Fills the ninth argument, batchCount, while --clip-skip fills the eighth, clipSkip.
                    // The branch order here does not follow constructor order, so match positions
                    // carefully when editing.
                    imgParams = new Types.TextToImageParams(imgParams.prompt, imgParams.negativePrompt, imgParams.size, imgParams.steps, imgParams.cfgScale, imgParams.seed, imgParams.sampler, imgParams.clipSkip, parseInt(value));
                    args = next;
                }
                else if (string.Equals(flag, "--clip-skip"))
                {
                    imgParams = new Types.TextToImageParams(imgParams.prompt, imgParams.negativePrompt, imgParams.size, imgParams.steps, imgParams.cfgScale, imgParams.seed, imgParams.sampler, parseInt(value), imgParams.batchCount);
                    args = next;
                }
                else if (string.Equals(flag, "--quantization"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, parseQuantization(value), modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--threads"))
                {
                    var threads = parseInt(value);
                    // Clamps to at least one: "8" stays 8, while "0" and "-4" both become 1. Text
                    // that is not an integer still throws inside parseInt before the clamp is
                    // reached.
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, 1 < threads ? threads : 1, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--vae"))
                {
                    // The value is wrapped in Some because the second argument is an option, and
                    // once set, no flag here resets it to None. --lora below does the same for the
                    // third argument, and only this text-to-image parser accepts --lora.
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, FSharpOption<string>.Some(value), modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--lora"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, FSharpOption<string>.Some(value), modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--output"))
                {
                    // Has the same effect as in parseCliOptions, so these output flags work
                    // whether or not the tokens were first passed through that function.
                    cliCfg = new CliConfig(value, cliCfg.outputFormat, cliCfg.verbose, cliCfg.audioPath);
                    args = next;
                }
                else if (string.Equals(flag, "--format"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, value, cliCfg.verbose, cliCfg.audioPath);
                    args = next;
                }
                else
                {
                    // Unknown tokens advance by one, not two, so the next token is examined as a
                    // possible flag; in "--foo --gpu" the --gpu still takes effect.
                    args = rest;
                }
            }

            return new Tuple<Types.DiffusionModelConfig, Types.TextToImageParams, CliConfig>(modelCfg, imgParams, cliCfg);
        }

        /// <summary>
        /// Runs the same loop as the text-to-image parser, adding --source and --strength and
        /// dropping --width, --height, --vae, --lora, --batch and --clip-skip. Those dropped flags
        /// fall to the final branch, so "--width 512" is skipped one token at a time.
        /// </summary>
        internal static Tuple<Types.DiffusionModelConfig, Types.ImageToImageParams, CliConfig> parseImageToImageArgs(Types.DiffusionModelConfig modelCfg, Types.ImageToImageParams imgParams, CliConfig cliCfg, FSharpList<string> args)
        {
            while (args.TailOrNull is not null)
            {
                var flag = args.HeadOrDefault;
                var rest = args.TailOrNull;
                var hasValue = rest.TailOrNull is not null;
                var value = rest.HeadOrDefault;
                var next = rest.TailOrNull;

                if (string.Equals(flag, "--gpu"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, true);
                    args = rest;
                }
                else if (string.Equals(flag, "--verbose"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, cliCfg.outputFormat, true, cliCfg.audioPath);
                    args = rest;
                }
                else if (!hasValue)
                {
                    args = rest;
                }
                else if (string.Equals(flag, "--model"))
                {
                    modelCfg = new Types.DiffusionModelConfig(value, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--prompt"))
                {
                    imgParams = new Types.ImageToImageParams(value, imgParams._negativePrompt, imgParams._sourceImagePath, imgParams._strength, imgParams._steps, imgParams._cfgScale, imgParams._seed, imgParams._sampler, imgParams._outputSize);
                    args = next;
                }
                else if (string.Equals(flag, "--source"))
                {
                    // Stores the path as the third argument, _sourceImagePath, exactly as typed; it is not
                    // opened or checked here.
                    imgParams = new Types.ImageToImageParams(imgParams._prompt, imgParams._negativePrompt, value, imgParams._strength, imgParams._steps, imgParams._cfgScale, imgParams._seed, imgParams._sampler, imgParams._outputSize);
                    args = next;
                }
                else if (string.Equals(flag, "--strength"))
                {
                    // No range is enforced here: "0.75" is stored as 0.75f, and "1.5" is stored
                    // unchanged.
                    imgParams = new Types.ImageToImageParams(imgParams._prompt, imgParams._negativePrompt, imgParams._sourceImagePath, parseFloat(value), imgParams._steps, imgParams._cfgScale, imgParams._seed, imgParams._sampler, imgParams._outputSize);
                    args = next;
                }
                else if (string.Equals(flag, "--negative"))
                {
                    // Writes the second argument, _negativePrompt, even though --source, the third,
                    // is matched earlier in the chain. Branch order does not matter because each flag name is
                    // distinct.
                    imgParams = new Types.ImageToImageParams(imgParams._prompt, value, imgParams._sourceImagePath, imgParams._strength, imgParams._steps, imgParams._cfgScale, imgParams._seed, imgParams._sampler, imgParams._outputSize);
                    args = next;
                }
                else if (string.Equals(flag, "--steps"))
                {
                    imgParams = new Types.ImageToImageParams(imgParams._prompt, imgParams._negativePrompt, imgParams._sourceImagePath, imgParams._strength, parseInt(value), imgParams._cfgScale, imgParams._seed, imgParams._sampler, imgParams._outputSize);
                    args = next;
                }
                else if (string.Equals(flag, "--cfg"))
                {
                    imgParams = new Types.ImageToImageParams(imgParams._prompt, imgParams._negativePrompt, imgParams._sourceImagePath, imgParams._strength, imgParams._steps, parseFloat(value), imgParams._seed, imgParams._sampler, imgParams._outputSize);
                    args = next;
                }
                else if (string.Equals(flag, "--seed"))
                {
                    imgParams = new Types.ImageToImageParams(imgParams._prompt, imgParams._negativePrompt, imgParams._sourceImagePath, imgParams._strength, imgParams._steps, imgParams._cfgScale, parseLong(value), imgParams._sampler, imgParams._outputSize);
                    args = next;
                }
                else if (string.Equals(flag, "--sampler"))
                {
                    imgParams = new Types.ImageToImageParams(imgParams._prompt, imgParams._negativePrompt, imgParams._sourceImagePath, imgParams._strength, imgParams._steps, imgParams._cfgScale, imgParams._seed, parseSampler(value), imgParams._outputSize);
                    args = next;
                }
                else if (string.Equals(flag, "--quantization"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, parseQuantization(value), modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--threads"))
                {
                    var threads = parseInt(value);
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, 1 < threads ? threads : 1, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--output"))
                {
                    cliCfg = new CliConfig(value, cliCfg.outputFormat, cliCfg.verbose, cliCfg.audioPath);
                    args = next;
                }
                else if (string.Equals(flag, "--format"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, value, cliCfg.verbose, cliCfg.audioPath);
                    args = next;
                }
                else
                {
                    args = rest;
                }
            }

            // No flag in this loop replaces the last argument of ImageToImageParams, _outputSize, or the
            // sixth model argument, useFlashAttention, so both always carry the caller's values.
            return new Tuple<Types.DiffusionModelConfig, Types.ImageToImageParams, CliConfig>(modelCfg, imgParams, cliCfg);
        }

        /// <summary>
        /// Text-to-video variant that adds --frames, --fps and --audio to the shared size, steps,
        /// cfg, seed, sampler, quantization, threads and --vae flags. --audio here sets
        /// CliConfig.audioPath, the one output setting that parseCliOptions does not handle.
        /// </summary>
        internal static Tuple<Types.DiffusionModelConfig, Types.TextToVideoParams, CliConfig> parseTextToVideoArgs(Types.DiffusionModelConfig modelCfg, Types.TextToVideoParams vidParams, CliConfig cliCfg, FSharpList<string> args)
        {
            while (args.TailOrNull is not null)
            {
                var flag = args.HeadOrDefault;
                var rest = args.TailOrNull;
                var hasValue = rest.TailOrNull is not null;
                var value = rest.HeadOrDefault;
                var next = rest.TailOrNull;

                if (string.Equals(flag, "--gpu"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, true);
                    args = rest;
                }
                else if (string.Equals(flag, "--verbose"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, cliCfg.outputFormat, true, cliCfg.audioPath);
                    args = rest;
                }
                else if (!hasValue)
                {
                    args = rest;
                }
                else if (string.Equals(flag, "--model"))
                {
                    modelCfg = new Types.DiffusionModelConfig(value, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--prompt"))
                {
                    vidParams = new Types.TextToVideoParams(value, vidParams._negativePrompt, vidParams._size, vidParams._steps, vidParams._cfgScale, vidParams._seed, vidParams._sampler, vidParams._frameCount, vidParams._fps);
                    args = next;
                }
                else if (string.Equals(flag, "--negative"))
                {
                    vidParams = new Types.TextToVideoParams(vidParams._prompt, value, vidParams._size, vidParams._steps, vidParams._cfgScale, vidParams._seed, vidParams._sampler, vidParams._frameCount, vidParams._fps);
                    args = next;
                }
                else if (string.Equals(flag, "--width"))
                {
                    var size = vidParams._size;
                    vidParams = new Types.TextToVideoParams(vidParams._prompt, vidParams._negativePrompt, new Types.ImageSize(parseInt(value), size.Height), vidParams._steps, vidParams._cfgScale, vidParams._seed, vidParams._sampler, vidParams._frameCount, vidParams._fps);
                    args = next;
                }
                else if (string.Equals(flag, "--height"))
                {
                    var size = vidParams._size;
                    vidParams = new Types.TextToVideoParams(vidParams._prompt, vidParams._negativePrompt, new Types.ImageSize(size.Width, parseInt(value)), vidParams._steps, vidParams._cfgScale, vidParams._seed, vidParams._sampler, vidParams._frameCount, vidParams._fps);
                    args = next;
                }
                else if (string.Equals(flag, "--steps"))
                {
                    vidParams = new Types.TextToVideoParams(vidParams._prompt, vidParams._negativePrompt, vidParams._size, parseInt(value), vidParams._cfgScale, vidParams._seed, vidParams._sampler, vidParams._frameCount, vidParams._fps);
                    args = next;
                }
                else if (string.Equals(flag, "--cfg"))
                {
                    vidParams = new Types.TextToVideoParams(vidParams._prompt, vidParams._negativePrompt, vidParams._size, vidParams._steps, parseFloat(value), vidParams._seed, vidParams._sampler, vidParams._frameCount, vidParams._fps);
                    args = next;
                }
                else if (string.Equals(flag, "--seed"))
                {
                    vidParams = new Types.TextToVideoParams(vidParams._prompt, vidParams._negativePrompt, vidParams._size, vidParams._steps, vidParams._cfgScale, parseLong(value), vidParams._sampler, vidParams._frameCount, vidParams._fps);
                    args = next;
                }
                else if (string.Equals(flag, "--sampler"))
                {
                    vidParams = new Types.TextToVideoParams(vidParams._prompt, vidParams._negativePrompt, vidParams._size, vidParams._steps, vidParams._cfgScale, vidParams._seed, parseSampler(value), vidParams._frameCount, vidParams._fps);
                    args = next;
                }
                else if (string.Equals(flag, "--frames"))
                {
                    // Unlike --threads, no lower bound is applied, so "0" or a negative frame
                    // count is stored as given.
                    vidParams = new Types.TextToVideoParams(vidParams._prompt, vidParams._negativePrompt, vidParams._size, vidParams._steps, vidParams._cfgScale, vidParams._seed, vidParams._sampler, parseInt(value), vidParams._fps);
                    args = next;
                }
                else if (string.Equals(flag, "--fps"))
                {
                    // Fills the ninth and last argument, _fps. Frames and fps are independent
                    // integers here, and no duration is derived from them.
                    vidParams = new Types.TextToVideoParams(vidParams._prompt, vidParams._negativePrompt, vidParams._size, vidParams._steps, vidParams._cfgScale, vidParams._seed, vidParams._sampler, vidParams._frameCount, parseInt(value));
                    args = next;
                }
                else if (string.Equals(flag, "--quantization"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, parseQuantization(value), modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--threads"))
                {
                    var threads = parseInt(value);
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, 1 < threads ? threads : 1, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--vae"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, FSharpOption<string>.Some(value), modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--output"))
                {
                    cliCfg = new CliConfig(value, cliCfg.outputFormat, cliCfg.verbose, cliCfg.audioPath);
                    args = next;
                }
                else if (string.Equals(flag, "--format"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, value, cliCfg.verbose, cliCfg.audioPath);
                    args = next;
                }
                else if (string.Equals(flag, "--audio"))
                {
                    // Stored as Some(path). Without this flag, audioPath keeps whatever the
                    // incoming CliConfig had, and no flag clears it.
                    cliCfg = new CliConfig(cliCfg.outputPath, cliCfg.outputFormat, cliCfg.verbose, FSharpOption<string>.Some(value));
                    args = next;
                }
                else
                {
                    args = rest;
                }
            }

            return new Tuple<Types.DiffusionModelConfig, Types.TextToVideoParams, CliConfig>(modelCfg, vidParams, cliCfg);
        }

        /// <summary>
        /// Combines the text-to-video flags with --source, so its parameter record has ten
        /// arguments. Source is the third argument and size moves to the fourth, shifting every
        /// later position by one compared with TextToVideoParams.
        /// </summary>
        internal static Tuple<Types.DiffusionModelConfig, Types.ImageToVideoParams, CliConfig> parseImageToVideoArgs(Types.DiffusionModelConfig modelCfg, Types.ImageToVideoParams vidParams, CliConfig cliCfg, FSharpList<string> args)
        {
            while (args.TailOrNull is not null)
            {
                var flag = args.HeadOrDefault;
                var rest = args.TailOrNull;
                var hasValue = rest.TailOrNull is not null;
                var value = rest.HeadOrDefault;
                var next = rest.TailOrNull;

                if (string.Equals(flag, "--gpu"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, true);
                    args = rest;
                }
                else if (string.Equals(flag, "--verbose"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, cliCfg.outputFormat, true, cliCfg.audioPath);
                    args = rest;
                }
                else if (!hasValue)
                {
                    args = rest;
                }
                else if (string.Equals(flag, "--model"))
                {
                    modelCfg = new Types.DiffusionModelConfig(value, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--prompt"))
                {
                    vidParams = new Types.ImageToVideoParams(value, vidParams.negativePrompt, vidParams.sourceImagePath, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps);
                    args = next;
                }
                else if (string.Equals(flag, "--source"))
                {
                    vidParams = new Types.ImageToVideoParams(vidParams.prompt, vidParams.negativePrompt, value, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps);
                    args = next;
                }
                else if (string.Equals(flag, "--negative"))
                {
                    vidParams = new Types.ImageToVideoParams(vidParams.prompt, value, vidParams.sourceImagePath, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps);
                    args = next;
                }
                else if (string.Equals(flag, "--width"))
                {
                    var size = vidParams.size;
                    // Reads and rebuilds size, the fourth argument in this record. Copying the
                    // third-position pattern from the text-to-video parser here would overwrite
                    // the source path instead.
                    vidParams = new Types.ImageToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceImagePath, new Types.ImageSize(parseInt(value), size.Height), vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps);
                    args = next;
                }
                else if (string.Equals(flag, "--height"))
                {
                    var size = vidParams.size;
                    vidParams = new Types.ImageToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceImagePath, new Types.ImageSize(size.Width, parseInt(value)), vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps);
                    args = next;
                }
                else if (string.Equals(flag, "--steps"))
                {
                    vidParams = new Types.ImageToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceImagePath, vidParams.size, parseInt(value), vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps);
                    args = next;
                }
                else if (string.Equals(flag, "--cfg"))
                {
                    vidParams = new Types.ImageToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceImagePath, vidParams.size, vidParams.steps, parseFloat(value), vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps);
                    args = next;
                }
                else if (string.Equals(flag, "--seed"))
                {
                    vidParams = new Types.ImageToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceImagePath, vidParams.size, vidParams.steps, vidParams.cfgScale, parseLong(value), vidParams.sampler, vidParams.frameCount, vidParams.fps);
                    args = next;
                }
                else if (string.Equals(flag, "--sampler"))
                {
                    vidParams = new Types.ImageToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceImagePath, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, parseSampler(value), vidParams.frameCount, vidParams.fps);
                    args = next;
                }
                else if (string.Equals(flag, "--frames"))
                {
                    vidParams = new Types.ImageToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceImagePath, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, parseInt(value), vidParams.fps);
                    args = next;
                }
                else if (string.Equals(flag, "--fps"))
                {
                    // --fps writes the tenth argument, fps, and --frames just above writes the
                    // ninth, frameCount.
                    vidParams = new Types.ImageToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceImagePath, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, parseInt(value));
                    args = next;
                }
                else if (string.Equals(flag, "--quantization"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, parseQuantization(value), modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--threads"))
                {
                    var threads = parseInt(value);
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, 1 < threads ? threads : 1, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--vae"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, FSharpOption<string>.Some(value), modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--output"))
                {
                    cliCfg = new CliConfig(value, cliCfg.outputFormat, cliCfg.verbose, cliCfg.audioPath);
                    args = next;
                }
                else if (string.Equals(flag, "--format"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, value, cliCfg.verbose, cliCfg.audioPath);
                    args = next;
                }
                else if (string.Equals(flag, "--audio"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, cliCfg.outputFormat, cliCfg.verbose, FSharpOption<string>.Some(value));
                    args = next;
                }
                else
                {
                    args = rest;
                }
            }

            return new Tuple<Types.DiffusionModelConfig, Types.ImageToVideoParams, CliConfig>(modelCfg, vidParams, cliCfg);
        }

        /// <summary>
        /// Video-to-video variant whose parameter record has eleven arguments: the image-to-video
        /// layout plus --vace-strength in the final position. Its other flags match the
        /// image-to-video parser one for one, including --source for the input and --audio for the
        /// output settings.
        /// </summary>
        internal static Tuple<Types.DiffusionModelConfig, Types.VideoToVideoParams, CliConfig> parseVideoToVideoArgs(Types.DiffusionModelConfig modelCfg, Types.VideoToVideoParams vidParams, CliConfig cliCfg, FSharpList<string> args)
        {
            while (args.TailOrNull is not null)
            {
                var flag = args.HeadOrDefault;
                var rest = args.TailOrNull;
                var hasValue = rest.TailOrNull is not null;
                var value = rest.HeadOrDefault;
                var next = rest.TailOrNull;

                if (string.Equals(flag, "--gpu"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, true);
                    args = rest;
                }
                else if (string.Equals(flag, "--verbose"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, cliCfg.outputFormat, true, cliCfg.audioPath);
                    args = rest;
                }
                else if (!hasValue)
                {
                    args = rest;
                }
                else if (string.Equals(flag, "--model"))
                {
                    modelCfg = new Types.DiffusionModelConfig(value, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--prompt"))
                {
                    // The prompt is the first of eleven arguments, prompt. Every branch lists all
                    // eleven, so adding a field to VideoToVideoParams means editing each
                    // constructor call in this loop.
                    vidParams = new Types.VideoToVideoParams(value, vidParams.negativePrompt, vidParams.sourceVideoPath, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps, vidParams.conditioningStrength);
                    args = next;
                }
                else if (string.Equals(flag, "--source"))
                {
                    vidParams = new Types.VideoToVideoParams(vidParams.prompt, vidParams.negativePrompt, value, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps, vidParams.conditioningStrength);
                    args = next;
                }
                else if (string.Equals(flag, "--negative"))
                {
                    vidParams = new Types.VideoToVideoParams(vidParams.prompt, value, vidParams.sourceVideoPath, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps, vidParams.conditioningStrength);
                    args = next;
                }
                else if (string.Equals(flag, "--width"))
                {
                    var size = vidParams.size;
                    vidParams = new Types.VideoToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceVideoPath, new Types.ImageSize(parseInt(value), size.Height), vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps, vidParams.conditioningStrength);
                    args = next;
                }
                else if (string.Equals(flag, "--height"))
                {
                    var size = vidParams.size;
                    vidParams = new Types.VideoToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceVideoPath, new Types.ImageSize(size.Width, parseInt(value)), vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps, vidParams.conditioningStrength);
                    args = next;
                }
                else if (string.Equals(flag, "--steps"))
                {
                    vidParams = new Types.VideoToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceVideoPath, vidParams.size, parseInt(value), vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps, vidParams.conditioningStrength);
                    args = next;
                }
                else if (string.Equals(flag, "--cfg"))
                {
                    vidParams = new Types.VideoToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceVideoPath, vidParams.size, vidParams.steps, parseFloat(value), vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps, vidParams.conditioningStrength);
                    args = next;
                }
                else if (string.Equals(flag, "--seed"))
                {
                    vidParams = new Types.VideoToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceVideoPath, vidParams.size, vidParams.steps, vidParams.cfgScale, parseLong(value), vidParams.sampler, vidParams.frameCount, vidParams.fps, vidParams.conditioningStrength);
                    args = next;
                }
                else if (string.Equals(flag, "--sampler"))
                {
                    vidParams = new Types.VideoToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceVideoPath, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, parseSampler(value), vidParams.frameCount, vidParams.fps, vidParams.conditioningStrength);
                    args = next;
                }
                else if (string.Equals(flag, "--frames"))
                {
                    vidParams = new Types.VideoToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceVideoPath, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, parseInt(value), vidParams.fps, vidParams.conditioningStrength);
                    args = next;
                }
                else if (string.Equals(flag, "--fps"))
                {
                    vidParams = new Types.VideoToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceVideoPath, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, parseInt(value), vidParams.conditioningStrength);
                    args = next;
                }
                else if (string.Equals(flag, "--vace-strength"))
                {
                    // Parsed under the invariant rules of parseFloat and stored in the eleventh
                    // argument, conditioningStrength. No range is enforced here.
                    vidParams = new Types.VideoToVideoParams(vidParams.prompt, vidParams.negativePrompt, vidParams.sourceVideoPath, vidParams.size, vidParams.steps, vidParams.cfgScale, vidParams.seed, vidParams.sampler, vidParams.frameCount, vidParams.fps, parseFloat(value));
                    args = next;
                }
                else if (string.Equals(flag, "--quantization"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, parseQuantization(value), modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--threads"))
                {
                    var threads = parseInt(value);
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, modelCfg.vaePath, modelCfg.loraPath, modelCfg.quantization, 1 < threads ? threads : 1, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--vae"))
                {
                    modelCfg = new Types.DiffusionModelConfig(modelCfg.modelPath, FSharpOption<string>.Some(value), modelCfg.loraPath, modelCfg.quantization, modelCfg.threadCount, modelCfg.useFlashAttention, modelCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--output"))
                {
                    cliCfg = new CliConfig(value, cliCfg.outputFormat, cliCfg.verbose, cliCfg.audioPath);
                    args = next;
                }
                else if (string.Equals(flag, "--format"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, value, cliCfg.verbose, cliCfg.audioPath);
                    args = next;
                }
                else if (string.Equals(flag, "--audio"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, cliCfg.outputFormat, cliCfg.verbose, FSharpOption<string>.Some(value));
                    args = next;
                }
                else
                {
                    args = rest;
                }
            }

            return new Tuple<Types.DiffusionModelConfig, Types.VideoToVideoParams, CliConfig>(modelCfg, vidParams, cliCfg);
        }

        /// <summary>
        /// Captioning parser that fills a CaptionModelConfig and a CaptionParams instead of the
        /// diffusion records. It recognises only --gpu, --verbose, --model, the three input flags,
        /// --frame-samples, --detail, --max-tokens, --prompt, --output and --format. --threads,
        /// --quantization and --steps are skipped here token by token.
        /// </summary>
        internal static Tuple<Types.CaptionModelConfig, Types.CaptionParams, CliConfig> parseCaptionArgs(Types.CaptionModelConfig captionCfg, Types.CaptionParams captionParams, CliConfig cliCfg, FSharpList<string> args)
        {
            while (args.TailOrNull is not null)
            {
                var flag = args.HeadOrDefault;
                var rest = args.TailOrNull;
                var hasValue = rest.TailOrNull is not null;
                var value = rest.HeadOrDefault;
                var next = rest.TailOrNull;

                if (string.Equals(flag, "--gpu"))
                {
                    // CaptionModelConfig takes two arguments; --gpu keeps the first, modelPath, and
                    // sets the second to true.
                    captionCfg = new Types.CaptionModelConfig(captionCfg.modelPath, true);
                    args = rest;
                }
                else if (string.Equals(flag, "--verbose"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, cliCfg.outputFormat, true, cliCfg.audioPath);
                    args = rest;
                }
                else if (!hasValue)
                {
                    args = rest;
                }
                else if (string.Equals(flag, "--model"))
                {
                    captionCfg = new Types.CaptionModelConfig(value, captionCfg.gpuEnabled);
                    args = next;
                }
                else if (string.Equals(flag, "--image"))
                {
                    // The image path is stored as a plain string in the first argument, imagePath.
                    // --video and --audio below wrap their paths in Some, so only those two can be
                    // absent.
                    captionParams = new Types.CaptionParams(value, captionParams.videoPath, captionParams.audioPath, captionParams.frameSamples, captionParams.detail, captionParams.maxTokens, captionParams.customPrompt);
                    args = next;
                }
                else if (string.Equals(flag, "--video"))
                {
                    captionParams = new Types.CaptionParams(captionParams.imagePath, FSharpOption<string>.Some(value), captionParams.audioPath, captionParams.frameSamples, captionParams.detail, captionParams.maxTokens, captionParams.customPrompt);
                    args = next;
                }
                else if (string.Equals(flag, "--audio"))
                {
                    // Unlike the video parsers, --audio here goes into CaptionParams as the third
                    // argument, audioPath, and leaves CliConfig.audioPath untouched.
                    captionParams = new Types.CaptionParams(captionParams.imagePath, captionParams.videoPath, FSharpOption<string>.Some(value), captionParams.frameSamples, captionParams.detail, captionParams.maxTokens, captionParams.customPrompt);
                    args = next;
                }
                else if (string.Equals(flag, "--frame-samples"))
                {
                    // Stored as parsed, with no clamping; "0" or a negative sample count passes
                    // through unchanged.
                    captionParams = new Types.CaptionParams(captionParams.imagePath, captionParams.videoPath, captionParams.audioPath, parseInt(value), captionParams.detail, captionParams.maxTokens, captionParams.customPrompt);
                    args = next;
                }
                else if (string.Equals(flag, "--detail"))
                {
                    // parseCaptionDetail throws on anything other than brief, standard or
                    // detailed, ending the parse.
                    captionParams = new Types.CaptionParams(captionParams.imagePath, captionParams.videoPath, captionParams.audioPath, captionParams.frameSamples, parseCaptionDetail(value), captionParams.maxTokens, captionParams.customPrompt);
                    args = next;
                }
                else if (string.Equals(flag, "--max-tokens"))
                {
                    captionParams = new Types.CaptionParams(captionParams.imagePath, captionParams.videoPath, captionParams.audioPath, captionParams.frameSamples, captionParams.detail, parseInt(value), captionParams.customPrompt);
                    args = next;
                }
                else if (string.Equals(flag, "--prompt"))
                {
                    // Here the prompt is optional and is stored as Some(value) in the last
                    // argument, customPrompt. The diffusion parsers instead store their prompt as a plain
                    // string.
                    captionParams = new Types.CaptionParams(captionParams.imagePath, captionParams.videoPath, captionParams.audioPath, captionParams.frameSamples, captionParams.detail, captionParams.maxTokens, FSharpOption<string>.Some(value));
                    args = next;
                }
                else if (string.Equals(flag, "--output"))
                {
                    cliCfg = new CliConfig(value, cliCfg.outputFormat, cliCfg.verbose, cliCfg.audioPath);
                    args = next;
                }
                else if (string.Equals(flag, "--format"))
                {
                    cliCfg = new CliConfig(cliCfg.outputPath, value, cliCfg.verbose, cliCfg.audioPath);
                    args = next;
                }
                else
                {
                    args = rest;
                }
            }

            return new Tuple<Types.CaptionModelConfig, Types.CaptionParams, CliConfig>(captionCfg, captionParams, cliCfg);
        }

        /// <summary>
        /// Finds only the model path, returning the value from the last "--model X" pair, or the
        /// given default when none occurs; ["--model","a","--steps","4","--model","b"] returns "b".
        /// Every other token, values included, advances by one. So a value token that is literally
        /// "--model" and is followed by another token is read as the flag.
        /// </summary>
        internal static string parseModelPath(string modelPath, FSharpList<string> args)
        {
            while (args.TailOrNull is not null)
            {
                var rest = args.TailOrNull;

                // The rest check makes a trailing --model with nothing after it a no-op, leaving
                // the default or an earlier match in place.
                if (string.Equals(args.HeadOrDefault, "--model") && rest.TailOrNull is not null)
                {
                    modelPath = rest.HeadOrDefault;
                    args = rest.TailOrNull;
                }
                else
                {
                    args = rest;
                }
            }

            return modelPath;
        }

        /// <summary>
        /// The model path of `info --model PATH`, or "" when no --model is given; the last --model
        /// wins, as in parseModelPath.
        /// </summary>
        internal static string parseInfoArgs(FSharpList<string> args) => parseModelPath("", args);

        /// <summary>
        /// Immutable output-settings record: four fields set once in the constructor and read
        /// through properties, with value equality, ordering and hashing over all four. Parsers
        /// change settings by building a new instance, never by writing the fields.
        /// </summary>
        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class CliConfig : global::System.IEquatable<CliConfig>, global::System.Collections.IStructuralEquatable, global::System.IComparable<CliConfig>, global::System.IComparable, global::System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Hidden from debugger views so each value shows once, through its property, rather
            /// than twice.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string outputPath;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string outputFormat;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool verbose;
            /// <summary>
            /// None means no audio path; Some holds the path given by an --audio flag in the video
            /// parsers.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal global::Microsoft.FSharp.Core.FSharpOption<string> audioPath;

            /// <summary>
            /// The index records each property's position, 0 to 3, matching constructor order; F#
            /// reflection and the %+A printer use it to list fields in that order.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public string OutputPath => outputPath;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public string OutputFormat => outputFormat;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public bool Verbose => verbose;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public global::Microsoft.FSharp.Core.FSharpOption<string> AudioPath => audioPath;

            /// <summary>
            /// Tells the trimmer to keep all fields and properties of CliConfig whenever this
            /// constructor is kept, so reflection over them, as in ToString, still works in trimmed
            /// builds.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CliConfig))]
            public CliConfig(string outputPath, string outputFormat, bool verbose, global::Microsoft.FSharp.Core.FSharpOption<string> audioPath)
            {
                this.outputPath = outputPath;
                this.outputFormat = outputFormat;
                this.verbose = verbose;
                this.audioPath = audioPath;
            }

            /// <summary>
            /// Formats with F#'s %+A pattern, which prints the record structurally with each
            /// field's name and value.
            /// </summary>
            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CliConfig, string>>(new PrintfFormat<FSharpFunc<CliConfig, string>, Unit, string, string, CliConfig>("%+A")).Invoke(this);

            /// <summary>
            /// Orders lexicographically by outputPath, then outputFormat, then verbose, then
            /// audioPath, stopping at the first difference. Strings compare by ordinal code units,
            /// so "B.png" sorts before "a.png". Any non-null instance sorts after null.
            /// </summary>
            public int CompareTo(CliConfig obj)
            {
                if (obj is null) { return 1; }

                int c = string.CompareOrdinal(outputPath, obj.outputPath);
                if (c != 0) { return c; }

                c = string.CompareOrdinal(outputFormat, obj.outputFormat);
                if (c != 0) { return c; }

                // Subtracting the 0/1 values gives -1, 0 or 1, so false sorts before true and the
                // result cannot overflow.
                c = (verbose ? 1 : 0) - (obj.verbose ? 1 : 0);
                if (c != 0) { return c; }

                // The option comparison places None before any Some and otherwise compares the two
                // paths, using F#'s default generic comparer.
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, audioPath, obj.audioPath);
            }

            /// <summary>
            /// The cast runs first, so an object of another type throws InvalidCastException, while
            /// null reaches the null check and returns 1.
            /// </summary>
            public int CompareTo(object obj) => this.CompareTo((CliConfig)obj);

            /// <summary>
            /// The supplied comparer is used only for audioPath; the two strings are still compared
            /// ordinally and verbose by subtraction.
            /// </summary>
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                CliConfig obj2 = (CliConfig)obj;
                if (obj2 is null) { return 1; }

                int c = string.CompareOrdinal(outputPath, obj2.outputPath);
                if (c != 0) { return c; }

                c = string.CompareOrdinal(outputFormat, obj2.outputFormat);
                if (c != 0) { return c; }

                c = (verbose ? 1 : 0) - (obj2.verbose ? 1 : 0);
                if (c != 0) { return c; }

                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, audioPath, obj2.audioPath);
            }

            /// <summary>
            /// Folds the fields in reverse declaration order, audioPath first, each step adding the
            /// field hash to a shifted mix of the running value and a fixed constant. Null strings
            /// contribute 0. Because string.GetHashCode is randomised per process in .NET, the
            /// result differs between runs and should not be stored.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                int hash = 0;
                // With hash still 0 the shift terms vanish, so this first step reduces to the
                // constant plus the audioPath hash.
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, audioPath) + ((hash << 6) + (hash >> 2)));
                // verbose contributes 1 or 0, so two configs that differ only in verbosity differ
                // from this step on and, barring collisions, in the final hash.
                hash = -1640531527 + ((verbose ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((outputFormat is null ? 0 : outputFormat.GetHashCode()) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((outputPath is null ? 0 : outputPath.GetHashCode()) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            /// <summary>
            /// Delegates to the comparer overload with F#'s default equality comparer, which keeps
            /// the hash consistent with Equals over the same four fields.
            /// </summary>
            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Checks fields in the same order as CompareTo. string.Equals is ordinal and
            /// case-sensitive, so "out.PNG" and "out.png" are not equal.
            /// </summary>
            public bool Equals(CliConfig obj, global::System.Collections.IEqualityComparer comp)
            {
                if (obj is null) { return false; }
                else
                  return string.Equals(outputPath, obj.outputPath) && string.Equals(outputFormat, obj.outputFormat) && (verbose == obj.verbose) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, audioPath, obj.audioPath);
            }

            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                // Returns false for null or any other type instead of throwing, unlike
                // CompareTo(object).
                if (obj is CliConfig ci) { return this.Equals(ci, comp); }
                else
                    return false;
            }

            /// <summary>
            /// Applies the same test as the comparer overload, except that audioPath uses F#
            /// generic equality with no outside comparer.
            /// </summary>
            public bool Equals(CliConfig obj)
            {
                if (obj is null) { return false; }
                else
                  return string.Equals(outputPath, obj.outputPath) && string.Equals(outputFormat, obj.outputFormat) && (verbose == obj.verbose) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(audioPath, obj.audioPath);
            }

            /// <summary>
            /// The as-cast turns a non-CliConfig into null, which the typed Equals answers with
            /// false.
            /// </summary>
            public sealed override bool Equals(object obj) => Equals(obj as CliConfig);
        }

        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
        public static partial class CliDefaults
        {
            /// <summary>
            /// Exposes standardConfig through a property. The parsers here only read a CliConfig's
            /// fields and build new values, so passing this one in as a starting point leaves it
            /// unchanged.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
            public static CliConfig standard => standardConfig;

            internal static CliConfig standardConfig => global::Cyvivex.Image.StartupCode.Config.DefaultCliConfig;
        }
    }
}
