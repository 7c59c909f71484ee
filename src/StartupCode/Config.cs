namespace Cyvivex.Image.StartupCode;
using System.Diagnostics;
/// <summary>
/// Holds the default CLI settings: output folder "output", format "png", flag off, no extra option.
/// </summary>
internal static class Config
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Cyvivex.Image.Config.CliConfig DefaultCliConfig =
        new Cyvivex.Image.Config.CliConfig("output", "png", false, null);

    /// <summary>
    /// Hidden from debugger views, like the default config above.
    /// </summary>
    [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
    internal static int InitState;
}
