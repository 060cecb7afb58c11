/*
 * Turns an assessment paper into the bytes of a Word file. ForPaper lays the paper out as a list
 * of DocxParagraph entries, each a text with a bold flag, and hands the list to Build. Build wraps
 * each entry in paragraph XML and zips three parts into an in-memory package. Add writes each of
 * those parts. Nothing is shared between calls.
 */
using System.Text;
using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>Writes an assessment paper as a simple Word document.</summary>
public static class AssessDocxWriter
{
    /// <summary>Minimal Word DOCX bytes: one paragraph per entry (empty
    /// lines preserved), Bold marked runs bold. Opens in Word, Google
    /// Docs and LibreOffice.</summary>
    public static byte[] Build(IEnumerable<DocxParagraph> paragraphs)
    {
        // All paragraph XML is gathered first, because document.xml is written to the archive as
        // one finished string.
        var body = new StringBuilder();
        foreach (var p in paragraphs)
        {
            // An empty text becomes an empty paragraph, so blank lines keep their vertical space
            // instead of vanishing.
            if (p.Text.Length == 0) { body.Append("<w:p/>"); continue; }
            body.Append("<w:p><w:r>");
            // Run properties must come before the text element inside a run, so the bold marker is
            // appended first.
            if (p.Bold) body.Append("<w:rPr><w:b/></w:rPr>");
            // xml:space="preserve" keeps leading, trailing and doubled spaces.
            // SecurityElement.Escape turns <, >, &, " and ' into entities, so no text can break
            // the XML.
            body.Append("<w:t xml:space=\"preserve\">")
                .Append(System.Security.SecurityElement.Escape(p.Text))
                .Append("</w:t></w:r></w:p>");
        }
        using var ms = new MemoryStream();
        // leaveOpen keeps the stream usable after the archive is disposed. Disposing the archive
        // at the end of this block writes its central directory into the stream.
        using (var zip = new System.IO.Compression.ZipArchive(
                   ms, System.IO.Compression.ZipArchiveMode.Create, leaveOpen: true))
        {
            // Declares the content type of each part, including document.xml as the main document,
            // without which Word will not open the package.
            Add(zip, "[Content_Types].xml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/>" +
                "</Types>");
            // The package relationship is how a reader finds word/document.xml as the document
            // body.
            Add(zip, "_rels/.rels",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/>" +
                "</Relationships>");
            Add(zip, "word/document.xml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" +
                body + "</w:body></w:document>");
        }
        // This runs after the archive block has closed, so the zip in the stream is complete.
        return ms.ToArray();
    }

    /// <summary>
    /// Disposing the writer closes the entry stream, which must happen before the next CreateEntry.
    /// UTF8Encoding(false) writes no byte-order mark ahead of the XML declaration.
    /// </summary>
    private static void Add(System.IO.Compression.ZipArchive zip, string name, string xml)
    {
        using var w = new StreamWriter(
            zip.CreateEntry(name, System.IO.Compression.CompressionLevel.Optimal).Open(),
            new UTF8Encoding(false));
        w.Write(xml);
    }

