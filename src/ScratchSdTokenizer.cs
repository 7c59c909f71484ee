/*
 * Turns a text prompt into CLIP token ids. The text is trimmed, its whitespace collapsed and
 * lowercased, then a regex splits it into words; each word's UTF-8 bytes are remapped to printable
 * chars and byte-pair merged using ranks from merges.txt. Each resulting piece is then looked up
 * in the vocabulary, and the list is framed by the start and end ids. ClipTokenizer holds the
 * vocabulary, the merge ranks and a per-word cache that persists across calls, so encode needs a
 * tokenizer built by FromFolder, FromTables or the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Collections;

namespace Cyvivex.Image
{
    public static partial class ScratchSdTokenizer
    {
        /// <summary>
        /// encode reserves two of these slots for the start and end ids, leaving at most 75 merged
        /// pieces.
        /// </summary>
        public const int ClipMaxTokens = 77;

        /// Mirrors OpenAI's bytes_to_unicode: remap 0..255 to a printable char that BPE can operate on.
        internal static FSharpMap<byte, char> bytesToUnicode { get; } = BuildBytesToUnicode();

        /// <summary>
        /// Bytes '!'..'~', 0xA1..0xAC and 0xAE..0xFF (188 in all) map to the same char. The other
        /// 68 get chars from 256 upward in byte order, so byte 0 maps to 256, space (32) to 288 and
        /// 127 to 289.
        /// </summary>
        private static FSharpMap<byte, char> BuildBytesToUnicode()
        {
            var bs = new List<int>();
            for (int i = '!'; i <= '~'; i++) bs.Add(i);
            for (int i = 0xA1; i <= 0xAC; i++) bs.Add(i);
            for (int i = 0xAE; i <= 0xFF; i++) bs.Add(i);
            // A snapshot of the 188 self-mapped bytes, taken before the loop below appends to bs.
            var printable = new List<int>(bs);
            var cs = new List<int>(bs);
            int n = 0;
            for (int b = 0; b <= 255; b++)
            {
                if (!printable.Contains(b))
                {
                    bs.Add(b);
                    cs.Add(256 + n);
                    n = n + 1;
                }
            }
            return new FSharpMap<byte, char>(
                bs.Select((b, i) => Tuple.Create((byte)b, (char)cs[i])));
        }

        public partial class ClipTokenizer
        {
            internal Dictionary<string, int> vocab;
            internal Dictionary<Tuple<string, string>, int> mergeRanks;
            internal int bosId;
            internal int eosId;
            /// <summary>
            /// Maps a remapped word to its merged pieces. Entries are only ever added, never
            /// removed.
            /// </summary>
            internal Dictionary<string, FSharpList<string>> cache;

            /// The start and end ids are looked up in the vocabulary, so it must hold both markers.
            public ClipTokenizer(Dictionary<string, int> vocab, Dictionary<Tuple<string, string>, int> mergeRanks)
            {
                this.vocab = vocab;
                this.mergeRanks = mergeRanks;
                this.bosId = vocab["<|startoftext|>"];
                this.eosId = vocab["<|endoftext|>"];
                this.cache = new Dictionary<string, FSharpList<string>>();
            }

            /// Reads a Hugging Face tokenizer/ folder: vocab.json (piece to id) and merges.txt (one
            /// "a b" pair a line, after an optional "#version" header line).
            public static ClipTokenizer FromFolder(string dir)
            {
                var vocab = new List<Tuple<string, int>>();
                using (var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "vocab.json"))))
                {
                    foreach (var p in doc.RootElement.EnumerateObject()) vocab.Add(Tuple.Create(p.Name, p.Value.GetInt32()));
                }
                var merges = new List<Tuple<string, string>>();
                foreach (var line in File.ReadLines(Path.Combine(dir, "merges.txt")))
                {
                    // Skips the header and blank lines. A non-blank line with no space fails at
                    // parts[1].
                    if (line.StartsWith("#version") || line.Trim().Length == 0) continue;
                    string[] parts = line.Split(' ');
                    merges.Add(Tuple.Create(parts[0], parts[1]));
                }
                return FromTables(ListModule.OfSeq(vocab), ListModule.OfSeq(merges));
            }

            public static ClipTokenizer FromTables(FSharpList<Tuple<string, int>> vocab, FSharpList<Tuple<string, string>> merges)
            {
                var pieceIds = new Dictionary<string, int>();
                // If a piece appears twice, its last id wins.
                foreach (var kv in vocab) pieceIds[kv.Item1] = kv.Item2;
                var ranks = new Dictionary<Tuple<string, string>, int>();
                int i = 0;
                foreach (var pair in merges)
                {
                    // A pair's rank is its position among the kept lines, and a lower rank merges
                    // first. Tuple keys compare by value, so a repeated pair keeps its later rank.
                    ranks[pair] = i;
                    i = i + 1;
                }
                return new ClipTokenizer(pieceIds, ranks);
            }

            /// Standard CLIP BPE on a single word.
            internal FSharpList<string> bpe(string token)
            {
                // The key is the already remapped word, so equal words in any prompt share one
                // entry.
                if (cache.TryGetValue(token, out FSharpList<string> cached)) return cached;

                var word = new List<string>();
                if (token.Length > 0)
                {
                    // Splits into single chars and marks the word end on the last one, so "cat"
                    // becomes c, a, t</w>. An empty token stays an empty list.
                    for (int c = 0; c < token.Length - 1; c++) word.Add(token[c].ToString());
                    word.Add(token[token.Length - 1].ToString() + "</w>");
                }

                while (word.Count >= 2)
                {
                    Tuple<string, string> best = null;
                    int bestRank = 0;
                    // Finds the adjacent pair with the lowest rank. Because the test is a strict
                    // <, a tie goes to the leftmost pair.
                    for (int p = 0; p < word.Count - 1; p++)
                    {
                        var pair = new Tuple<string, string>(word[p], word[p + 1]);
                        if (mergeRanks.TryGetValue(pair, out int r)
                            && (best == null || r < bestRank))
                        {
                            best = pair;
                            bestRank = r;
                        }
                    }
                    // Stops once no adjacent pair has a rank, or once one piece is left (the loop
                    // condition).
                    if (best == null) break;

                    string first = best.Item1;
                    string second = best.Item2;
                    int i = 0;
                    var acc = new List<string>();
                    // Merges every non-overlapping occurrence from left to right, so a, a, a with
                    // the pair (a, a) becomes aa, a.
                    while (i < word.Count)
                    {
                        if (i < word.Count - 1 && word[i] == first && word[i + 1] == second)
                        {
                            acc.Add(first + second);
                            i = i + 2;
                        }
                        else
                        {
                            acc.Add(word[i]);
                            i = i + 1;
                        }
                    }
                    word = acc;
                }

                var result = ListModule.OfSeq(word);
                cache[token] = result;
                return result;
            }
        }

        internal static Regex clipPattern { get; } = new Regex(@"<\|start_of_text\|>|<\|end_of_text\|>|'s|'t|'re|'ve|'m|'ll|'d|[A-Za-zΑ-ο]+|[0-9]|[^\sA-Za-z0-9]+", RegexOptions.Compiled);

        /// Collapses runs of whitespace.
        internal static Regex whitespaceRegex { get; } = new Regex(@"\s+", RegexOptions.Compiled);

        public static FSharpList<int> encode(ClipTokenizer tok, string text)
        {
            // Whitespace is collapsed before lowercasing and matching, so runs of spaces or
            // newlines never reach the regex.
            string lowered = whitespaceRegex.Replace(text.Trim(), " ").ToLowerInvariant();
            var words = clipPattern.Matches(lowered)
                .Cast<Match>()
                .Select(m => m.Value)
                .ToList();
            // Each UTF-8 byte is remapped on its own, so a multi-byte character enters bpe as
            // several chars.
            var encoded = words
                .SelectMany(w =>
                    tok.bpe(new string(Encoding.UTF8.GetBytes(w).Select(b => bytesToUnicode[b]).ToArray())))
                .ToList();
            // Long prompts are rejected with an ArgumentException rather than truncated.
            if (encoded.Count > ClipMaxTokens - 2)
                throw new ArgumentException($"CLIP encoding is {encoded.Count} tokens, max is {ClipMaxTokens - 2}.", "text");
            var ids = new List<int> { tok.bosId };
            // The vocabulary indexer throws if a merged piece has no id.
            ids.AddRange(encoded.Select(s => tok.vocab[s]));
            ids.Add(tok.eosId);
            return ListModule.OfSeq(ids);
        }
    }
}
