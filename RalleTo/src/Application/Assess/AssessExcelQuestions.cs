using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using ClosedXML.Excel;
using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>
/// Builds the spreadsheet a teacher fills in to import questions, and reads one back.
/// ClosedXML throws a different exception for each way a file can be wrong (not a
/// zip, a broken one, not a workbook), so the parser treats any of them as "this is
/// not a usable Excel file" rather than trying to distinguish.
/// </summary>
public static class AssessExcelQuestions
{
    /// <summary>The largest workbook we will open. A questions sheet is a few rows.</summary>
    public const long MaxFileBytes = 5 * 1024 * 1024;

    /// <summary>
    /// The most rows read. Nobody puts a paper's worth of questions in one import,
    /// and the cap stops a crafted workbook making us walk millions of empty rows.
    /// </summary>
    private const int MaxRows = 500;

    /// <summary>
    /// Extract writes at most this many options per question, lettered A to F.
    /// </summary>
    private const int OptionColumns = 6;
    private const string QuestionsSheet = "Questions";
    private const string GuidelinesSheet = "Guidelines";

    /// <summary>
    /// One message for every way the file can fail to open, since the parser does not tell the
    /// causes apart.
    /// </summary>
    private const string NotExcel =
        "That does not look like an Excel (.xlsx) file. Save it as .xlsx and try again.";

    /// <summary>
    /// The column names written to the template's header row: the question, its
    /// marks, then A..F, then the answer.
    /// </summary>
    private static readonly string[] Headers =
    {
        "Question", "Marks",
        "Option A", "Option B", "Option C", "Option D", "Option E", "Option F",
        "Correct answer",
    };

    public static byte[] BuildTemplate()
    {
        using var wb = new XLWorkbook();
        var ws = wb.Worksheets.Add(QuestionsSheet);

        for (var c = 0; c < Headers.Length; c++)
        {
            var cell = ws.Cell(1, c + 1);
            cell.Value = Headers[c];
            cell.Style.Font.Bold = true;
            cell.Style.Font.FontColor = XLColor.White;
            cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#0F766E"); // teal
            cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
        }

        ws.Row(1).Height = 24;

        // Example rows show what goes where. They are written in grey italics; the
        // guidelines say to overwrite or delete them.
        WriteExample(ws, 2, "What is 8 x 7?", 2, new[] { "54", "56", "64", "48" }, "B");
        // True and False sit in Options A and B, as the guidelines ask.
        WriteExample(ws, 3, "Water boils at 100 C at sea level.", 1, new[] { "True", "False" }, "True");
        WriteExample(ws, 4, "Which of these is a prime number?", 1, new[] { "9", "15", "17", "21" }, "C");
        // Short answers with no options; the pipe separates accepted answers.
        WriteExample(ws, 5, "What is the capital of Ghana?", 1, Array.Empty<string>(), "Accra | Accra, Ghana");
        WriteExample(ws, 6, "Explain why every living thing needs water.", 5, Array.Empty<string>(), "");

        // Wrap the long cells, then let every row take the height it wants.
        ws.Range(2, 1, 6, 1).Style.Alignment.WrapText = true;
        ws.Range(2, 3, 6, 8).Style.Alignment.WrapText = true;
        ws.Range(2, 1, 6, Headers.Length).Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;

        // Rows 2 to 6 are exactly the five examples above; adding one means widening these ranges.
        var example = ws.Range(2, 1, 6, Headers.Length).Style;
        example.Font.FontColor = XLColor.FromHtml("#6B7280");
        example.Font.Italic   = true;

        ws.Column(1).Width = 52;   // Question
        ws.Column(2).Width = 9;    // Marks
        for (var c = 3; c <= 8; c++) ws.Column(c).Width = 18; // Option A–F
        ws.Column(9).Width = 24;   // Correct answer

        ws.SheetView.FreezeRows(1);

        // The sheet that explains the layout. Written as plain sentences, one per
        // row, because the reader has no other source for "what goes in this column".
        var guide = wb.Worksheets.Add(GuidelinesSheet);
        guide.Column(1).Width = 24;
        guide.Column(2).Width = 100;

        guide.Cell(1, 1).Value = "How to fill in the Questions sheet";
        guide.Cell(1, 1).Style.Font.Bold = true;
        guide.Cell(1, 1).Style.Font.FontSize = 14;

        var lines = new (string Heading, string Body)[]
        {
            ("One question per row", "Start under the green header row. The grey italic rows are examples: overwrite or delete them. Keep the header row as it is."),
            ("Question", "Required. The question itself. Do not number it, the numbers are added for you."),
            ("Marks", "Optional. Marks for a right answer. Leave it blank for 1 mark (5 for an essay). Surveys ignore marks."),
            ("Option A to Option F", "For a choice question, fill in at least two options. Leave the rest blank. Up to six options."),
            ("Correct answer: choice", "Write the letter of the right option, for example B. You can also write the option's words."),
            ("Correct answer: true or false", "Make Option A True and Option B False, then write True or False as the answer."),
            ("Correct answer: short answer", "Leave every option blank and write the answer. For several accepted answers, separate them with | for example Accra | Accra, Ghana."),
            ("Essay", "Leave every option blank and the correct answer blank. The question is marked by hand."),
            ("Surveys", "Options are the choices people pick from. The correct answer is not needed and is ignored."),
            ("Before you add them", "Upload the file in Import questions. You will see every question found, and any that could not be used with the reason, before anything is added."),
            ("Limits", "Up to 500 rows and 5 MB. Use .xlsx (not .xls or .csv). Only the first sheet that has a Question column is read."),
        };

        for (var i = 0; i < lines.Length; i++)
        {
            // Row 1 is the title and row 2 stays blank, so the guidelines start at row 3.
            var row = i + 3;
            guide.Cell(row, 1).Value = lines[i].Heading;
            guide.Cell(row, 1).Style.Font.Bold = true;
            guide.Cell(row, 2).Value = lines[i].Body;
            guide.Cell(row, 2).Style.Alignment.WrapText = true;
            guide.Range(row, 1, row, 2).Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
        }

        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }

