// Stand-in for the multimodal language-model runtime that captioning runs on: no package here can
// caption without model weights that can't be had. It opens the model file, then answers from what
// it is given: the pictures' size, colours and brightness, how many frames came, whether audio
// came, and how much detail the prompt asks for. Its token count is what it produced.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HPPH;

namespace MultimodalRuntime;

public sealed class MultimodalAnswer
{
    public string Text { get; }
    public int TokenCount { get; }

    public MultimodalAnswer(string text, int tokenCount)
    {
        Text = text;
        TokenCount = tokenCount;
    }
}

public sealed class MultimodalModel : IDisposable
{
    private static readonly (string Name, int R, int G, int B)[] Palette =
    {
        ("black", 0, 0, 0), ("white", 255, 255, 255), ("grey", 128, 128, 128), ("red", 220, 30, 30),
        ("green", 30, 170, 50), ("blue", 30, 60, 220), ("yellow", 240, 220, 40), ("orange", 250, 140, 20),
        ("purple", 130, 50, 170), ("pink", 250, 150, 190), ("brown", 120, 75, 35), ("cyan", 40, 210, 220),
        ("magenta", 220, 40, 200),
    };

    private static readonly Regex TokenPattern = new(@"\w+|[^\w\s]", RegexOptions.Compiled);

    private MultimodalModel()
    {
    }

    /// <summary>Opens a model file; an unreadable or empty file is refused.</summary>
    public static MultimodalModel Load(string path)
    {
        using FileStream stream = File.OpenRead(path);
        if (stream.ReadByte() < 0)
            throw new InvalidDataException($"'{path}' is empty, not a model file");
        return new MultimodalModel();
    }

    public MultimodalAnswer Answer(string prompt, IReadOnlyList<Image<ColorRGB>> images, string audioPath, int maxTokens)
    {
        if (images.Count == 0)
            throw new ArgumentException("no image to describe");
        var facts = new List<(string Topic, string Sentence)>();
        Image<ColorRGB> first = images[0];
        string shape = first.Width == first.Height ? "square" : first.Width > first.Height ? "landscape" : "portrait";
        string what = images.Count == 1 ? "image" : $"image followed by {images.Count - 1} frames";
        facts.Add(("colour", $"A {first.Width}x{first.Height} {shape} {what}, mostly {ColourName(Mean(first, 0, 0, first.Width, first.Height))}."));
        facts.Add(("bright", $"It is {Tone(Brightness(first))} overall, at {Brightness(first):0}% brightness."));
        facts.Add(("colour", $"The left side is {ColourName(Mean(first, 0, 0, first.Width / 2, first.Height))} and the right side {ColourName(Mean(first, first.Width / 2, 0, first.Width, first.Height))}; the top is {ColourName(Mean(first, 0, 0, first.Width, first.Height / 2))} and the bottom {ColourName(Mean(first, 0, first.Height / 2, first.Width, first.Height))}."));
        if (images.Count > 1)
            facts.Add(("frame", $"Over the {images.Count - 1} frames the brightness goes from {Brightness(images[1]):0}% to {Brightness(images[^1]):0}% and the colour from {ColourName(Mean(images[1], 0, 0, images[1].Width, images[1].Height))} to {ColourName(Mean(images[^1], 0, 0, images[^1].Width, images[^1].Height))}."));
        if (audioPath is not null)
            facts.Add(("audio", $"An audio track comes with it ({new FileInfo(audioPath).Length / 1024.0:0.#} KB)."));

        // Facts on what the prompt names come first; the prompt's wording sets how many are told.
        string asked = prompt.ToLowerInvariant();
        var ordered = facts.OrderBy(f => asked.Contains(f.Topic) ? 0 : 1).Select(f => f.Sentence).ToList();
        int count = asked.Contains("one") || asked.Contains("brief") ? 1 : asked.Contains("detail") ? ordered.Count : 3;
        string text = string.Join(" ", ordered.Take(count));

        MatchCollection tokens = TokenPattern.Matches(text);
        if (tokens.Count <= maxTokens)
            return new MultimodalAnswer(text, tokens.Count);
        if (maxTokens <= 0)
            return new MultimodalAnswer("", 0);
        Match last = tokens[maxTokens - 1];
        return new MultimodalAnswer(text.Substring(0, last.Index + last.Length), maxTokens);
    }

    public void Dispose()
    {
    }

    private static (double R, double G, double B) Mean(Image<ColorRGB> image, int x0, int y0, int x1, int y1)
    {
        double r = 0, g = 0, b = 0;
        int n = 0;
        for (int y = y0; y < Math.Max(y1, y0 + 1); y++)
            for (int x = x0; x < Math.Max(x1, x0 + 1); x++)
            {
                ColorRGB c = image[x, y];
                r += c.R;
                g += c.G;
                b += c.B;
                n++;
            }
        return (r / n, g / n, b / n);
    }

    private static double Brightness(Image<ColorRGB> image)
    {
        var (r, g, b) = Mean(image, 0, 0, image.Width, image.Height);
        return ((0.299 * r) + (0.587 * g) + (0.114 * b)) / 2.55;
    }

    private static string Tone(double brightness) => brightness < 30 ? "dark" : brightness > 70 ? "bright" : "mid-toned";

    private static string ColourName((double R, double G, double B) c) =>
        Palette.OrderBy(p => Math.Pow(p.R - c.R, 2) + Math.Pow(p.G - c.G, 2) + Math.Pow(p.B - c.B, 2)).First().Name;
}
