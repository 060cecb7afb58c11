// Stand-in for QuestPDF (see Infrastructure.cs): text layout and fonts.
using System.Collections.Concurrent;
using System.Text;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Drawing
{
    public static class FontManager
    {
        /// <summary>Reads the whole stream; a TrueType/OpenType font is then used for its family name.</summary>
        public static void RegisterFont(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            FontLibrary.Register(copy.ToArray());
        }
    }

    /// <summary>
    /// Serves PdfSharpCore the registered fonts and, for any other family, DejaVu Sans from
    /// Debian's fonts-dejavu.
    /// </summary>
    internal sealed class FontLibrary : IFontResolver
    {
        private const string DejaVuFolder = "/usr/share/fonts/truetype/dejavu";
        private const string DejaVu = "DejaVu Sans";
        private const string RegisteredPrefix = "registered:";

        private static readonly FontLibrary Instance = new();
        private static readonly ConcurrentDictionary<string, byte[]> Faces = new();
        private static readonly ConcurrentDictionary<string, List<(bool Bold, bool Italic, string Face)>> Families =
            new(StringComparer.OrdinalIgnoreCase);

        static FontLibrary() => GlobalFontSettings.FontResolver = Instance;

        public string DefaultFontName => DejaVu;

        public static void Register(byte[] data)
        {
            if (ReadFace(data) is not var (family, bold, italic)) return;
            var face = $"{RegisteredPrefix}{family}|{bold}|{italic}";
            Faces[face] = data;
            var faces = Families.GetOrAdd(family, _ => []);
            lock (faces)
            {
                faces.RemoveAll(f => f.Face == face);
                faces.Add((bold, italic, face));
            }
        }

        /// True for italic text in a registered family that has no italic face: PdfSharpCore does
        /// not slant it, so the text is drawn sheared.
        public static bool SlantsItalic(string familyKey, bool bold, bool italic) =>
            italic && familyKey.StartsWith(RegisteredPrefix) &&
            Instance.ResolveTypeface(familyKey, bold, italic).MustSimulateItalic;

        /// The name handed to PdfSharpCore: a registered family's own key, else DejaVu Sans.
        public static string FamilyKey(string? family) =>
            family is not null && Families.ContainsKey(family) ? RegisteredPrefix + family : DejaVu;

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            if (familyName.StartsWith(RegisteredPrefix) && Families.TryGetValue(familyName[RegisteredPrefix.Length..], out var faces))
            {
                lock (faces)
                {
                    var best = faces.OrderBy(f => (f.Bold == isBold ? 0 : 2) + (f.Italic == isItalic ? 0 : 1)).First();
                    return new FontResolverInfo(best.Face, isBold && !best.Bold, isItalic && !best.Italic);
                }
            }
            // Any family that was not registered gets DejaVu Sans here, even one installed on the
            // machine; QuestPDF also looks up installed fonts by family name.
            return new FontResolverInfo((isBold, isItalic) switch
            {
                (true, true) => "DejaVuSans-BoldOblique",
                (true, false) => "DejaVuSans-Bold",
                (false, true) => "DejaVuSans-Oblique",
                _ => "DejaVuSans"
            });
        }

        public byte[] GetFont(string faceName) =>
            Faces.GetOrAdd(faceName, face =>
            {
                var path = Path.Combine(DejaVuFolder, face + ".ttf");
                if (!File.Exists(path))
                    throw new FileNotFoundException($"Font {path} is missing; install Debian's fonts-dejavu-core.", path);
                return File.ReadAllBytes(path);
            });

        /// Family name (name table, typographic family first) and bold/italic (head.macStyle) of a
        /// TrueType/OpenType file; null when the bytes are not such a font.
        private static (string Family, bool Bold, bool Italic)? ReadFace(byte[] data)
        {
            try
            {
                int U16(int at) => data[at] << 8 | data[at + 1];
                int U32(int at) => U16(at) << 16 | U16(at + 2);
                int? Table(string tag)
                {
                    for (var i = 0; i < U16(4); i++)
                        if (Encoding.ASCII.GetString(data, 12 + 16 * i, 4) == tag)
                            return U32(12 + 16 * i + 8);
                    return null;
                }

                if (Table("name") is not { } name || Table("head") is not { } head) return null;
                var macStyle = U16(head + 44);
                string? family = null, typographic = null;
                for (var i = 0; i < U16(name + 2); i++)
                {
                    var record = name + 6 + 12 * i;
                    var (platform, nameId, length) = (U16(record), U16(record + 6), U16(record + 8));
                    if (nameId is not (1 or 16) || platform is not (0 or 1 or 3)) continue;
                    var start = name + U16(name + 4) + U16(record + 10);
                    var text = platform == 1
                        ? Encoding.Latin1.GetString(data, start, length)
                        : Encoding.BigEndianUnicode.GetString(data, start, length);
                    if (nameId == 16) typographic ??= text; else family ??= text;
                }
                var chosen = typographic ?? family;
                return string.IsNullOrWhiteSpace(chosen) ? null : (chosen, (macStyle & 1) != 0, (macStyle & 2) != 0);
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }
    }
}

