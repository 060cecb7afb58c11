using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>
/// Reads the TEXT out of a .docx: the unpacked ZIP's word/document.xml, and nothing
/// else. The visitor's document is untrusted input, so the XML is read with
/// DtdProcessing.Prohibit, no resolver, and the MaxXmlBytes cap.
/// </summary>
public static partial class AssessDocxText
{
    /// <summary>The largest .docx file accepted.</summary>
    public const long MaxFileBytes = 5L * 1024 * 1024;

    /// <summary>
    /// The cap on DECOMPRESSED bytes of word/document.xml. The file cap above is on
    /// the file on the wire; this is the zip-bomb guard, and ZipArchiveEntry.Open will
    /// happily inflate a few compressed kilobytes into gigabytes on the heap.
    /// </summary>
    private const long MaxXmlBytes = 20L * 1024 * 1024;

    /// <summary>
    /// The number of TEXT characters read out; anything past it is trimmed and the
    /// result says so.
    /// </summary>
    public const int MaxChars = 40_000;

    /// <summary>
    /// A paragraph that starts with a question number ("1.", "Q2)", "Question 3:");
    /// a blank line is kept before it so each question stands apart.
    /// </summary>
    [GeneratedRegex(@"^\s*(?:q(?:uestion)?\s*)?\d+\s*[.):-]\s+", RegexOptions.IgnoreCase)]
    private static partial Regex Numbered();

    /// <summary>
    /// The stream is read but not disposed by the archive's using; the caller still owns it.
    /// </summary>
    public static Result<(string Text, bool Trimmed)> Extract(Stream docx)
    {
        try
        {
            using var zip = new ZipArchive(docx, ZipArchiveMode.Read);
            ZipArchiveEntry? part = zip.GetEntry("word/document.xml");
            if (part is null)
                return Result<(string, bool)>.Failure(
                    "That does not look like a Word (.docx) file. Save it as .docx and try again.");
            // Length is the uncompressed size from the archive header, which the file may
            // misstate; MaxCharactersInDocument below still caps what is actually read.
            if (part.Length > MaxXmlBytes)
                return Result<(string, bool)>.Failure(
                    "That document is too large to read. Split it into smaller files.");

            // Secure reader: no DTDs, no resolver, and a cap on the characters read.
            var safe = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                MaxCharactersInDocument = MaxXmlBytes
            };
            using XmlReader reader = XmlReader.Create(part.Open(), safe);

            // Descendants() over the document walks in document order, so the
            // interleaved t/tab/break children come back in sequence.
            XDocument xml = XDocument.Load(reader);

            var paragraphs = new StringBuilder();
            // Starts true so leading blank paragraphs add nothing, and no extra line is added
            // before a numbered first paragraph.
            bool blank = true;
            foreach (XElement paragraph in xml.Descendants(W + "p"))
            {
                // Only trailing whitespace is removed, so an indent or leading tab survives.
                string text = ReadParagraph(paragraph).TrimEnd();

                // Keep the visitor's blank lines (paragraph rhythm is how their Word
                // document reads) but collapse a run of blanks to one.
                if (text.Length == 0)
                {
                    if (!blank) paragraphs.Append('\n');
                    blank = true;
                    continue;
                }
                // A numbered paragraph right after text gets one blank line before it, e.g.
                // "intro\n\n1. First".
                if (!blank && Numbered().IsMatch(text)) paragraphs.Append('\n');

                paragraphs.Append(text).Append('\n');
                blank = false;
            }

            string cleaned = paragraphs.ToString().Trim();
            if (cleaned.Length == 0)
                return Result<(string, bool)>.Failure("There is no text in that document.");

            // Trimming is by UTF-16 units, so a cut at 40,000 can split a surrogate pair.
            bool trimmed = cleaned.Length > MaxChars;
            // Cuts after the whole document is read, so MaxXmlBytes, not MaxChars, limits memory.
            return Result<(string, bool)>.Success((trimmed ? cleaned[..MaxChars] : cleaned, trimmed));
        }
        catch (InvalidDataException)
        {
            return Result<(string, bool)>.Failure(
                "That does not look like a Word (.docx) file. Save it as .docx and try again.");
        }
        catch (XmlException)
        {
            return Result<(string, bool)>.Failure("That document could not be read.");
        }
    }

    private static string ReadParagraph(XElement paragraph)
    {
        var text = new StringBuilder();
        foreach (XElement node in paragraph.Descendants())
        {
            // Text is taken from w:t, w:tab, w:br and w:cr only; everything else, such as
            // deleted-run text, is skipped.
            if (node.Name == W + "t") text.Append(node.Value);
            else if (node.Name == W + "tab") text.Append('\t');
            else if (node.Name == W + "br" || node.Name == W + "cr") text.Append('\n');
        }
        return text.ToString();
    }

    private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
}

/// <summary>
/// One paragraph of a Word file: its text, and whether it is bold.
/// </summary>
public readonly record struct DocxParagraph(string Text, bool Bold = false);
