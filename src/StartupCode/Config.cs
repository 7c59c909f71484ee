namespace Cyvivex.Image.StartupCode;
using System.Diagnostics;
/// <summary>
/// Holds the default CLI settings: output folder "output", format "png", verbose off, no audio path.
/// </summary>
internal static class Config
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Cyvivex.Image.Config.CliConfig DefaultCliConfig =
        new Cyvivex.Image.Config.CliConfig("output", "png", false, null);

    /// <summary>
    /// Hidden from debugger views, like the default config above.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int InitState;
}
