/*
 * Implements the cyvivex-image command line. main reads the first argument as a command name. It
 * prints that command's help when --help or -h appears after it. Otherwise it hands the remaining
 * arguments to a run* method, which wraps a per-command closure in runWithErrorHandling. The
 * diffusion closures parse flags through Config, install a progress callback, load a model,
 * generate, then save and report. Results go to stdout; progress and errors go to stderr. The same
 * run* methods are also served as Model Context Protocol tools, and a semaphore lets only one tool
 * call run at a time because each call redirects the process-wide Console.Out and Console.Error to
 * collect its text.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Cyvivex.Image
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Program
  {
    /// <summary>
    /// Turns an ImageError case into the one-line message that runWithErrorHandling prints after
    /// "Error: ". The switch dispatches on the union's Tag, and each case casts to its own case
    /// type to read that case's fields.
    /// </summary>
    public static string formatImageError(Types.ImageError error)
    {
      // Tags 8 and 9 carry no fields, so their branches return fixed text without a cast.
      switch (error.Tag)
      {
        // Tag 0 and the default branch share one body, so any tag not listed below is also read as
        // ModelNotFound.
        case 0:
        default:
        {
          // The message names the missing path and points to a download and a demo script, so a
          // first run without a model tells the user how to get one.
          Types.ImageError.ModelNotFound modelNotFound = (Types.ImageError.ModelNotFound)error;
          string path = modelNotFound._path;
          return string.Concat(new string[]
          {
            "Model not found at '",
            path,
            "'. ",
            "Download a Stable Diffusion GGUF model, e.g.: ",
            "https://huggingface.co/second-state/stable-diffusion-v1-5-GGUF/resolve/main/stable-diffusion-v1-5-pruned-emaonly-Q4_0.gguf ",
            "or run the demo script: dotnet fsi examples/image-demo.fsx"
          });
        }
        case 1:
        {
          Types.ImageError.ModelLoadFailed modelLoadFailed = (Types.ImageError.ModelLoadFailed)error;
          string reason = modelLoadFailed._reason;
          return "Failed to load model: " + reason;
        }
        case 2:
        {
          Types.ImageError.InvalidDimensions invalidDimensions = (Types.ImageError.InvalidDimensions)error;
          int width = invalidDimensions._width;
          string reason = invalidDimensions._reason;
          int height = invalidDimensions._height;
          // The arguments are passed in the order width, height, reason. For example, width 500,
          // height 512 and reason "not a multiple of 8" give "Invalid dimensions 500x512: not a
          // multiple of 8".
          return PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<int, int, string>>("Invalid dimensions %d%P()x%d%P(): %s%P()", new object[]
          {
            width,
            height,
            reason
          }, null));
        }
        case 3:
        {
          Types.ImageError.InvalidStrength invalidStrength = (Types.ImageError.InvalidStrength)error;
          float value = invalidStrength._value;
          // %g prints the float in general format, so a strength of 1.5 reads "Invalid strength
          // value: 1.5. Must be between 0.0 and 1.0".
          return PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, float>("Invalid strength value: %g%P(). Must be between 0.0 and 1.0", new object[]
          {
            value
          }, null));
        }
        case 4:
        {
          Types.ImageError.InvalidCfgScale invalidCfgScale = (Types.ImageError.InvalidCfgScale)error;
          float value = invalidCfgScale._value;
          return PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, float>("Invalid CFG scale value: %g%P(). Must be positive", new object[]
          {
            value
          }, null));
        }
        case 5:
        {
          Types.ImageError.InvalidSteps invalidSteps = (Types.ImageError.InvalidSteps)error;
          int value = invalidSteps._value;
          return PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>("Invalid step count: %d%P(). Must be at least 1", new object[]
          {
            value
          }, null));
        }
        case 6:
        {
          Types.ImageError.SourceImageNotFound sourceImageNotFound = (Types.ImageError.SourceImageNotFound)error;
          string path = sourceImageNotFound._path;
          return "Source image not found at '" + path + "'";
        }
        case 7:
        {
          Types.ImageError.SourceImageInvalid sourceImageInvalid = (Types.ImageError.SourceImageInvalid)error;
          string path = sourceImageInvalid._path;
          string reason = sourceImageInvalid._reason;
          return "Source image '" + path + "' is invalid: " + reason;
        }
        case 8:
        {
          return "Caption model is not loaded. Load a model before captioning.";
        }
        case 9:
        {
          return "Diffusion model is not loaded. Load a model before generating.";
        }
        case 10:
        {
          Types.ImageError.GenerationFailed generationFailed = (Types.ImageError.GenerationFailed)error;
          string reason = generationFailed._reason;
          return "Image generation failed: " + reason;
        }
        case 11:
        {
          Types.ImageError.CaptionFailed captionFailed = (Types.ImageError.CaptionFailed)error;
          string reason = captionFailed._reason;
          return "Captioning failed: " + reason;
        }
        case 12:
        {
          Types.ImageError.UnsupportedImageFormat unsupportedImageFormat = (Types.ImageError.UnsupportedImageFormat)error;
          string path = unsupportedImageFormat._path;
          string format = unsupportedImageFormat._format;
          // The format string puts the format first and the path second, which is the reverse of
          // the order the fields are read in, and the array follows the format string.
          return PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<string, string>>("Unsupported image format '%s%P()' for file '%s%P()'", new object[]
          {
            format,
            path
          }, null));
        }
        case 13:
        {
          Types.ImageError.OutputDirectoryMissing outputDirectoryMissing = (Types.ImageError.OutputDirectoryMissing)error;
          string path = outputDirectoryMissing._path;
          return "Output directory does not exist: '" + path + "'";
        }
        case 14:
        {
          Types.ImageError.VideoNotSupported videoNotSupported = (Types.ImageError.VideoNotSupported)error;
          string modelPath = videoNotSupported._modelPath;
          // Tells the user the loaded model can't make video and points to the still-image
          // commands instead.
          return string.Concat(new string[]
          {
            "The loaded model '",
            modelPath,
            "' does not support video generation. ",
            "Load a video model (e.g. a Wan2.1/2.2 text-to-video or image-to-video GGUF), ",
            "or use txt2img / img2img for still images."
          });
        }
      }
    }

    /// <summary>
    /// Builds one progress line with a 20-cell bar. The leading \r returns the cursor so each call
    /// overwrites the previous line on a terminal.
    /// </summary>
    public static string formatProgress(Types.GenerationProgress progress)
    {
      // The fraction is scaled to 20 cells and truncated. At 0.37 that is 7.4, so 7 '=' signs and
      // 13 spaces; at 1.0 the bar is all 20 '=' signs.
      int filled = (int)(20 * progress.ProgressFraction);
      int spaces = 20 - filled;
      string bar = new string('=', filled) + new string(' ', spaces);
      // A full line reads like "\rGenerating... [=======             ] Step 7/20 (1.3 it/s)", with
      // iterations per second rounded to one decimal.
      return PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<string, int, int, float>>("\rGenerating... [%s%P()] Step %d%P()/%d%P() (%.1f%P() it/s)", new object[]
      {
        bar,
        progress.CurrentStep,
        progress.TotalSteps,
        progress.IterationsPerSecond
      }, null));
    }

    /// <summary>
    /// The MCP server's tools: name, description, and the command value the tool runs.
    /// </summary>
    internal static FSharpList<Tuple<string, string, FSharpFunc<string[], int>>> mcpTools() =>
      ListModule.OfArray(new Tuple<string, string, FSharpFunc<string[], int>>[]
      {
        Tuple.Create("txt2img", "Generate images from a text prompt.", (FSharpFunc<string[], int>)Program.TextToImageCommand.Instance),
        Tuple.Create("img2img", "Generate an image from a source image and a prompt.", (FSharpFunc<string[], int>)Program.ImageToImageCommand.Instance),
        Tuple.Create("txt2video", "Generate a video from a text prompt.", (FSharpFunc<string[], int>)Program.TextToVideoCommand.Instance),
        Tuple.Create("img2video", "Generate a video starting from an image.", (FSharpFunc<string[], int>)Program.ImageToVideoCommand.Instance),
        Tuple.Create("vid2vid", "Generate a video conditioned on a source video's frames.", (FSharpFunc<string[], int>)Program.VideoToVideoCommand.Instance),
        Tuple.Create("caption", "Describe an image (and video frames, audio) in text.", (FSharpFunc<string[], int>)Program.CaptionCommand.Instance),
        Tuple.Create("scratch", "Run the built-in Stable Diffusion 1.5 pipeline (TorchSharp).", (FSharpFunc<string[], int>)Program.ScratchCommand.Instance),
      });

    /// <summary>Tool calls run one at a time: they swap the process-wide Console.Out/Error.</summary>
    internal static readonly SemaphoreSlim mcpToolGate = new SemaphoreSlim(1, 1);

    /// <summary>
    /// A JSON schema shared by every tool: an object whose required "args" property is an array of
    /// strings, the same tokens a user would type after the command name. Clone gives an element
    /// that stays usable apart from the parsed JsonDocument, so every ListTools reply can reuse it.
    /// </summary>
    internal static readonly JsonElement mcpArgsSchema = JsonDocument.Parse(
      "{\"type\":\"object\",\"properties\":{\"args\":{\"type\":\"array\",\"items\":{\"type\":\"string\"}," +
      "\"description\":\"The command's arguments as typed after the command name on the command line, one string per argument, e.g. [\\\"--model\\\",\\\"m.gguf\\\",\\\"--prompt\\\",\\\"a cat\\\"].\"}}," +
      "\"required\":[\"args\"]}").RootElement.Clone();

    /// <summary>
    /// --mcp-server: serves the tools on the real stdin/stdout with model caching on, and
    /// returns 0 when stdin closes.
    /// </summary>
    internal static int runMcpServer()
    {
      // Model caching is switched on under Diffusion.cacheLock before serving starts. Repeated
      // tool calls in one server process can then keep a loaded model between calls, which
      // separate command-line runs don't do.
      lock (Diffusion.cacheLock)
      {
        Diffusion.cachingEnabled = true;
      }
      // Blocks the entry thread until the server loop ends, which happens when stdin closes
      // because the token is never cancelled. After that main returns 0.
      Program.serveMcpAsync(Console.OpenStandardInput(), Console.OpenStandardOutput(), Program.mcpTools(), CancellationToken.None).GetAwaiter().GetResult();
      return 0;
    }

    /// <summary>
    /// Serves the tools over a pair of streams until input ends (or cancellation). Protocol
    /// messages go only to output; the library is given no logger factory, so it logs nothing.
    /// </summary>
    internal static async Task serveMcpAsync(Stream input, Stream output, FSharpList<Tuple<string, string, FSharpFunc<string[], int>>> tools, CancellationToken cancellationToken)
    {
      // The server advertises only the tools capability. The version is the assembly version cut
      // to three parts, or "1.0.0" when the assembly has no version.
      McpServerOptions options = new McpServerOptions
      {
        ServerInfo = new Implementation { Name = "cyvivex-image", Version = typeof(Program).Assembly.GetName().Version?.ToString(3) ?? "1.0.0" },
        Capabilities = new ServerCapabilities { Tools = new ToolsCapability() },
        Handlers = new McpServerHandlers
        {
          ListToolsHandler = (request, ct) => new ValueTask<ListToolsResult>(new ListToolsResult
          {
            Tools = tools.Select(t => new Tool { Name = t.Item1, Description = t.Item2, InputSchema = Program.mcpArgsSchema }).ToList(),
          }),
          CallToolHandler = (request, ct) => new ValueTask<CallToolResult>(Program.callMcpToolAsync(tools, request.Params, ct)),
        },
      };
      // With await using, the server is disposed before the transport when this method ends, the
      // reverse of creation. The transport therefore outlives the server that writes through it.
      await using StreamServerTransport transport = new StreamServerTransport(input, output, "cyvivex-image");
      await using McpServer server = McpServer.Create(transport, options);
      // Runs until the input stream ends or the token is cancelled. Every protocol message is
      // written to output only.
      await server.RunAsync(cancellationToken);
    }

    /// <summary>
    /// Waits its turn without holding a thread, then runs the (synchronous, maybe minutes-long)
    /// command on the thread pool, off the message loop, so pings and other requests are answered.
    /// </summary>
    internal static async Task<CallToolResult> callMcpToolAsync(FSharpList<Tuple<string, string, FSharpFunc<string[], int>>> tools, CallToolRequestParams request, CancellationToken cancellationToken)
    {
      // The token only bounds the wait for the gate. If it is cancelled while waiting, WaitAsync
      // throws before the try, so Release is never called for a slot that was never taken.
      await Program.mcpToolGate.WaitAsync(cancellationToken);
      try
      {
        // Task.Run gets no cancellation token. Once the command starts it runs to its end, and the
        // gate stays held until then.
        return await Task.Run(() => Program.callMcpTool(tools, request));
      }
      finally
      {
        // Releasing in finally frees the gate even when the command or the capture throws, so one
        // failing call doesn't block every later call.
        Program.mcpToolGate.Release();
      }
    }

    /// <summary>
    /// Runs one tool (callers hold mcpToolGate) with Console.Out and Console.Error captured: the
    /// text result is the stdout text followed by the stderr text, isError when the exit code isn't 0.
    /// </summary>
    internal static CallToolResult callMcpTool(FSharpList<Tuple<string, string, FSharpFunc<string[], int>>> tools, CallToolRequestParams request)
    {
      // Tool names are matched with an exact, case-sensitive comparison against the first item of
      // each tuple. An unknown name becomes a protocol error with InvalidParams instead of a tool
      // result.
      Tuple<string, string, FSharpFunc<string[], int>> tool = tools.FirstOrDefault(t => string.Equals(t.Item1, request.Name));
      if (tool == null)
        throw new McpProtocolException("Unknown tool: '" + request.Name + "'", McpErrorCode.InvalidParams);
      JsonElement json = default;
      // A call without arguments, or without an "args" key, runs the command with an empty array.
      // This is the same as typing the command name alone.
      bool hasArgs = request.Arguments != null && request.Arguments.TryGetValue("args", out json);
      // Each array element becomes one argument string. For example,
      // ["--model","m.gguf","--prompt","a cat"] reaches the command as four separate tokens, with
      // no shell splitting.
      string[] args = hasArgs ? json.EnumerateArray().Select(e => e.GetString()).ToArray() : Array.Empty<string>();
      // The real writers are saved before redirecting so they can be put back. Until then every
      // Console write in the process, including from other threads, lands in the captured writers.
      TextWriter savedOut = Console.Out, savedError = Console.Error;
      StringWriter capturedOut = new StringWriter(), capturedError = new StringWriter();
      int exitCode;
      Console.SetOut(capturedOut);
      Console.SetError(capturedError);
      try
      {
        // The run* methods already turn most exceptions into stderr text and exit code 1, so the
        // captured text normally holds the error message as well.
        exitCode = tool.Item3.Invoke(args);
      }
      finally
      {
        // Restoring in finally puts the protocol stream back on Console.Out even when the command
        // throws.
        Console.SetOut(savedOut);
        Console.SetError(savedError);
      }
      // Stdout comes first, then stderr. The stderr part includes the \r-separated progress lines,
      // and IsError is true for any nonzero exit code, such as the 1 returned after an error.
      return new CallToolResult { Content = new List<ContentBlock> { new TextContentBlock { Text = capturedOut.ToString() + capturedError.ToString() } }, IsError = exitCode != 0 };
    }

    /// <summary>
    /// Writes the progress bar to stderr, which leaves stdout to the result lines, and ends the line
    /// at the last step.
    /// </summary>
    internal static void printProgress(Types.GenerationProgress progress)
    {
      Console.Error.Write(Program.formatProgress(progress));
      // The newline is written only once the last step is reached, so the intermediate \r updates
      // stay on one terminal line and the result lines start on a fresh one.
      if (progress.CurrentStep >= progress.TotalSteps)
      {
        Console.Error.WriteLine();
      }
    }

    /// <summary>
    /// Runs a command body. An ImageException is shown through formatImageError and any other
    /// exception by its message, both on stderr with exit code 1.
    /// </summary>
    internal static int runWithErrorHandling(FSharpFunc<Unit, int> block)
    {
      try
      {
        // F# unit is passed as null, so every run closure is called with a null argument it
        // ignores.
        return block.Invoke(null);
      }
      catch (Types.ImageException e)
      {
        // ImageException has to be caught before the general Exception clause. Otherwise its
        // structured error would be reported by raw message instead of through formatImageError.
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Error, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Error: %s")).Invoke(Program.formatImageError(e.Data0));
        return 1;
      }
      catch (Exception e)
      {
        // Everything else, such as a FormatException from a bad number in parseScratchArgs, is
        // shown as "Error: " plus the exception message, and the command exits with 1.
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Error, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Error: %s")).Invoke(e.Message);
        return 1;
      }
    }

    /// <summary>
    /// The engine hands back PNG bytes. "jpeg", the same test saveOutputImage makes for the .jpg
    /// extension, re-encodes them as JPEG; any other format keeps the PNG.
    /// </summary>
    internal static byte[] prepareOutputData(string format, byte[] png)
    {
      // The comparison is exact, so only the lowercase string "jpeg" re-encodes. "jpg" or "JPEG"
      // keep the PNG bytes.
      if (!string.Equals(format, "jpeg"))
      {
        return png;
      }
      using SkiaSharp.SKBitmap bitmap = SkiaSharp.SKBitmap.Decode(png);
      using SkiaSharp.SKData jpeg = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 90);
      // Encodes at quality 90 out of 100. The using declarations dispose the bitmap and the
      // encoded data once the array has been copied out.
      return jpeg.ToArray();
    }

    /// <summary>
    /// Writes each string as its own line on the current Console.Out. Under the tool server that is
    /// the captured writer, so help text also reaches the tool result.
    /// </summary>
    static void printLines(string[] lines)
    {
      foreach (string line in lines)
      {
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("%s")).Invoke(line);
      }
    }

    /// <summary>
    /// Lists the commands main dispatches on. "info" is shown here but is not among the tools that
    /// mcpTools exposes.
    /// </summary>
    internal static void printUsage()
    {
      Program.printLines(new string[]
      {
        "Cyvivex.Image - images, videos and captions from diffusion and captioning models",
        "",
        "Usage: cyvivex-image <command> [options]",
        "",
        "Commands:",
        "  txt2img      Generate images from a text prompt",
        "  img2img      Generate an image from a source image and a prompt",
        "  txt2video    Generate a video from a text prompt",
        "  img2video    Generate a video starting from an image",
        "  vid2vid      Generate a video conditioned on a source video's frames",
        "  caption      Describe an image (and video frames, audio) in text",
        "  scratch      Run the built-in Stable Diffusion 1.5 pipeline (TorchSharp)",
        "  info         Show a model file's details",
        "  --mcp-server Serve the commands as MCP tools on stdin/stdout",
        "  --help, -h   Show this help",
        "",
        "Run 'cyvivex-image <command> --help' for a command's options."
      });
    }

    /// <summary>
    /// Help sections shared by several commands. printHelp prints them in the order each command
    /// lists them.
    /// </summary>
    static readonly string[] modelHelp = new string[]
    {
      "  --model PATH         Diffusion model file (GGUF or safetensors), required",
      "  --quantization Q     native|none, f32, f16, q8_0|q8, q5_1|q5, q4_0|q4 (default: native)",
      "  --threads N          CPU threads, at least 1 (default: processor count)",
      "  --gpu                Use the GPU"
    };

    static readonly string[] outputHelp = new string[]
    {
      "  --output DIR         Output folder, created when missing (default: output)",
      "  --verbose            Print extra details"
    };

    static readonly string[] samplerHelp = new string[]
    {
      "  --negative TEXT      Negative prompt (default: empty)",
      "  --seed N             Seed, -1 for random (default: -1)",
      "  --sampler S          euler, euler_a|eulera, heun, dpm2, dpm++2s|dpmpp2s, lcm (default: euler)"
    };

    static readonly string[] videoHelp = new string[]
    {
      "  --width N            Width, a multiple of 8 (default: 512)",
      "  --height N           Height, a multiple of 8 (default: 512)",
      "  --steps N            Sampling steps (default: 20)",
      "  --cfg F              CFG scale (default: 6)",
      "  --frames N           Frame count (default: 16)",
      "  --fps N              Frames per second (default: 8)",
      "  --vae PATH           Separate VAE file",
      "  --format F           mp4, gif, webp (with ffmpeg) or png frames (default: png)",
      "  --audio PATH         Audio muxed into mp4 output"
    };

    /// <summary>
    /// Prints the usage line, a blank line and "Options:", then each section's lines one after
    /// another with no separator between sections.
    /// </summary>
    static void printHelp(string usage, string[][] sections)
    {
      Program.printLines(new string[] { "Usage: cyvivex-image " + usage, "", "Options:" });
      foreach (string[] section in sections)
      {
        Program.printLines(section);
      }
    }

    /// <summary>
    /// Help for txt2img: the model options, this command's own options, then the sampler and output
    /// options.
    /// </summary>
    internal static void printTxt2ImgHelp()
    {
      Program.printHelp("txt2img --model PATH --prompt TEXT [options]", new string[][]
      {
        Program.modelHelp,
        new string[]
        {
          "  --prompt TEXT        Prompt, required",
          "  --width N            Width, a multiple of 8 (default: 512)",
          "  --height N           Height, a multiple of 8 (default: 512)",
          "  --steps N            Sampling steps (default: 20)",
          "  --cfg F              CFG scale (default: 7)",
          "  --batch N            Number of images (default: 1)",
          "  --clip-skip N        CLIP layers to skip (default: 1)",
          "  --vae PATH           Separate VAE file",
          "  --lora PATH          LoRA weights applied to each image",
          "  --format F           png or jpeg (default: png)"
        },
        Program.samplerHelp,
        Program.outputHelp
      });
    }

    /// <summary>
    /// Help for img2img, ordered like txt2img's help. The command-specific block covers the source
    /// image and strength.
    /// </summary>
    internal static void printImg2ImgHelp()
    {
      Program.printHelp("img2img --model PATH --source IMAGE --prompt TEXT [options]", new string[][]
      {
        Program.modelHelp,
        new string[]
        {
          "  --source IMAGE       Source image (PNG or JPEG), required",
          "  --prompt TEXT        Prompt, required",
          "  --strength F         How far to move from the source, 0.0 to 1.0 (default: 0.75)",
          "  --steps N            Sampling steps (default: 20)",
          "  --cfg F              CFG scale (default: 7)",
          "  --format F           png or jpeg (default: png)"
        },
        Program.samplerHelp,
        Program.outputHelp
      });
    }

    /// <summary>
    /// Help for txt2video: model options, the required prompt, the shared video options, then
    /// sampler and output options.
    /// </summary>
    internal static void printTxt2VideoHelp()
    {
      Program.printHelp("txt2video --model PATH --prompt TEXT [options]", new string[][]
      {
        Program.modelHelp,
        new string[] { "  --prompt TEXT        Prompt, required" },
        Program.videoHelp,
        Program.samplerHelp,
        Program.outputHelp
      });
    }

    /// <summary>
    /// Same layout as txt2video, with the first-frame source image added before the prompt.
    /// </summary>
    internal static void printImg2VideoHelp()
    {
      Program.printHelp("img2video --model PATH --source IMAGE --prompt TEXT [options]", new string[][]
      {
        Program.modelHelp,
        new string[]
        {
          "  --source IMAGE       First-frame image (PNG or JPEG), required",
          "  --prompt TEXT        Prompt, required"
        },
        Program.videoHelp,
        Program.samplerHelp,
        Program.outputHelp
      });
    }

    /// <summary>
    /// Same layout as the other video commands. The command-specific block adds the source video
    /// and the conditioning strength.
    /// </summary>
    internal static void printVid2VidHelp()
    {
      Program.printHelp("vid2vid --model PATH --source VIDEO --prompt TEXT [options]", new string[][]
      {
        Program.modelHelp,
        new string[]
        {
          "  --source VIDEO       Source video whose frames condition the output (needs ffmpeg), required",
          "  --prompt TEXT        Prompt, required",
          "  --vace-strength F    How strongly the source frames condition the output (default: 1)"
        },
        Program.videoHelp,
        Program.samplerHelp,
        Program.outputHelp
      });
    }

    /// <summary>
    /// Caption help has one section of its own because captioning takes a different model and none
    /// of the diffusion, video or sampler options.
    /// </summary>
    internal static void printCaptionHelp()
    {
      Program.printHelp("caption --model PATH --image IMAGE [options]", new string[][]
      {
        new string[]
        {
          "  --model PATH         Captioning model file, required",
          "  --image IMAGE        Image to describe (PNG or JPEG), required",
          "  --video VIDEO        Video whose frames are described too (needs ffmpeg)",
          "  --frame-samples N    Frames taken evenly from the video (default: 8)",
          "  --audio PATH         Audio handed to the model with the pictures",
          "  --detail D           brief, standard or detailed (default: standard)",
          "  --max-tokens N       Longest answer in tokens (default: 256)",
          "  --prompt TEXT        Own question instead of the detail level's",
          "  --gpu                Use the GPU",
          "  --verbose            Print extra details"
        }
      });
    }

    /// <summary>
    /// Scratch help also stands alone. Its options are read by parseScratchArgs in this class
    /// rather than by Config.
    /// </summary>
    internal static void printScratchHelp()
    {
      Program.printHelp("scratch --model SD15.safetensors --clip-tokenizer DIR --prompt TEXT [options]", new string[][]
      {
        new string[]
        {
          "  --model PATH         SD 1.5 checkpoint, one .safetensors file, required",
          "  --clip-tokenizer DIR Folder with the CLIP vocab.json and merges.txt, required",
          "  --prompt TEXT        What to draw (default: empty)",
          "  --negative TEXT      What to steer away from (default: empty)",
          "  --steps N            Denoising steps, 1 to 1000 (default: 20)",
          "  --cfg F              Classifier-free guidance scale (default: 7.5)",
          "  --seed N             Seed, -1 for random (default: -1)",
          "  --width N            Width, a multiple of 64 (default: 512)",
          "  --height N           Height, a multiple of 64 (default: 512)",
          "  --image PATH         Init image (PNG or JPEG) for image-to-image",
          "  --strength F         How far to move from --image, 0.0 to 1.0 (default: 0.75)",
          "  --sampler S          ddim or ddpm (default: ddim)",
          "  --preview-every N    Write a preview PNG every N steps, 0 for none (default: 0)",
          "  --output DIR         Output folder, created when missing (default: output)",
          "  --gpu                Ask for CUDA; this build runs on the CPU and says so",
          "  --verbose            Print the load time and the seed used"
        }
      });
    }

    /// <summary>
    /// Help for info, which needs only the model path.
    /// </summary>
    internal static void printInfoHelp()
    {
      Program.printHelp("info --model PATH", new string[][]
      {
        new string[] { "  --model PATH         Model file to describe: path, name, size and modification time" }
      });
    }

    internal static string saveOutputImage(string prefix, Config.CliConfig cliCfg, Types.GeneratedImage result)
    {
      // CreateDirectory also creates any missing parent folders, so a nested --output path works
      // on the first run.
      string outputDir = cliCfg.outputPath;

      if (!Directory.Exists(outputDir))
      {
        Directory.CreateDirectory(outputDir);
      }

      // The extension comes from the same exact "jpeg" test that prepareOutputData uses, so a .jpg
      // file always holds JPEG bytes and every other format gets .png.
      string ext = string.Equals(cliCfg.outputFormat, "jpeg") ? ".jpg" : ".png";
      // The name is the prefix, an underscore, the current UTC tick count and the extension. For
      // example, prefix "txt2img" at tick 1234 with format "jpeg" gives "txt2img_1234.jpg".
      string fileName = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<string, long, string>>("%s%P()_%d%P()%s%P()", new object[]
      {
        prefix,
        DateTime.UtcNow.Ticks,
        ext
      }, null));
      string outputPath = Path.Combine(outputDir, fileName);
      // The conversion happens only at save time, so result.imageData stays PNG for anything else
      // that reads it.
      byte[] preparedData = Program.prepareOutputData(cliCfg.outputFormat, result.imageData);
      ImageIO.saveImage(outputPath, preparedData);
      // Returns the full path so the caller can report where the image went.
      return outputPath;
    }

    /// <summary>
    /// Prints the saved path followed by size, seed, steps and generation time, each on its own
    /// stdout line.
    /// </summary>
    internal static void printGenerationResult(string outputPath, Types.GeneratedImage result)
    {
      PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Image saved: %s")).Invoke(outputPath);
      PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, FSharpFunc<int, Unit>>>(Console.Out, new PrintfFormat<FSharpFunc<int, FSharpFunc<int, Unit>>, TextWriter, Unit, Unit, Tuple<int, int>>("  Size: %dx%d")).Invoke(result.width).Invoke(result.height);
      PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<long, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<long, Unit>, TextWriter, Unit, Unit, long>("  Seed: %d")).Invoke(result.seed);
      PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit, int>("  Steps: %d")).Invoke(result.steps);
      PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<long, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<long, Unit>, TextWriter, Unit, Unit, long>("  Time: %dms")).Invoke(result.generationTimeMs);
    }

    /// <summary>
    /// Public entry for txt2img. main and the tool list both go through here, so errors get the
    /// same handling either way.
    /// </summary>
    public static int runTextToImage(string[] args)
    {
      return Program.runWithErrorHandling(new Program.TextToImageRun(args));
    }

    /// <summary>
    /// Public entry for img2img, wrapped in the same error handling as the other commands.
    /// </summary>
    public static int runImageToImage(string[] args)
    {
      return Program.runWithErrorHandling(new Program.ImageToImageRun(args));
    }

    internal static VideoIO.VideoWriteResult saveOutputVideo(string prefix, Config.CliConfig cliCfg, Types.GeneratedVideo video)
    {
      // As with images, the output folder and any missing parents are created before writing.
      string outputDir = cliCfg.outputPath;
      if (!Directory.Exists(outputDir))
        Directory.CreateDirectory(outputDir);

      // The video format comes from the --format text through VideoIO.parseVideoFormat. The file
      // stem follows the same prefix_ticks pattern as images, without an extension.
      VideoIO.VideoFormat format = VideoIO.parseVideoFormat(cliCfg.outputFormat);
      string stem = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<string, long>>("%s%P()_%d%P()", new object[]
      {
        prefix,
        DateTime.UtcNow.Ticks
      }, null));

      // When --audio is given with a PNG sequence or GIF output, a note goes to stderr. The audio
      // path is still passed to writeVideo unchanged.
      if (OptionModule.IsSome(cliCfg.audioPath))
      {
        bool ignoresAudio = format.Equals(VideoIO.VideoFormat.ImageSequence, LanguagePrimitives.GenericEqualityComparer)
          || format.Equals(VideoIO.VideoFormat.Gif, LanguagePrimitives.GenericEqualityComparer);
        if (ignoresAudio)
          PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Error, new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Note: --audio is only muxed into mp4/webp output; ignored for the current --format."));
      }
      // writeVideo reports whether it wrote one file or a frame folder, and printVideoResult
      // prints lines to match.
      return VideoIO.writeVideo(format, video, outputDir, stem, cliCfg.audioPath);
    }

    internal static void printVideoResult(VideoIO.VideoWriteResult result, Types.GeneratedVideo video)
    {
      // The WroteSequence case covers a folder of PNG frames, whether asked for or used as a
      // fallback. Any other result is read as WroteFile.
      if (result is VideoIO.VideoWriteResult.WroteSequence)
      {
        VideoIO.VideoWriteResult.WroteSequence wroteSeq = (VideoIO.VideoWriteResult.WroteSequence)result;
        bool fellBack = wroteSeq._fellBack;
        string dir = wroteSeq._dir;
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, FSharpFunc<int, Unit>>>(Console.Out, new PrintfFormat<FSharpFunc<string, FSharpFunc<int, Unit>>, TextWriter, Unit, Unit, Tuple<string, int>>("Frames saved: %s (%d PNG frames)")).Invoke(dir).Invoke(video.frameCount);
        // fellBack marks a sequence written because ffmpeg was not found even though a single
        // video file was requested. The notes go to stderr so stdout keeps only the result lines.
        if (fellBack)
        {
          PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Error, new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Note: ffmpeg not found — wrote an image sequence instead of a single video file."));
          PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Error, new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("      Install ffmpeg (see README) and re-run with --format mp4|gif|webp, or set CYVIVEX_FFMPEG=<path>."));
        }
      }
      else
      {
        VideoIO.VideoWriteResult.WroteFile wroteFile = (VideoIO.VideoWriteResult.WroteFile)result;
        string path = wroteFile._path;
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Video saved: %s")).Invoke(path);
      }

      // These lines print for both cases, with size, frame count and rate, seed and time taken
      // from the generated video rather than from the written files.
      PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, FSharpFunc<int, Unit>>>(Console.Out, new PrintfFormat<FSharpFunc<int, FSharpFunc<int, Unit>>, TextWriter, Unit, Unit, Tuple<int, int>>("  Size: %dx%d")).Invoke(video.width).Invoke(video.height);
      PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, FSharpFunc<int, Unit>>>(Console.Out, new PrintfFormat<FSharpFunc<int, FSharpFunc<int, Unit>>, TextWriter, Unit, Unit, Tuple<int, int>>("  Frames: %d @ %d fps")).Invoke(video.frameCount).Invoke(video.fps);
      PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<long, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<long, Unit>, TextWriter, Unit, Unit, long>("  Seed: %d")).Invoke(video.seed);
      PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<long, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<long, Unit>, TextWriter, Unit, Unit, long>("  Time: %dms")).Invoke(video.generationTimeMs);
    }

    /// <summary>
    /// Public entry for txt2video, also used by its tool entry.
    /// </summary>
    public static int runTextToVideo(string[] args)
    {
      return Program.runWithErrorHandling(new Program.TextToVideoRun(args));
    }

    /// <summary>
    /// Public entry for img2video, also used by its tool entry.
    /// </summary>
    public static int runImageToVideo(string[] args)
    {
      return Program.runWithErrorHandling(new Program.ImageToVideoRun(args));
    }

    /// <summary>
    /// Public entry for vid2vid, also used by its tool entry.
    /// </summary>
    public static int runVideoToVideo(string[] args)
    {
      return Program.runWithErrorHandling(new Program.VideoToVideoRun(args));
    }

    /// <summary>
    /// Public entry for caption, also used by its tool entry.
    /// </summary>
    public static int runCaption(string[] args)
    {
      return Program.runWithErrorHandling(new Program.CaptionRun(args));
    }

    /// <summary>
    /// Public entry for info. main reaches it, but it is not in the tool list.
    /// </summary>
    public static int runInfo(string[] args)
    {
      return Program.runWithErrorHandling(new Program.InfoRun(args));
    }

    /// <summary>
    /// The flag can be anywhere after the command name. So "txt2img --prompt -h" prints help
    /// instead of using "-h" as the prompt.
    /// </summary>
    internal static bool hasHelp(FSharpList<string> args)
    {
      return ListModule.Exists<string>(Program.HelpFlagPredicate.Instance, args);
    }

    /// <summary>
    /// Public entry for scratch, also used by its tool entry.
    /// </summary>
    public static int runScratch(string[] args)
    {
      return Program.runWithErrorHandling(new Program.ScratchRun(args));
    }

    /// <summary>
    /// Delegates to main so the entry point has the conventional C# name while main keeps the F#
    /// entry-point attribute.
    /// </summary>
    public static int Main(string[] args) => Program.main(args);

    [global::Microsoft.FSharp.Core.EntryPointAttribute]
    public static int main(string[] args)
    {
      // The arguments become an F# list. TailOrNull is null only for the empty list, so the test
      // below means "at least one argument".
      FSharpList<string> argList = ArrayModule.ToList<string>(args);
      if (argList.TailOrNull != null)
      {
        if (string.Equals(argList.HeadOrDefault, "--mcp-server"))
        {
          // --mcp-server is checked only as the first argument. Anything after it is ignored and
          // the process serves tools until stdin closes.
          return Program.runMcpServer();
        }
        else if (string.Equals(argList.HeadOrDefault, "txt2img"))
        {
          // Only the arguments after the command name are searched for a help flag. The command
          // then receives that same tail as an array.
          if (Program.hasHelp(argList.TailOrNull))
          {
            Program.printTxt2ImgHelp();
            return 0;
          }
          else
          {
            return Program.runTextToImage(ListModule.ToArray<string>(argList.TailOrNull));
          }
        }
        else if (string.Equals(argList.HeadOrDefault, "img2img"))
        {
          if (Program.hasHelp(argList.TailOrNull))
          {
            Program.printImg2ImgHelp();
            return 0;
          }
          else
          {
            return Program.runImageToImage(ListModule.ToArray<string>(argList.TailOrNull));
          }
        }
        else if (string.Equals(argList.HeadOrDefault, "txt2video"))
        {
          if (Program.hasHelp(argList.TailOrNull))
          {
            Program.printTxt2VideoHelp();
            return 0;
          }
          else
          {
            return Program.runTextToVideo(ListModule.ToArray<string>(argList.TailOrNull));
          }
        }
        else if (string.Equals(argList.HeadOrDefault, "img2video"))
        {
          if (Program.hasHelp(argList.TailOrNull))
          {
            Program.printImg2VideoHelp();
            return 0;
          }
          else
          {
            return Program.runImageToVideo(ListModule.ToArray<string>(argList.TailOrNull));
          }
        }
        else if (string.Equals(argList.HeadOrDefault, "vid2vid"))
        {
          if (Program.hasHelp(argList.TailOrNull))
          {
            Program.printVid2VidHelp();
            return 0;
          }
          else
          {
            return Program.runVideoToVideo(ListModule.ToArray<string>(argList.TailOrNull));
          }
        }
        else if (string.Equals(argList.HeadOrDefault, "caption"))
        {
          if (Program.hasHelp(argList.TailOrNull))
          {
            Program.printCaptionHelp();
            return 0;
          }
          else
          {
            return Program.runCaption(ListModule.ToArray<string>(argList.TailOrNull));
          }
        }
        else if (string.Equals(argList.HeadOrDefault, "scratch"))
        {
          if (Program.hasHelp(argList.TailOrNull))
          {
            Program.printScratchHelp();
            return 0;
          }
          else
          {
            return Program.runScratch(ListModule.ToArray<string>(argList.TailOrNull));
          }
        }
        else if (string.Equals(argList.HeadOrDefault, "info"))
        {
          if (Program.hasHelp(argList.TailOrNull))
          {
            Program.printInfoHelp();
            return 0;
          }
          else
          {
            return Program.runInfo(ListModule.ToArray<string>(argList.TailOrNull));
          }
        }
        else if (!string.Equals(argList.HeadOrDefault, "--help") && !string.Equals(argList.HeadOrDefault, "-h"))
        {
          string unknownCommand = argList.HeadOrDefault;
          PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Error, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Error: Unknown command '%s'")).Invoke(unknownCommand);
          Program.printUsage();
          return 1;
        }
      }

      // Reached with no arguments or with --help or -h as the first argument. In both cases usage
      // is printed and the exit code is 0.
      Program.printUsage();
      return 0;
    }

    /// <summary>
    /// Parses scratch flags in place into ref cells that the caller has set to their defaults.
    /// --gpu and --verbose take no value. Every other known flag takes the following token as its
    /// value, even when that token starts with "--".
    /// </summary>
    internal static void parseScratchArgs(FSharpRef<string> modelPath, FSharpRef<string> tokenizerDir, FSharpRef<bool> gpu, FSharpRef<string> outputDir, FSharpRef<bool> verbose, FSharpRef<ScratchSdPipeline.ScratchGenerateParams> p, FSharpList<string> args)
    {
      while (args.TailOrNull != null)
      {
        string flag = args.HeadOrDefault;
        // The loop runs while args is non-empty. Each pass consumes one token for a switch, a
        // trailing flag or an unknown flag, and two tokens for a recognised flag with a value.
        FSharpList<string> tail = args.TailOrNull;

        if (string.Equals(flag, "--gpu"))
        {
          gpu.contents = true;
          args = tail;
          continue;
        }
        if (string.Equals(flag, "--verbose"))
        {
          verbose.contents = true;
          args = tail;
          continue;
        }
        // A flag with nothing after it is dropped without effect. For example, "--steps" as the
        // last token leaves steps at its default.
        if (tail.TailOrNull == null)
        {
          args = tail;
          continue;
        }

        string value = tail.HeadOrDefault;
        // The record is immutable, so each branch rebuilds it with one field replaced and the
        // other fields copied from the current contents. Later repeats of a flag override earlier
        // ones.
        ScratchSdPipeline.ScratchGenerateParams currP = p.contents;
        if (string.Equals(flag, "--model"))
        {
          modelPath.contents = value;
        }
        else if (string.Equals(flag, "--clip-tokenizer"))
        {
          tokenizerDir.contents = value;
        }
        else if (string.Equals(flag, "--prompt"))
        {
          p.contents = new ScratchSdPipeline.ScratchGenerateParams(value, currP.negative, currP.steps, currP.cfg, currP.seed, currP.width, currP.height, currP.initImage, currP.strength, currP.sampler, currP.previewEvery);
        }
        else if (string.Equals(flag, "--negative"))
        {
          p.contents = new ScratchSdPipeline.ScratchGenerateParams(currP.prompt, value, currP.steps, currP.cfg, currP.seed, currP.width, currP.height, currP.initImage, currP.strength, currP.sampler, currP.previewEvery);
        }
        else if (string.Equals(flag, "--steps"))
        {
          // Numbers are parsed with the invariant culture, so "7.5" means seven and a half
          // whatever the machine's locale. Text that doesn't parse throws, and
          // runWithErrorHandling reports the error with exit code 1.
          p.contents = new ScratchSdPipeline.ScratchGenerateParams(currP.prompt, currP.negative, int.Parse(value, CultureInfo.InvariantCulture), currP.cfg, currP.seed, currP.width, currP.height, currP.initImage, currP.strength, currP.sampler, currP.previewEvery);
        }
        else if (string.Equals(flag, "--cfg"))
        {
          p.contents = new ScratchSdPipeline.ScratchGenerateParams(currP.prompt, currP.negative, currP.steps, float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture), currP.seed, currP.width, currP.height, currP.initImage, currP.strength, currP.sampler, currP.previewEvery);
        }
        else if (string.Equals(flag, "--seed"))
        {
          p.contents = new ScratchSdPipeline.ScratchGenerateParams(currP.prompt, currP.negative, currP.steps, currP.cfg, long.Parse(value, CultureInfo.InvariantCulture), currP.width, currP.height, currP.initImage, currP.strength, currP.sampler, currP.previewEvery);
        }
        else if (string.Equals(flag, "--width"))
        {
          p.contents = new ScratchSdPipeline.ScratchGenerateParams(currP.prompt, currP.negative, currP.steps, currP.cfg, currP.seed, int.Parse(value, CultureInfo.InvariantCulture), currP.height, currP.initImage, currP.strength, currP.sampler, currP.previewEvery);
        }
        else if (string.Equals(flag, "--height"))
        {
          p.contents = new ScratchSdPipeline.ScratchGenerateParams(currP.prompt, currP.negative, currP.steps, currP.cfg, currP.seed, currP.width, int.Parse(value, CultureInfo.InvariantCulture), currP.initImage, currP.strength, currP.sampler, currP.previewEvery);
        }
        else if (string.Equals(flag, "--image"))
        {
          // --image switches the run to image-to-image by setting the init image to Some. Strength
          // is kept from its own flag or default.
          p.contents = new ScratchSdPipeline.ScratchGenerateParams(currP.prompt, currP.negative, currP.steps, currP.cfg, currP.seed, currP.width, currP.height, FSharpOption<string>.Some(value), currP.strength, currP.sampler, currP.previewEvery);
        }
        else if (string.Equals(flag, "--strength"))
        {
          p.contents = new ScratchSdPipeline.ScratchGenerateParams(currP.prompt, currP.negative, currP.steps, currP.cfg, currP.seed, currP.width, currP.height, currP.initImage, float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture), currP.sampler, currP.previewEvery);
        }
        else if (string.Equals(flag, "--sampler"))
        {
          ScratchSdPipeline.ScratchSamplerKind sampler;
          // The sampler name is lowercased first, so "DDIM" and "ddim" both work. Any other name
          // stops parsing with an exception naming both accepted values.
          string samplerName = value.ToLowerInvariant();
          if (string.Equals(samplerName, "ddpm"))
          {
            sampler = ScratchSdPipeline.ScratchSamplerKind.Ddpm;
          }
          else if (string.Equals(samplerName, "ddim"))
          {
            sampler = ScratchSdPipeline.ScratchSamplerKind.Ddim;
          }
          else
          {
            throw new Exception("Unknown scratch sampler: " + samplerName + " (expected ddim or ddpm)");
          }
          p.contents = new ScratchSdPipeline.ScratchGenerateParams(currP.prompt, currP.negative, currP.steps, currP.cfg, currP.seed, currP.width, currP.height, currP.initImage, currP.strength, sampler, currP.previewEvery);
        }
        else if (string.Equals(flag, "--preview-every"))
        {
          p.contents = new ScratchSdPipeline.ScratchGenerateParams(currP.prompt, currP.negative, currP.steps, currP.cfg, currP.seed, currP.width, currP.height, currP.initImage, currP.strength, currP.sampler, int.Parse(value, CultureInfo.InvariantCulture));
        }
        else if (string.Equals(flag, "--output"))
        {
          outputDir.contents = value;
        }
        else
        {
          // An unknown flag skips only itself, so its would-be value is read as the next flag. For
          // example, "--foo 3 --steps 30" ignores --foo, skips "3" as unknown too, then sets steps
          // to 30.
          args = tail;
          continue;
        }

        // Skips both the flag and its value. For example, ["--steps","30","--gpu"] sets steps to
        // 30, and the next pass sets gpu.
        args = tail.TailOrNull;
      }
    }

    /// <summary>
    /// Last stage of a curried two-int printer: it passes the height to the wrapped printf function
    /// and returns unit.
    /// </summary>
    [Serializable]
    internal sealed class ImageSizePrinterTail : FSharpFunc<int, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, Unit> clo2;

      [DebuggerNonUserCode]
      internal ImageSizePrinterTail(FSharpFunc<int, Unit> clo2)
      {
        this.clo2 = clo2;
      }

      public override Unit Invoke(int height)
      {
        this.clo2.Invoke(height);
        return null;
      }
    }

    /// <summary>
    /// Adapts a curried printf taking width then height. Applying the width returns the tail stage
    /// that waits for the height.
    /// </summary>
    [Serializable]
    internal sealed class ImageSizePrinter : FSharpFunc<int, FSharpFunc<int, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<int, Unit>> clo1;

      [DebuggerNonUserCode]
      internal ImageSizePrinter(FSharpFunc<int, FSharpFunc<int, Unit>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<int, Unit> Invoke(int width)
      {
        return new Program.ImageSizePrinterTail(this.clo1.Invoke(width));
      }
    }

    /// <summary>
    /// Progress callback for txt2img. It forwards each update to printProgress, and the shared
    /// Instance is what gets installed in Diffusion.
    /// </summary>
    [Serializable]
    internal sealed class TextToImageProgressHandler : FSharpFunc<Types.GenerationProgress, Unit>
    {
      [DebuggerNonUserCode]
      internal TextToImageProgressHandler()
      {
      }

      public override Unit Invoke(Types.GenerationProgress progress)
      {
        Program.printProgress(progress);
        return null;
      }

      internal static readonly Program.TextToImageProgressHandler Instance = new Program.TextToImageProgressHandler();
    }

    /// <summary>
    /// Last stage of the three-int printer, which takes the final int.
    /// </summary>
    [Serializable]
    internal sealed class TripleIntPrinterTail : FSharpFunc<int, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, Unit> clo3;

      [DebuggerNonUserCode]
      internal TripleIntPrinterTail(FSharpFunc<int, Unit> clo3)
      {
        this.clo3 = clo3;
      }

      public override Unit Invoke(int height)
      {
        this.clo3.Invoke(height);
        return null;
      }
    }

    /// <summary>
    /// Middle stage of the three-int printer: it applies the width and returns the stage that waits
    /// for the height.
    /// </summary>
    [Serializable]
    internal sealed class TripleIntPrinterMid : FSharpFunc<int, FSharpFunc<int, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<int, Unit>> clo2;

      [DebuggerNonUserCode]
      internal TripleIntPrinterMid(FSharpFunc<int, FSharpFunc<int, Unit>> clo2)
      {
        this.clo2 = clo2;
      }

      public override FSharpFunc<int, Unit> Invoke(int width)
      {
        return new Program.TripleIntPrinterTail(this.clo2.Invoke(width));
      }
    }

    /// <summary>
    /// Adapts the three-argument "Generating %d image(s) at %dx%d" printf into one argument per
    /// Invoke: batch count, width, then height.
    /// </summary>
    [Serializable]
    internal sealed class TripleIntPrinter : FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>> clo1;

      [DebuggerNonUserCode]
      internal TripleIntPrinter(FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<int, FSharpFunc<int, Unit>> Invoke(int batchCount)
      {
        return new Program.TripleIntPrinterMid(this.clo1.Invoke(batchCount));
      }
    }

    /// <summary>
    /// Last stage of the int-long-long printer, which applies the time in milliseconds.
    /// </summary>
    [Serializable]
    internal sealed class IntLongLongPrinterTail : FSharpFunc<long, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<long, Unit> clo3;

      [DebuggerNonUserCode]
      internal IntLongLongPrinterTail(FSharpFunc<long, Unit> clo3)
      {
        this.clo3 = clo3;
      }

      public override Unit Invoke(long timeMs)
      {
        this.clo3.Invoke(timeMs);
        return null;
      }
    }

    /// <summary>
    /// Middle stage: it applies the seed and returns the stage that waits for the time.
    /// </summary>
    [Serializable]
    internal sealed class IntLongLongPrinterMid : FSharpFunc<long, FSharpFunc<long, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<long, FSharpFunc<long, Unit>> clo2;

      [DebuggerNonUserCode]
      internal IntLongLongPrinterMid(FSharpFunc<long, FSharpFunc<long, Unit>> clo2)
      {
        this.clo2 = clo2;
      }

      public override FSharpFunc<long, Unit> Invoke(long seed)
      {
        return new Program.IntLongLongPrinterTail(this.clo2.Invoke(seed));
      }
    }

    /// <summary>
    /// Adapts the per-image verbose line "Image %d: seed %d, %dms", taking the image number, seed
    /// and time one at a time.
    /// </summary>
    [Serializable]
    internal sealed class IntLongLongPrinter : FSharpFunc<int, FSharpFunc<long, FSharpFunc<long, Unit>>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<long, FSharpFunc<long, Unit>>> clo1;

      [DebuggerNonUserCode]
      internal IntLongLongPrinter(FSharpFunc<int, FSharpFunc<long, FSharpFunc<long, Unit>>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<long, FSharpFunc<long, Unit>> Invoke(int imageNumber)
      {
        return new Program.IntLongLongPrinterMid(this.clo1.Invoke(imageNumber));
      }
    }

    [Serializable]
    internal sealed partial class TextToImageRun : FSharpFunc<Unit, int>
    {
      /// <summary>
      /// The command's arguments, without the command name, kept until runWithErrorHandling invokes
      /// the closure.
      /// </summary>
      public string[] args;

      [DebuggerNonUserCode]
      internal TextToImageRun(string[] args)
      {
        this.args = args;
      }
      /// <summary>
      /// textToImage makes one image per call, so --batch N calls it N times; a fixed seed steps
      /// up by one per image so that the images differ.
      /// </summary>
      public override int Invoke(Unit unitVar0)
      {
        // Config fills the model config, generation parameters and CLI settings from the
        // arguments, starting from CPU model defaults, the SD 1.5 generation defaults and the
        // standard CLI defaults.
        Tuple<Types.DiffusionModelConfig, Types.TextToImageParams, Config.CliConfig> parsed = Config.parseTextToImageArgs(Types.DiffusionModelConfigs.defaultCpu, Types.TextToImageDefaults.sd15, Config.CliDefaults.standard, ArrayModule.ToList<string>(this.args));
        Types.TextToImageParams imgParams = parsed.Item2;
        Config.CliConfig cliCfg = parsed.Item3;
        // The progress callback is installed before the model loads, so every later Diffusion call
        // in this run reports through printProgress. The using handle is disposed when Invoke
        // ends, including when it throws.
        Diffusion.setProgressCallback(FSharpOption<FSharpFunc<Types.GenerationProgress, Unit>>.Some(Program.TextToImageProgressHandler.Instance));
        using Diffusion.DiffusionModelHandle handle = Diffusion.loadModel(parsed.Item1);
        if (cliCfg.verbose)
          new Program.TripleIntPrinter(PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>>>(Console.Out, new PrintfFormat<FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>>, TextWriter, Unit, Unit, Tuple<int, int, int>>("Generating %d image(s) at %dx%d"))).Invoke(imgParams.batchCount).Invoke(imgParams.size.Width).Invoke(imgParams.size.Height);
        // With a batch count of 0 or less the loop never runs, and the command still returns 0.
        for (int i = 0; i < imgParams.batchCount; i++)
        {
          // A negative seed is passed on unchanged for every image. A fixed seed of 42 with batch
          // 3 gives seeds 42, 43 and 44.
          long seed = imgParams.seed < 0L ? imgParams.seed : imgParams.seed + i;
          // Only the seed differs from the parsed parameters. The batch count is copied as is, but
          // each call still makes a single image.
          Types.TextToImageParams p = new Types.TextToImageParams(imgParams.prompt, imgParams.negativePrompt, imgParams.size, imgParams.steps, imgParams.cfgScale, seed, imgParams.sampler, imgParams.clipSkip, imgParams.batchCount);
          Types.GeneratedImage result = Diffusion.textToImage(handle, p);
          // Each image is saved and reported before the next one starts, so an error partway
          // through keeps the images already written.
          string outputPath = Program.saveOutputImage("txt2img", cliCfg, result);
          Program.printGenerationResult(outputPath, result);
          if (cliCfg.verbose)
            new Program.IntLongLongPrinter(PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, FSharpFunc<long, FSharpFunc<long, Unit>>>>(Console.Out, new PrintfFormat<FSharpFunc<int, FSharpFunc<long, FSharpFunc<long, Unit>>>, TextWriter, Unit, Unit, Tuple<int, long, long>>("  Image %d: seed %d, %dms"))).Invoke(i + 1).Invoke(result.seed).Invoke(result.generationTimeMs);
        }
        return 0;
      }
    }

    [Serializable]
    internal sealed class ImageToImageProgressHandler : FSharpFunc<Types.GenerationProgress, Unit>
    {
      [DebuggerNonUserCode]
      internal ImageToImageProgressHandler()
      {
      }

      public override Unit Invoke(Types.GenerationProgress progress)
      {
        Program.printProgress(progress);
        return null;
      }

      /// <summary>
      /// Shared callback instance installed for img2img runs.
      /// </summary>
      internal static readonly Program.ImageToImageProgressHandler Instance = new Program.ImageToImageProgressHandler();
    }

    /// <summary>
    /// Last stage of the string-float printer, which applies the strength.
    /// </summary>
    [Serializable]
    internal sealed class StringFloatPrinterTail : FSharpFunc<float, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<float, Unit> clo2;

      [DebuggerNonUserCode]
      internal StringFloatPrinterTail(FSharpFunc<float, Unit> clo2)
      {
        this.clo2 = clo2;
      }

      public override Unit Invoke(float strength)
      {
        this.clo2.Invoke(strength);
        return null;
      }
    }

    /// <summary>
    /// Adapts "Source: %s (strength %.2f)" so the source path and the strength are applied one at a
    /// time.
    /// </summary>
    [Serializable]
    internal sealed class StringFloatPrinter : FSharpFunc<string, FSharpFunc<float, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<float, Unit>> clo1;

      [DebuggerNonUserCode]
      internal StringFloatPrinter(FSharpFunc<string, FSharpFunc<float, Unit>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<float, Unit> Invoke(string sourcePath)
      {
        return new Program.StringFloatPrinterTail(this.clo1.Invoke(sourcePath));
      }
    }

    [Serializable]
    internal sealed partial class ImageToImageRun : FSharpFunc<Unit, int>
    {
      public string[] args;

      [DebuggerNonUserCode]
      internal ImageToImageRun(string[] args)
      {
        this.args = args;
      }
      /// <summary>
      /// Same flow as txt2img, but with one generation from the source image and no batch loop.
      /// </summary>
      public override int Invoke(Unit unitVar0)
      {
        Tuple<Types.DiffusionModelConfig, Types.ImageToImageParams, Config.CliConfig> parsed = Config.parseImageToImageArgs(Types.DiffusionModelConfigs.defaultCpu, Types.ImageToImageDefaults.standard, Config.CliDefaults.standard, ArrayModule.ToList<string>(this.args));
        Types.ImageToImageParams imgParams = parsed.Item2;
        Config.CliConfig cliCfg = parsed.Item3;
        // The callback is set before loading, as in txt2img, so sampling steps show on stderr.
        Diffusion.setProgressCallback(FSharpOption<FSharpFunc<Types.GenerationProgress, Unit>>.Some(Program.ImageToImageProgressHandler.Instance));
        using Diffusion.DiffusionModelHandle handle = Diffusion.loadModel(parsed.Item1);
        if (cliCfg.verbose)
          new Program.StringFloatPrinter(PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, FSharpFunc<float, Unit>>>(Console.Out, new PrintfFormat<FSharpFunc<string, FSharpFunc<float, Unit>>, TextWriter, Unit, Unit, Tuple<string, float>>("Source: %s (strength %.2f)"))).Invoke(imgParams._sourceImagePath).Invoke(imgParams._strength);
        Types.GeneratedImage result = Diffusion.imageToImage(handle, imgParams);
        string outputPath = Program.saveOutputImage("img2img", cliCfg, result);
        Program.printGenerationResult(outputPath, result);
        return 0;
      }
    }

    /// <summary>
    /// Last stage of a string-then-int printer for a frame count.
    /// </summary>
    [Serializable]
    internal sealed class FramesSavedPrinterTail : FSharpFunc<int, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, Unit> clo2;

      [DebuggerNonUserCode]
      internal FramesSavedPrinterTail(FSharpFunc<int, Unit> clo2)
      {
        this.clo2 = clo2;
      }

      public override Unit Invoke(int frameCount)
      {
        this.clo2.Invoke(frameCount);
        return null;
      }
    }

    /// <summary>
    /// Adapts a printf taking a folder path and then a frame count.
    /// </summary>
    [Serializable]
    internal sealed class FramesSavedPrinter : FSharpFunc<string, FSharpFunc<int, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<int, Unit>> clo1;

      [DebuggerNonUserCode]
      internal FramesSavedPrinter(FSharpFunc<string, FSharpFunc<int, Unit>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<int, Unit> Invoke(string dir)
      {
        return new Program.FramesSavedPrinterTail(this.clo1.Invoke(dir));
      }
    }

    /// <summary>
    /// Last stage of the two-int video size printer.
    /// </summary>
    [Serializable]
    internal sealed class VideoSizePrinterTail : FSharpFunc<int, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, Unit> clo2;

      [DebuggerNonUserCode]
      internal VideoSizePrinterTail(FSharpFunc<int, Unit> clo2)
      {
        this.clo2 = clo2;
      }

      public override Unit Invoke(int height)
      {
        this.clo2.Invoke(height);
        return null;
      }
    }

    /// <summary>
    /// Adapts a curried printf taking a video's width and then its height.
    /// </summary>
    [Serializable]
    internal sealed class VideoSizePrinter : FSharpFunc<int, FSharpFunc<int, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<int, Unit>> clo1;

      [DebuggerNonUserCode]
      internal VideoSizePrinter(FSharpFunc<int, FSharpFunc<int, Unit>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<int, Unit> Invoke(int width)
      {
        return new Program.VideoSizePrinterTail(this.clo1.Invoke(width));
      }
    }

    /// <summary>
    /// Last stage of a frame-count-and-fps printer.
    /// </summary>
    [Serializable]
    internal sealed class VideoFramesPrinterTail : FSharpFunc<int, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, Unit> clo2;

      [DebuggerNonUserCode]
      internal VideoFramesPrinterTail(FSharpFunc<int, Unit> clo2)
      {
        this.clo2 = clo2;
      }

      public override Unit Invoke(int fps)
      {
        this.clo2.Invoke(fps);
        return null;
      }
    }

    /// <summary>
    /// Adapts a curried printf taking a frame count and then a frame rate.
    /// </summary>
    [Serializable]
    internal sealed class VideoFramesPrinter : FSharpFunc<int, FSharpFunc<int, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<int, Unit>> clo1;

      [DebuggerNonUserCode]
      internal VideoFramesPrinter(FSharpFunc<int, FSharpFunc<int, Unit>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<int, Unit> Invoke(int frameCount)
      {
        return new Program.VideoFramesPrinterTail(this.clo1.Invoke(frameCount));
      }
    }

    [Serializable]
    internal sealed class TextToVideoProgressHandler : FSharpFunc<Types.GenerationProgress, Unit>
    {
      [DebuggerNonUserCode]
      internal TextToVideoProgressHandler()
      {
      }

      public override Unit Invoke(Types.GenerationProgress progress)
      {
        Program.printProgress(progress);
        return null;
      }

      /// <summary>
      /// Shared callback instance installed for txt2video runs.
      /// </summary>
      internal static readonly Program.TextToVideoProgressHandler Instance = new Program.TextToVideoProgressHandler();
    }

    /// <summary>
    /// Last stage of the four-int printer, which applies the fps.
    /// </summary>
    [Serializable]
    internal sealed class QuadIntPrinterTail : FSharpFunc<int, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, Unit> clo4;

      [DebuggerNonUserCode]
      internal QuadIntPrinterTail(FSharpFunc<int, Unit> clo4)
      {
        this.clo4 = clo4;
      }

      public override Unit Invoke(int fps)
      {
        this.clo4.Invoke(fps);
        return null;
      }
    }

    /// <summary>
    /// Third stage: it applies the height and returns the stage that waits for the fps.
    /// </summary>
    [Serializable]
    internal sealed class QuadIntPrinterThird : FSharpFunc<int, FSharpFunc<int, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<int, Unit>> clo3;

      [DebuggerNonUserCode]
      internal QuadIntPrinterThird(FSharpFunc<int, FSharpFunc<int, Unit>> clo3)
      {
        this.clo3 = clo3;
      }

      public override FSharpFunc<int, Unit> Invoke(int height)
      {
        return new Program.QuadIntPrinterTail(this.clo3.Invoke(height));
      }
    }

    /// <summary>
    /// Second stage: it applies the width and returns the stage that waits for the height.
    /// </summary>
    [Serializable]
    internal sealed class QuadIntPrinterSecond : FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>> clo2;

      [DebuggerNonUserCode]
      internal QuadIntPrinterSecond(FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>> clo2)
      {
        this.clo2 = clo2;
      }

      public override FSharpFunc<int, FSharpFunc<int, Unit>> Invoke(int width)
      {
        return new Program.QuadIntPrinterThird(this.clo2.Invoke(width));
      }
    }

    /// <summary>
    /// Adapts "Generating %d frames at %dx%d, %d fps" into four single-argument steps: frames,
    /// width, height, fps.
    /// </summary>
    [Serializable]
    internal sealed class QuadIntPrinter : FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>>> clo1;

      [DebuggerNonUserCode]
      internal QuadIntPrinter(FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>> Invoke(int frameCount)
      {
        return new Program.QuadIntPrinterSecond(this.clo1.Invoke(frameCount));
      }
    }

    [Serializable]
    internal sealed partial class TextToVideoRun : FSharpFunc<Unit, int>
    {
      public string[] args;

      [DebuggerNonUserCode]
      internal TextToVideoRun(string[] args)
      {
        this.args = args;
      }
      /// <summary>
      /// Parses, installs the progress callback, loads the model and generates all frames in one
      /// call, then saves and prints the summary.
      /// </summary>
      public override int Invoke(Unit unitVar0)
      {
        Tuple<Types.DiffusionModelConfig, Types.TextToVideoParams, Config.CliConfig> parsed = Config.parseTextToVideoArgs(Types.DiffusionModelConfigs.defaultCpu, Types.TextToVideoDefaults.standard, Config.CliDefaults.standard, ArrayModule.ToList<string>(this.args));
        Types.TextToVideoParams vidParams = parsed.Item2;
        Config.CliConfig cliCfg = parsed.Item3;
        Diffusion.setProgressCallback(FSharpOption<FSharpFunc<Types.GenerationProgress, Unit>>.Some(Program.TextToVideoProgressHandler.Instance));
        using Diffusion.DiffusionModelHandle handle = Diffusion.loadModel(parsed.Item1);
        if (cliCfg.verbose)
          new Program.QuadIntPrinter(PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>>>>(Console.Out, new PrintfFormat<FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>>>, TextWriter, Unit, Unit, Tuple<int, int, int, int>>("Generating %d frames at %dx%d, %d fps"))).Invoke(vidParams._frameCount).Invoke(vidParams._size.Width).Invoke(vidParams._size.Height).Invoke(vidParams._fps);
        Types.GeneratedVideo video = Diffusion.textToVideo(handle, vidParams);
        // The file is written before anything is printed, and printVideoResult reports whichever
        // form saveOutputVideo produced.
        Program.printVideoResult(Program.saveOutputVideo("txt2video", cliCfg, video), video);
        return 0;
      }
    }

    [Serializable]
    internal sealed class ImageToVideoProgressHandler : FSharpFunc<Types.GenerationProgress, Unit>
    {
      [DebuggerNonUserCode]
      internal ImageToVideoProgressHandler()
      {
      }

      public override Unit Invoke(Types.GenerationProgress progress)
      {
        Program.printProgress(progress);
        return null;
      }

      /// <summary>
      /// Shared callback instance installed for img2video runs.
      /// </summary>
      internal static readonly Program.ImageToVideoProgressHandler Instance = new Program.ImageToVideoProgressHandler();
    }

    [Serializable]
    internal sealed class ImageToVideoStringIntPrinterTail : FSharpFunc<int, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, Unit> clo2;

      [DebuggerNonUserCode]
      internal ImageToVideoStringIntPrinterTail(FSharpFunc<int, Unit> clo2)
      {
        this.clo2 = clo2;
      }

      public override Unit Invoke(int frameCount)
      {
        this.clo2.Invoke(frameCount);
        return null;
      }
    }

    /// <summary>
    /// Adapts "Source: %s (%d frames)" so the source image path and the frame count are applied one
    /// at a time.
    /// </summary>
    [Serializable]
    internal sealed class ImageToVideoStringIntPrinter : FSharpFunc<string, FSharpFunc<int, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<int, Unit>> clo1;

      [DebuggerNonUserCode]
      internal ImageToVideoStringIntPrinter(FSharpFunc<string, FSharpFunc<int, Unit>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<int, Unit> Invoke(string sourcePath)
      {
        return new Program.ImageToVideoStringIntPrinterTail(this.clo1.Invoke(sourcePath));
      }
    }

    [Serializable]
    internal sealed partial class ImageToVideoRun : FSharpFunc<Unit, int>
    {
      public string[] args;

      [DebuggerNonUserCode]
      internal ImageToVideoRun(string[] args)
      {
        this.args = args;
      }
      /// <summary>
      /// Same flow as txt2video, except the parsed parameters carry the first-frame image path.
      /// </summary>
      public override int Invoke(Unit unitVar0)
      {
        Tuple<Types.DiffusionModelConfig, Types.ImageToVideoParams, Config.CliConfig> parsed = Config.parseImageToVideoArgs(Types.DiffusionModelConfigs.defaultCpu, Types.ImageToVideoDefaults.standard, Config.CliDefaults.standard, ArrayModule.ToList<string>(this.args));
        Types.ImageToVideoParams vidParams = parsed.Item2;
        Config.CliConfig cliCfg = parsed.Item3;
        Diffusion.setProgressCallback(FSharpOption<FSharpFunc<Types.GenerationProgress, Unit>>.Some(Program.ImageToVideoProgressHandler.Instance));
        using Diffusion.DiffusionModelHandle handle = Diffusion.loadModel(parsed.Item1);
        if (cliCfg.verbose)
          new Program.ImageToVideoStringIntPrinter(PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, FSharpFunc<int, Unit>>>(Console.Out, new PrintfFormat<FSharpFunc<string, FSharpFunc<int, Unit>>, TextWriter, Unit, Unit, Tuple<string, int>>("Source: %s (%d frames)"))).Invoke(vidParams.sourceImagePath).Invoke(vidParams.frameCount);
        Types.GeneratedVideo video = Diffusion.imageToVideo(handle, vidParams);
        Program.printVideoResult(Program.saveOutputVideo("img2video", cliCfg, video), video);
        return 0;
      }
    }

    [Serializable]
    internal sealed class VideoToVideoProgressHandler : FSharpFunc<Types.GenerationProgress, Unit>
    {
      [DebuggerNonUserCode]
      internal VideoToVideoProgressHandler()
      {
      }

      public override Unit Invoke(Types.GenerationProgress progress)
      {
        Program.printProgress(progress);
        return null;
      }

      /// <summary>
      /// Shared callback instance installed for vid2vid runs.
      /// </summary>
      internal static readonly Program.VideoToVideoProgressHandler Instance = new Program.VideoToVideoProgressHandler();
    }

    [Serializable]
    internal sealed class VideoToVideoStringIntPrinterTail : FSharpFunc<int, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, Unit> clo2;

      [DebuggerNonUserCode]
      internal VideoToVideoStringIntPrinterTail(FSharpFunc<int, Unit> clo2)
      {
        this.clo2 = clo2;
      }

      public override Unit Invoke(int frameCount)
      {
        this.clo2.Invoke(frameCount);
        return null;
      }
    }

    /// <summary>
    /// Adapts "Source video: %s (up to %d control frames)" so the video path and the frame count
    /// are applied in turn.
    /// </summary>
    [Serializable]
    internal sealed class VideoToVideoStringIntPrinter : FSharpFunc<string, FSharpFunc<int, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<int, Unit>> clo1;

      [DebuggerNonUserCode]
      internal VideoToVideoStringIntPrinter(FSharpFunc<string, FSharpFunc<int, Unit>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<int, Unit> Invoke(string sourceVideoPath)
      {
        return new Program.VideoToVideoStringIntPrinterTail(this.clo1.Invoke(sourceVideoPath));
      }
    }

    [Serializable]
    internal sealed partial class VideoToVideoRun : FSharpFunc<Unit, int>
    {
      public string[] args;

      [DebuggerNonUserCode]
      internal VideoToVideoRun(string[] args)
      {
        this.args = args;
      }
      /// <summary>
      /// Same flow as the other video commands, with the output conditioned on the source video's
      /// frames.
      /// </summary>
      public override int Invoke(Unit unitVar0)
      {
        Tuple<Types.DiffusionModelConfig, Types.VideoToVideoParams, Config.CliConfig> parsed = Config.parseVideoToVideoArgs(Types.DiffusionModelConfigs.defaultCpu, Types.VideoToVideoDefaults.standard, Config.CliDefaults.standard, ArrayModule.ToList<string>(this.args));
        Types.VideoToVideoParams vidParams = parsed.Item2;
        Config.CliConfig cliCfg = parsed.Item3;
        Diffusion.setProgressCallback(FSharpOption<FSharpFunc<Types.GenerationProgress, Unit>>.Some(Program.VideoToVideoProgressHandler.Instance));
        using Diffusion.DiffusionModelHandle handle = Diffusion.loadModel(parsed.Item1);
        if (cliCfg.verbose)
          new Program.VideoToVideoStringIntPrinter(PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, FSharpFunc<int, Unit>>>(Console.Out, new PrintfFormat<FSharpFunc<string, FSharpFunc<int, Unit>>, TextWriter, Unit, Unit, Tuple<string, int>>("Source video: %s (up to %d control frames)"))).Invoke(vidParams.sourceVideoPath).Invoke(vidParams.frameCount);
        Types.GeneratedVideo video = Diffusion.videoToVideo(handle, vidParams);
        Program.printVideoResult(Program.saveOutputVideo("vid2vid", cliCfg, video), video);
        return 0;
      }
    }

    /// <summary>
    /// Last stage of the caption text formatter. Unlike the printers, it returns the finished
    /// string.
    /// </summary>
    [Serializable]
    internal sealed class StringIntLongFormatterTail : FSharpFunc<long, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<long, string> clo3;

      [DebuggerNonUserCode]
      internal StringIntLongFormatterTail(FSharpFunc<long, string> clo3)
      {
        this.clo3 = clo3;
      }

      public override string Invoke(long timeMs)
      {
        return this.clo3.Invoke(timeMs);
      }
    }

    /// <summary>
    /// Middle stage: it applies the token count and returns the stage that waits for the time.
    /// </summary>
    [Serializable]
    internal sealed class StringIntLongFormatterMid : FSharpFunc<int, FSharpFunc<long, string>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<long, string>> clo2;

      [DebuggerNonUserCode]
      internal StringIntLongFormatterMid(FSharpFunc<int, FSharpFunc<long, string>> clo2)
      {
        this.clo2 = clo2;
      }

      public override FSharpFunc<long, string> Invoke(int tokenCount)
      {
        return new Program.StringIntLongFormatterTail(this.clo2.Invoke(tokenCount));
      }
    }

    /// <summary>
    /// Adapts "%s\n  Tokens: %d\n  Time: %dms" so the caption, token count and time are applied in
    /// turn and a string comes back.
    /// </summary>
    [Serializable]
    internal sealed class StringIntLongFormatter : FSharpFunc<string, FSharpFunc<int, FSharpFunc<long, string>>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<int, FSharpFunc<long, string>>> clo1;

      [DebuggerNonUserCode]
      internal StringIntLongFormatter(FSharpFunc<string, FSharpFunc<int, FSharpFunc<long, string>>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<int, FSharpFunc<long, string>> Invoke(string text)
      {
        return new Program.StringIntLongFormatterMid(this.clo1.Invoke(text));
      }
    }

    [Serializable]
    internal sealed partial class CaptionRun : FSharpFunc<Unit, int>
    {
      public string[] args;

      [DebuggerNonUserCode]
      internal CaptionRun(string[] args)
      {
        this.args = args;
      }

      public override int Invoke(Unit unitVar0)
      {
        // Caption uses its own model config and loader, not the diffusion ones, and installs no
        // progress callback. The using declaration disposes the model when Invoke ends.
        Tuple<Types.CaptionModelConfig, Types.CaptionParams, Config.CliConfig> parsed = Config.parseCaptionArgs(new Types.CaptionModelConfig("", false), Types.CaptionDefaults.standard, Config.CliDefaults.standard, ArrayModule.ToList<string>(this.args));
        using MultimodalRuntime.MultimodalModel model = Caption.loadModel(parsed.Item1);
        Types.CaptionResult result = Caption.caption(model, parsed.Item2);
        // The text is assembled first and then written with one call. A caption "a cat", 5 tokens
        // and 820 ms prints three lines: "a cat", "  Tokens: 5", "  Time: 820ms".
        string text = new Program.StringIntLongFormatter(ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<string, FSharpFunc<int, FSharpFunc<long, string>>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, FSharpFunc<long, string>>>, Unit, string, string, Tuple<string, int, long>>("%s\n  Tokens: %d\n  Time: %dms"))).Invoke(result.Text).Invoke(result.TokenCount).Invoke(result.GenerationTimeMs);
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("%s")).Invoke(text);
        return 0;
      }
    }

    [Serializable]
    internal sealed class InfoRun : FSharpFunc<Unit, int>
    {
      public string[] args;

      [DebuggerNonUserCode]
      internal InfoRun(string[] args)
      {
        this.args = args;
      }

      public override int Invoke(Unit unitVar0)
      {
        // Only the model path is read. Any other arguments play no part in the output.
        string path = Config.parseInfoArgs(ArrayModule.ToList<string>(this.args));

        // No --model, or an empty one, is reported as a model-not-found error with an empty path,
        // so the message names no file.
        if (string.IsNullOrEmpty(path))
          throw new Types.ImageException(Types.ImageError.NewModelNotFound(""));

        if (!File.Exists(path))
          throw new Types.ImageException(Types.ImageError.NewModelNotFound(path));

        FileInfo fileInfo = new FileInfo(path);
        // Bytes are divided by 1,048,576. A 5,242,880-byte file prints "Size: 5.0 MB".
        double mb = fileInfo.Length / (1024d * 1024d);
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Model: %s")).Invoke(path);
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("  File: %s")).Invoke(fileInfo.Name);
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<double, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<double, Unit>, TextWriter, Unit, Unit, double>("  Size: %.1f MB")).Invoke(mb);
        // The modification time is the local LastWriteTime, shown on a 24-hour clock as
        // year-month-day hours:minutes:seconds.
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("  Modified: %s")).Invoke(fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"));
        return 0;
      }
    }

    /// <summary>
    /// Predicate for hasHelp. It matches exactly "--help" or "-h", case-sensitively.
    /// </summary>
    [Serializable]
    internal sealed class HelpFlagPredicate : FSharpFunc<string, bool>
    {
      [DebuggerNonUserCode]
      internal HelpFlagPredicate()
      {
      }

      public override bool Invoke(string arg)
      {
        return string.Equals(arg, "--help") || string.Equals(arg, "-h");
      }

      internal static readonly Program.HelpFlagPredicate Instance = new Program.HelpFlagPredicate();
    }

    /// <summary>
    /// Progress callback for scratch runs. It draws a step counter on stderr and writes any preview
    /// image the pipeline attaches to an update.
    /// </summary>
    [Serializable]
    internal sealed class ScratchProgressHandler : FSharpFunc<ScratchSdPipeline.ScratchProgress, Unit>
    {
      /// <summary>
      /// The ref cell is read when a preview is written, so previews go to the folder set at that
      /// moment.
      /// </summary>
      public FSharpRef<string> outputDir;
      /// <summary>
      /// The tick stamp shared with the final file name, so previews and the finished image of one
      /// run sort together.
      /// </summary>
      public long runStamp;

      [DebuggerNonUserCode]
      internal ScratchProgressHandler(FSharpRef<string> outputDir, long runStamp)
      {
        this.outputDir = outputDir;
        this.runStamp = runStamp;
      }

      public override Unit Invoke(ScratchSdPipeline.ScratchProgress progress)
      {
        Console.Error.Write(PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<int, int>>("\rDenoising... step %d%P()/%d%P()", new object[]
        {
          progress.step,
          progress.totalSteps
        }, null)));
        // The newline comes only when the step equals the total, which ends the \r-updated counter
        // line before the result lines.
        if (progress.step == progress.totalSteps)
        {
          Console.Error.WriteLine();
        }
        FSharpOption<byte[]> previewOpt = progress.preview;
        // A null option is F# None, meaning this step carries no preview.
        if (previewOpt == null)
        {
          return null;
        }
        byte[] pngBytes = previewOpt.Value;
        // The step is zero-padded to three digits, so stamp 1234 at step 5 writes
        // "scratch_1234_preview_step005.png" and previews sort by step.
        File.WriteAllBytes(Path.Combine(this.outputDir.contents, PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<long, int>>("scratch_%d%P()_preview_step%03d%P().png", new object[]
        {
          this.runStamp,
          progress.step
        }, null))), pngBytes);
        return null;
      }
    }

    /// <summary>
    /// Last stage of the scratch size printer, which applies the height.
    /// </summary>
    [Serializable]
    internal sealed class ScratchSizePrinterTail : FSharpFunc<int, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, Unit> clo2;

      [DebuggerNonUserCode]
      internal ScratchSizePrinterTail(FSharpFunc<int, Unit> clo2)
      {
        this.clo2 = clo2;
      }

      public override Unit Invoke(int height)
      {
        this.clo2.Invoke(height);
        return null;
      }
    }

    /// <summary>
    /// Adapts the "Size: %dx%d" printf for scratch output, taking the width and then the height.
    /// </summary>
    [Serializable]
    internal sealed class ScratchSizePrinter : FSharpFunc<int, FSharpFunc<int, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<int, Unit>> clo1;

      [DebuggerNonUserCode]
      internal ScratchSizePrinter(FSharpFunc<int, FSharpFunc<int, Unit>> clo1)
      {
        this.clo1 = clo1;
      }

      public override FSharpFunc<int, Unit> Invoke(int width)
      {
        return new Program.ScratchSizePrinterTail(this.clo1.Invoke(width));
      }
    }

    [Serializable]
    internal sealed partial class ScratchRun : FSharpFunc<Unit, int>
    {
      public string[] args;

      [DebuggerNonUserCode]
      internal ScratchRun(string[] args)
      {
        this.args = args;
      }
      /// <summary>
      /// Parses the flags into ref cells that start at the defaults, refuses a missing model,
      /// tokenizer folder or unusable parameters before touching the disk, then generates into
      /// output/scratch_&lt;stamp&gt;.png. Previews of the same run share the stamp.
      /// </summary>
      public override int Invoke(Unit unitVar0)
      {
        // The ref cells start at the defaults that parseScratchArgs overwrites. The output folder
        // defaults to "output" relative to the working directory.
        FSharpRef<string> modelPath = new FSharpRef<string>("");
        FSharpRef<string> tokenizerDir = new FSharpRef<string>("");
        FSharpRef<bool> gpu = new FSharpRef<bool>(false);
        FSharpRef<string> outputDir = new FSharpRef<string>("output");
        FSharpRef<bool> verbose = new FSharpRef<bool>(false);
        FSharpRef<ScratchSdPipeline.ScratchGenerateParams> p = new FSharpRef<ScratchSdPipeline.ScratchGenerateParams>(ScratchSdPipeline.defaultParams);
        Program.parseScratchArgs(modelPath, tokenizerDir, gpu, outputDir, verbose, p, ArrayModule.ToList<string>(this.args));

        // checkInputs runs before the folder is created or the model is opened, so bad input stops
        // the run without touching the disk.
        ScratchSdPipeline.checkInputs(modelPath.contents, tokenizerDir.contents, p.contents);
        if (!Directory.Exists(outputDir.contents))
          Directory.CreateDirectory(outputDir.contents);

        // The stamp is taken once, so the preview names and the final image name share it.
        long stamp = DateTime.UtcNow.Ticks;
        FSharpFunc<ScratchSdPipeline.ScratchProgress, Unit> progress = new Program.ScratchProgressHandler(outputDir, stamp);
        // The pipeline returns PNG bytes, which are written as they are. Scratch has no --format
        // option and no JPEG step.
        byte[] png = ScratchSdPipeline.generate(modelPath.contents, tokenizerDir.contents, gpu.contents, verbose.contents, p.contents, progress);

        string outputPath = Path.Combine(outputDir.contents, PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, long>("scratch_%d%P().png", new object[]
        {
          stamp
        }, null)));
        File.WriteAllBytes(outputPath, png);
        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Image saved: %s")).Invoke(outputPath);
        // The reported size comes from the parsed parameters, not from decoding the written PNG.
        new Program.ScratchSizePrinter(PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<int, FSharpFunc<int, Unit>>>(Console.Out, new PrintfFormat<FSharpFunc<int, FSharpFunc<int, Unit>>, TextWriter, Unit, Unit, Tuple<int, int>>("  Size: %dx%d"))).Invoke(p.contents.width).Invoke(p.contents.height);
        return 0;
      }
    }

    /// <summary>
    /// Wraps runTextToImage as a function value for the tool list. The static Instance is the one
    /// shared entry.
    /// </summary>
    [Serializable]
    internal sealed class TextToImageCommand : FSharpFunc<string[], int>
    {
      [DebuggerNonUserCode]
      internal TextToImageCommand()
      {
      }

      public override int Invoke(string[] args)
      {
        return Program.runTextToImage(args);
      }

      internal static readonly Program.TextToImageCommand Instance = new Program.TextToImageCommand();
    }

    /// <summary>
    /// Tool-list wrapper for runImageToImage.
    /// </summary>
    [Serializable]
    internal sealed class ImageToImageCommand : FSharpFunc<string[], int>
    {
      [DebuggerNonUserCode]
      internal ImageToImageCommand()
      {
      }

      public override int Invoke(string[] args)
      {
        return Program.runImageToImage(args);
      }

      internal static readonly Program.ImageToImageCommand Instance = new Program.ImageToImageCommand();
    }

    /// <summary>
    /// Tool-list wrapper for runTextToVideo.
    /// </summary>
    [Serializable]
    internal sealed class TextToVideoCommand : FSharpFunc<string[], int>
    {
      [DebuggerNonUserCode]
      internal TextToVideoCommand()
      {
      }

      public override int Invoke(string[] args)
      {
        return Program.runTextToVideo(args);
      }

      internal static readonly Program.TextToVideoCommand Instance = new Program.TextToVideoCommand();
    }

    /// <summary>
    /// Tool-list wrapper for runImageToVideo.
    /// </summary>
    [Serializable]
    internal sealed class ImageToVideoCommand : FSharpFunc<string[], int>
    {
      [DebuggerNonUserCode]
      internal ImageToVideoCommand()
      {
      }

      public override int Invoke(string[] args)
      {
        return Program.runImageToVideo(args);
      }

      internal static readonly Program.ImageToVideoCommand Instance = new Program.ImageToVideoCommand();
    }

    /// <summary>
    /// Tool-list wrapper for runVideoToVideo.
    /// </summary>
    [Serializable]
    internal sealed class VideoToVideoCommand : FSharpFunc<string[], int>
    {
      [DebuggerNonUserCode]
      internal VideoToVideoCommand()
      {
      }

      public override int Invoke(string[] args)
      {
        return Program.runVideoToVideo(args);
      }

      internal static readonly Program.VideoToVideoCommand Instance = new Program.VideoToVideoCommand();
    }

    /// <summary>
    /// Tool-list wrapper for runCaption.
    /// </summary>
    [Serializable]
    internal sealed class CaptionCommand : FSharpFunc<string[], int>
    {
      [DebuggerNonUserCode]
      internal CaptionCommand()
      {
      }

      public override int Invoke(string[] args)
      {
        return Program.runCaption(args);
      }

      internal static readonly Program.CaptionCommand Instance = new Program.CaptionCommand();
    }

    /// <summary>
    /// Tool-list wrapper for runScratch, so the scratch pipeline can be called as a tool as well.
    /// </summary>
    [Serializable]
    internal sealed class ScratchCommand : FSharpFunc<string[], int>
    {
      [DebuggerNonUserCode]
      internal ScratchCommand()
      {
      }

      public override int Invoke(string[] args)
      {
        return Program.runScratch(args);
      }

      internal static readonly Program.ScratchCommand Instance = new Program.ScratchCommand();
    }
  }
}