    /// <summary>The paper laid out as paragraphs. Survey papers show no
    /// marks; other papers show marks where they differ from 1 and, when
    /// asked, the right answers.</summary>
    public static byte[] ForPaper(AssessPaperDto paper, bool withAnswers)
    {
        // Whole marks print without decimals and others print with one decimal place, so 2 gives
        // "2" and 0.33 gives "0.3".
        string Num(decimal h) => h % 1 == 0 ? $"{h:0}" : $"{h:0.#}";
        var survey = paper.Kind == "Survey";
        var paragraphs = new List<DocxParagraph> { new(paper.Title, true) };
        if (!string.IsNullOrWhiteSpace(paper.Instructions))
            paragraphs.Add(new(RichText.Plain(paper.Instructions), false));
        paragraphs.Add(new(string.Empty, false));
        for (var i = 0; i < paper.Questions.Count; i++)
        {
            var q = paper.Questions[i];
            if (!string.IsNullOrWhiteSpace(q.SectionTitle))
                paragraphs.Add(new(q.SectionTitle, true));
            // A group heading appears only on the first question of a run sharing a GroupId. With
            // ids A, A, B, A, headings come before questions 1, 3 and 4.
            if (q.GroupId != null && (i == 0 || paper.Questions[i - 1].GroupId != q.GroupId))
            {
                if (!string.IsNullOrWhiteSpace(q.GroupTitle))
                    paragraphs.Add(new(q.GroupTitle, true));
                if (!string.IsNullOrWhiteSpace(q.GroupInstructions))
                    paragraphs.Add(new(RichText.Plain(q.GroupInstructions), false));
            }
            // For Marks of 2 on question 3 this gives "3. text  [2]". For 1 mark, or on a survey,
            // nothing is added.
            var mark = !survey && q.Marks != 1m ? "  [" + Num(q.Marks) + "]" : string.Empty;
            paragraphs.Add(new($"{i + 1}. {RichText.Plain(q.Text)}{mark}", false));
            switch (q.Type)
            {
                // Options are lettered A, B, C… from their index. Checkboxes may have several
                // starred options, while the other two types match a single index.
                case "MultipleChoice" or "TrueFalse" or "Checkboxes":
                    for (var o = 0; o < q.Options.Length; o++)
                    {
                        var correct = withAnswers && !survey && (q.Type == "Checkboxes"
                            ? q.CorrectIndexes.Contains(o)
                            : q.CorrectOptionIndex == o);
                        paragraphs.Add(new($"{(char)('A' + o)}. {RichText.Plain(q.Options[o])}{(correct ? " *" : string.Empty)}", false));
                    }
                    break;
                // If the guard fails, no case matches and the question prints with no answer line.
                case "ShortAnswer" when withAnswers && !survey:
                    paragraphs.Add(new("Answer: " + string.Join(" | ", q.AcceptedAnswers), false));
                    break;
                // A null NumberAnswer prints nothing. The format shows up to six decimals and
                // drops trailing zeros, so 2.50 gives "2.5".
                case "Number" when withAnswers && !survey && q.NumberAnswer is { } num:
                    paragraphs.Add(new($"Answer: {num:0.######}", false));
                    break;
                // The answer line lists Options as stored, so the stored order is the right one.
                // The modulo never runs with zero options, because then the loop body never runs.
                case "Ordering":
                    paragraphs.Add(new("Put these in order:", false));
                    // Without answers each line shows the option one place on, wrapping round, so
                    // the options never stand in the right order.
                    for (var o = 0; o < q.Options.Length; o++)
                        paragraphs.Add(new($"{(char)('A' + o)}. {RichText.Plain(q.Options[withAnswers ? o : (o + 1) % q.Options.Length])}", false));
                    if (withAnswers)
                        paragraphs.Add(new("Right order: " + string.Join(" > ",
                            q.Options.Select(RichText.Plain)), false));
                    break;
                case "Grid":
                    // Rows come from Options and column choices from MatchTargets. No answers are
                    // printed here, even when withAnswers is set.
                    paragraphs.Add(new("Choose one for each row: " + string.Join(" / ", q.MatchTargets), false));
                    for (var r = 0; r < q.Options.Length; r++)
                        paragraphs.Add(new($"{r + 1}. {RichText.Plain(q.Options[r])}  ________", false));
                    break;
                case "Matching":
                    // Rows pair with targets by index. The length check leaves a row with no "="
                    // when there are fewer targets than options.
                    for (var r = 0; r < q.Options.Length; r++)
                        paragraphs.Add(new($"{r + 1}. {RichText.Plain(q.Options[r])}" +
                            (withAnswers && r < q.MatchTargets.Length ? " = " + q.MatchTargets[r] : string.Empty), false));
                    if (!withAnswers)
                        paragraphs.Add(new("Choose from: " + string.Join(", ", q.MatchTargets), false));
                    break;
            }
            // Every question ends with a blank paragraph.
            paragraphs.Add(new(string.Empty, false));
        }
        return Build(paragraphs);
    }
}