    private static void WriteExample(IXLWorksheet sheet, int row, string question, int marks, string[] options, string answer)
    {
        sheet.Cell(row, 1).Value = question;
        sheet.Cell(row, 2).Value = marks;
        for (var i = 0; i < options.Length; i++) sheet.Cell(row, 3 + i).Value = options[i];
        sheet.Cell(row, 9).Value = answer;
    }

    /// <summary>
    /// Reads questions out of an upload. Returns the text, or says why it could not.
    /// </summary>
    public static Result<(string Text, bool Truncated)> Extract(Stream xlsx, int maxChars)
    {
        try
        {
            using var wb = new XLWorkbook(xlsx);

            IXLWorksheet? sheet = null;
            int headerRow = 0;
            // A sheet named Questions is tried first, whatever its position; the others follow in
            // workbook order.
            foreach (var ws in wb.Worksheets.OrderBy(w => w.Name.Equals(QuestionsSheet, StringComparison.OrdinalIgnoreCase) ? 0 : 1))
            {
                var found = FindHeaderRow(ws);
                if (found == 0) continue;
                sheet = ws;
                headerRow = found;
                break;
            }
            if (sheet is null)
            {
                return Result<(string, bool)>.Failure(new[]
                {
                    "No Question column was found. Download the template and use its header row.",
                });
            }

            // Zero means the column was not found. Only question is sure to be set, because the
            // header row was chosen for having it.
            var question = 0;
            var marks    = 0;
            var correct  = 0;
            var options  = new List<int>();

            var headerLast = sheet.Row(headerRow).LastCellUsed()?.Address.ColumnNumber ?? 0;
            for (var c = 1; c <= headerLast; c++)
            {
                var name = sheet.Cell(headerRow, c).GetString().Trim().ToLowerInvariant();
                // Only the first Question, Marks and Correct columns count. Every Option or Choice
                // column is kept, in left-to-right order.
                if (question == 0 && name.StartsWith("question")) { question = c; continue; }
                // "Mark" and "Points" are both accepted: people arrive with either, and a
                // rejected import over a heading is a wasted class period.
                if (marks == 0 && (name.StartsWith("mark") || name == "points")) { marks = c; continue; }
                if (name.StartsWith("option") || name.StartsWith("choice")) { options.Add(c); continue; }
                // Tested after the option check, so a column named "Choice answer" is taken as an
                // option.
                if (correct == 0 && (name.StartsWith("correct") || name.StartsWith("answer"))) { correct = c; continue; }
            }

            var sb   = new StringBuilder();
            // Reads at most MaxRows rows below the header, however far the used range goes.
            var last = Math.Min(sheet.LastRowUsed()?.RowNumber() ?? headerRow, headerRow + MaxRows);
            var blocks = 0;
            for (var r = headerRow + 1; r <= last; r++)
            {
                var questionText = Clean(sheet.Cell(r, question).GetString(), keepLines: true);
                // Rows with no question text are skipped and do not use up a number, so the
                // numbering stays 1, 2, 3 with no gaps.
                if (questionText.Length == 0) continue;

                blocks++;
                sb.Append(blocks).Append(". ").Append(questionText);
                if (marks != 0 && TryMarks(sheet.Cell(r, marks), out var markText))
                {
                    sb.Append("  [").Append(markText).Append(']');
                }
                sb.Append('\n');

                // Blank option cells are dropped and the rest are lettered again in order. Options
                // in A, C and D come out as A, B and C.
                var opts = options.Select(c => Clean(sheet.Cell(r, c).GetString(), false))
                                  .Where(o => o.Length > 0).ToList();
                // Options beyond the sixth non-blank one are not written.
                for (var i = 0; i < opts.Count && i < OptionColumns; i++)
                    sb.Append((char)('A' + i)).Append(". ").Append(opts[i]).Append('\n');

                if (correct != 0)
                {
                    var answer = Clean(sheet.Cell(r, correct).GetString(), keepLines: false);
                    // Teachers may write the choice as a letter (B) or as its words.
                    // A letter is translated to its position so that either reads back.
                    if (answer.Length > 0 && opts.Count >= 2 && answer.Length == 1 && char.IsLetter(answer[0]))
                    {
                        var index = char.ToUpperInvariant(answer[0]) - 'A';
                        // Counts the non-blank options up to and including the named one, which
                        // gives its new letter after the blanks are removed. With B blank, answer
                        // D is the third filled option, so it becomes C.
                        var filled = options.Take(Math.Max(0, index) + 1)
                                            .Count(c => Clean(sheet.Cell(r, c).GetString(), false).Length > 0);
                        // A letter that names a blank or missing option column is left as written.
                        if (index >= 0 && index < options.Count
                            && Clean(sheet.Cell(r, options[index]).GetString(), false).Length > 0)
                        {
                            answer = ((char)('A' + filled - 1)).ToString();
                        }
                    }
                    if (answer.Length > 0)
                        sb.Append("Answer: ").Append(answer).Append('\n');
                }
                sb.Append('\n');
            }

            var text = sb.ToString().Trim();
            if (text.Length == 0)
                return Result<(string, bool)>.Failure(new[] { "No questions were found under the header row." });

            // Text longer than maxChars is cut off and flagged rather than rejected, so the caller
            // can say that not everything was read.
            var truncated = text.Length > maxChars;
            return Result<(string, bool)>.Success((truncated ? text[..maxChars] : text, truncated));
        }
        catch (Exception ex) when (ex is IOException or FormatException or ArgumentException
                                      or InvalidOperationException or NotSupportedException or XmlException)
        {
            return Result<(string, bool)>.Failure(new[] { NotExcel });
        }
    }

