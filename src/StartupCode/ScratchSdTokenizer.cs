/*
 * Holds shared static state: a byte-to-char map, an int list, a mutable int cell, two regular
 * expressions and a writable int.
 */
namespace Cyvivex.Image.StartupCode;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

internal static class ScratchSdTokenizer
{
    internal static readonly FSharpMap<byte, char> ByteToUnicode;

    internal static readonly FSharpList<int> ByteValues;

    /// <summary>
    /// readonly fixes only the cell reference, so the int inside this FSharpRef can still be
    /// changed after initialization.
    /// </summary>
    internal static readonly FSharpRef<int> NextCodePoint;

    internal static readonly System.Text.RegularExpressions.Regex TokenRegex;

    internal static readonly System.Text.RegularExpressions.Regex WhitespaceRegex;

    /// <summary>
    /// Unlike the other fields it is not readonly, so it can be reassigned at any time.
    /// </summary>
    internal static int InitState;
}
