/*
 * Holds shared static state for one diffusion model: two lock objects, loaded and generating
 * flags, an optional model handle, an optional progress callback and a pending count.
 */
using Microsoft.FSharp.Core;

namespace Cyvivex.Image.StartupCode;

internal static class Diffusion
{
    static readonly object _lock = new();
    static bool _loaded = false;
    static FSharpOption<global::Cyvivex.Image.Diffusion.DiffusionModelHandle>? _instance = null;
    /// <summary>
    /// Optional F# callback that takes a progress value and returns Unit.
    /// </summary>
    static FSharpOption<FSharpFunc<global::Cyvivex.Image.Types.GenerationProgress, Unit>>? _currentProgressHandler = null;
    static bool _isGenerating = false;

    static readonly object _cmdLoadLock = new();
    static int _cmdPending;
}