    /// <summary>The first row, within the first ten, that has a Question column on it.</summary>
    private static int FindHeaderRow(IXLWorksheet sheet)
    {
        // The header must sit within the first ten rows. A sheet with no used rows gives 0, which
        // means not found.
        var last = Math.Min(sheet.LastRowUsed()?.RowNumber() ?? 0, 10);
        for (var r = 1; r <= last; r++)
        {
            var width = sheet.Row(r).LastCellUsed()?.Address.ColumnNumber ?? 0;
            for (var c = 1; c <= width; c++)
            {
                if (sheet.Cell(r, c).GetString().Trim()
                        .StartsWith("question", StringComparison.OrdinalIgnoreCase)) return r;
            }
        }
        return 0;
    }

    private static bool TryMarks(IXLCell cell, out string marks)
    {
        marks = "";
        if (cell.IsEmpty()) return false;
        // Marks must be a number from 0 to 1000; anything else is left off the question rather
        // than rejecting the row.
        if (!cell.TryGetValue<double>(out var value) || value < 0 || value > 1000) return false;
        // The invariant culture keeps the dot as the decimal point: 2.5 shows as "2.5", and 3 as
        // "3".
        marks = value.ToString("0.##", CultureInfo.InvariantCulture);
        return true;
    }

    /// <summary>Single-line cell cleanup. Keeps inner newlines only where asked.</summary>
    private static string Clean(string value, bool keepLines)
    {
        // Line breaks are normalised and blank lines dropped, so a cell holding only spaces and
        // breaks cleans to empty.
        var lines = value.Replace("\r", "").Split('\n')
                         .Select(l => l.Trim()).Where(l => l.Length > 0);
        return keepLines ? string.Join('\n', lines) : string.Join(' ', lines);
    }
}