namespace QuestPDF.Layout
{
    using QuestPDF.Drawing;
    using QuestPDF.Helpers;

    internal sealed class TextSpan
    {
        public string Text = "";
        public string? Url;
        public TextStyle Style = TextStyle.Empty;
        public TextStyle Resolved = TextStyle.Empty;
    }

    /// A paragraph of spans, wrapped at word boundaries (words longer than the width are cut).
    /// It splits between lines when a page is full.
    internal sealed class TextBlock : Element
    {
        public readonly List<TextSpan> Spans = [];
        public float Align;
        private int nextLine;
        private float linesWidth = float.NaN;
        private List<TextLine> lines = [];

        private sealed record Run(TextSpan Span, XFont Font, string Text, float X, float Width);

        private sealed class TextLine
        {
            public readonly List<Run> Runs = [];
            public float Width, Height, Baseline;
        }

        public override void ApplyStyle(TextStyle style)
        {
            foreach (var span in Spans) span.Resolved = span.Style.Over(style);
            linesWidth = float.NaN;
        }

        private (int Count, float Height, float Width) Fitting(float width, float height)
        {
            var all = Lines(width);
            var (count, used, widest) = (0, 0f, 0f);
            for (var i = nextLine; i < all.Count && used + all[i].Height <= height + Epsilon; i++, count++)
            {
                used += all[i].Height;
                widest = Math.Max(widest, all[i].Width);
            }
            return (count, used, widest);
        }

        public override Plan Measure(float width, float height)
        {
            if (Negative(width, height)) return Plan.Wrap;
            var total = Lines(width).Count;
            if (total == 0) return new Plan(0, 0, Fit.Full);
            var (count, used, widest) = Fitting(width, height);
            if (count == 0) return Plan.Wrap;
            return new Plan(widest, used, nextLine + count == total ? Fit.Full : Fit.Partial);
        }

        public override void Draw(Canvas canvas, Box box)
        {
            var all = Lines(box.W);
            var (count, _, _) = Fitting(box.W, box.H);
            var y = box.Y;
            foreach (var line in all.Skip(nextLine).Take(count))
            {
                var x = box.X + (box.W - line.Width) * Align;
                foreach (var run in line.Runs)
                    DrawRun(canvas, run, x + run.X, y + line.Baseline, line.Height);
                y += line.Height;
            }
            nextLine += count;
            if (nextLine >= all.Count) nextLine = 0;
        }

        private static void DrawRun(Canvas canvas, Run run, float x, float baseline, float lineHeight)
        {
            var style = run.Span.Resolved;
            var brush = new XSolidBrush(Canvas.ToXColor(style.Colour ?? Colors.Black));
            var spacing = (style.Spacing ?? 0) * run.Font.Size;
            var (left, y) = (x, baseline);
            var state = canvas.Graphics.Save();
            if (Fonts.Slanted(style))
            {
                canvas.Graphics.TranslateTransform(x, baseline);
                canvas.Graphics.MultiplyTransform(new XMatrix(1, 0, -0.2, 1, 0, 0));
                (left, y) = (0, 0);
            }
            if (spacing == 0)
            {
                canvas.Graphics.DrawString(run.Text, run.Font, brush, left, y, XStringFormats.BaseLineLeft);
            }
            else
            {
                var at = left;
                foreach (var character in run.Text)
                {
                    var text = character.ToString();
                    canvas.Graphics.DrawString(text, run.Font, brush, at, y, XStringFormats.BaseLineLeft);
                    at += Fonts.Width(text, run.Font) + (float)spacing;
                }
            }
            canvas.Graphics.Restore(state);

            if (run.Span.Url is { } url)
            {
                var pageHeight = canvas.Page.Height.Point;
                canvas.Page.AddWebLink(new PdfRectangle(new XPoint(x, pageHeight - baseline - lineHeight * 0.25),
                    new XPoint(x + run.Width, pageHeight - baseline + lineHeight * 0.75)), url);
            }
        }

        private List<TextLine> Lines(float width)
        {
            if (width == linesWidth) return lines;
            (linesWidth, lines) = (width, []);
            var line = new TextLine();
            var wrapped = false;

            void Finish(bool byWrap, XFont font, TextStyle style)
            {
                while (line.Runs.Count > 0 && line.Runs[^1] is var last && last.Text.TrimEnd() != last.Text)
                {
                    line.Runs.RemoveAt(line.Runs.Count - 1);
                    var trimmed = last.Text.TrimEnd();
                    if (trimmed.Length > 0)
                        line.Runs.Add(last with { Text = trimmed, Width = Fonts.Width(trimmed, last.Font, last.Span.Resolved) });
                }
                if (line.Height == 0) Grow(line, font, style);
                line.Width = line.Runs.Count == 0 ? 0 : line.Runs[^1].X + line.Runs[^1].Width;
                lines.Add(line);
                (line, wrapped) = (new TextLine(), byWrap);
            }

            void Add(TextSpan span, XFont font, string text)
            {
                var textWidth = Fonts.Width(text, font, span.Resolved);
                if (line.Runs.Count > 0 && line.Runs[^1].Span == span)
                    line.Runs[^1] = line.Runs[^1] with { Text = line.Runs[^1].Text + text, Width = line.Runs[^1].Width + textWidth };
                else
                    line.Runs.Add(new Run(span, font, text, line.Width, textWidth));
                line.Width += textWidth;
                Grow(line, font, span.Resolved);
            }

            foreach (var span in Spans)
            {
                var (font, style) = (Fonts.Get(span.Resolved), span.Resolved);
                foreach (var token in Tokens(span.Text))
                {
                    if (token == "\n")
                    {
                        Finish(false, font, style);
                    }
                    else if (char.IsWhiteSpace(token[0]))
                    {
                        if (!wrapped || line.Runs.Count > 0) Add(span, font, token);
                    }
                    else
                    {
                        if (line.Width + Fonts.Width(token, font, style) > width + Epsilon && line.Runs.Any(r => r.Text.Trim().Length > 0))
                            Finish(true, font, style);
                        var rest = token;
                        while (rest.Length > 1 && line.Width + Fonts.Width(rest, font, style) > width + Epsilon)
                        {
                            var cut = rest.Length - 1;
                            while (cut > 1 && line.Width + Fonts.Width(rest[..cut], font, style) > width + Epsilon) cut--;
                            Add(span, font, rest[..cut]);
                            Finish(true, font, style);
                            rest = rest[cut..];
                        }
                        Add(span, font, rest);
                    }
                }
            }
            if (line.Runs.Count > 0) Finish(false, line.Runs[^1].Font, line.Runs[^1].Span.Resolved);
            return lines;
        }

        private static void Grow(TextLine line, XFont font, TextStyle style)
        {
            var size = (float)font.Size;
            var ascent = (float)font.Metrics.Ascent / font.Metrics.UnitsPerEm * size;
            var descent = (float)font.Metrics.Descent / font.Metrics.UnitsPerEm * size;
            var height = (float)font.GetHeight() * (style.Height ?? 1);
            line.Baseline = Math.Max(line.Baseline, (height - ascent - descent) / 2 + ascent);
            line.Height = Math.Max(line.Height, height);
        }

        /// Words, runs of spaces and line breaks.
        private static IEnumerable<string> Tokens(string text)
        {
            var start = 0;
            text = text.Replace("\r\n", "\n").Replace('\r', '\n').Replace('\t', ' ');
            for (var i = 1; i <= text.Length; i++)
            {
                if (i < text.Length && text[i] != '\n' && text[i - 1] != '\n' && char.IsWhiteSpace(text[i]) == char.IsWhiteSpace(text[i - 1]))
                    continue;
                yield return text[start..i];
                start = i;
            }
        }
    }

    /// Fonts and text widths; PdfSharpCore's measuring context is not shared between threads.
    internal static class Fonts
    {
        [ThreadStatic] private static XGraphics? measurer;
        [ThreadStatic] private static Dictionary<(string, float, bool, bool), XFont>? cache;

        public static XFont Get(TextStyle style)
        {
            cache ??= [];
            var key = (FontLibrary.FamilyKey(style.Family), style.Size ?? 12, style.IsBold ?? false, style.IsItalic ?? false);
            if (!cache.TryGetValue(key, out var font))
            {
                // Only regular and bold faces are asked for, so SemiBold text comes out bold here,
                // unlike QuestPDF, which has a separate semi-bold weight.
                var fontStyle = (key.Item3 ? XFontStyle.Bold : 0) | (key.Item4 ? XFontStyle.Italic : 0);
                cache[key] = font = new XFont(key.Item1, key.Item2, fontStyle, new XPdfFontOptions(PdfFontEncoding.Unicode));
            }
            return font;
        }

        public static bool Slanted(TextStyle style) =>
            FontLibrary.SlantsItalic(FontLibrary.FamilyKey(style.Family), style.IsBold ?? false, style.IsItalic ?? false);

        public static float Width(string text, XFont font)
        {
            measurer ??= XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
            return (float)measurer.MeasureString(text, font).Width;
        }

        public static float Width(string text, XFont font, TextStyle style) =>
            Width(text, font) + (style.Spacing ?? 0) * (float)font.Size * text.Length;
    }
}
