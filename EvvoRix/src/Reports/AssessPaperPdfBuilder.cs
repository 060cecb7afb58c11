/*
 * Lays out an Assess test or survey as a printable A4 QuestPDF document, either as a paper to fill
 * in or as an answer key. Build wraps BuildDocument and returns the PDF bytes. BuildDocument
 * assembles the header, title, name and date lines, instructions and footer, and hands each
 * question to ComposeQuestion. ComposeQuestion picks a layout from the question's Type string and,
 * when the key flag is set, marks correct options and prints answers in place of blank space.
 * Matching targets and ordering items are shown rotated by one slot, and TargetAtSlot and
 * ShownPosition convert between stored index and shown slot so the key's letters and numbers agree
 * with what the paper shows.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

/// <summary>A whole Assess test or associate survey, laid out the way it expects to be filled in on paper.</summary>
public static class AssessPaperPdfBuilder
{
    /// <summary>
    /// Returns the finished PDF as a byte array; call BuildDocument instead when the caller needs
    /// the IDocument itself.
    /// </summary>
    public static byte[] Build(AssessPaperPdfModel model) =>
        BuildDocument(model).GeneratePdf();

    /// <summary>
    /// Two model flags choose the variant: AnswerKey switches to the key, and IsSurvey drops marks
    /// and labels the header as a Form.
    /// </summary>
    public static IDocument BuildDocument(AssessPaperPdfModel model)
    {
        // Registration runs on every build, before Sora is set as the page's default font family
        // below.
        PrintFonts.Register();
        var primary = PrintTheme.DefaultPrimary;
        var brand = new PrintBrand { SchoolName = model.OrganisationName };
        // A new Guid on each call is passed to the header, so it differs between two builds of the
        // same model.
        var seed = Guid.NewGuid();
        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                // Margin sets all four sides to 28 points, then MarginLeft overrides only the left
                // side, making it 40.
                page.Margin(28);
                page.MarginLeft(40);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10.5f));

                page.Content().Column(column =>
                {
                    // The header label is "Answer key" whenever AnswerKey is set, even for a
                    // survey; otherwise it is "Form" for a survey and "Paper" for a test.
                    column.Item().Element(c => PrintLayout.ComposeHeader(c, brand, primary,
                        model.AnswerKey ? "Answer key" : model.IsSurvey ? "Form" : "Paper", seed));

                    column.Item().PaddingTop(8).Text(model.Title).FontSize(16).Bold();
                    // The total is left off every survey and off any paper whose model has no
                    // total.
                    if (model.TotalMarks is not null && !model.IsSurvey)
                        column.Item().Text("Total marks: " + model.TotalMarks).FontSize(9).FontColor(Colors.Grey.Darken1);

                    // Only the paper gets fields to write on; the key does not.
                    if (!model.AnswerKey)
                    {
                        column.Item().PaddingTop(12).Row(row =>
                        {
                            // The name line takes whatever width remains after the 20 point gap
                            // and the fixed 150 point date field.
                            row.RelativeItem().Element(c => Line(c, "Name"));
                            row.ConstantItem(20);
                            row.ConstantItem(150).Element(c => Line(c, "Date"));
                        });
                    }

                    // Instructions that are null, empty or only whitespace produce no shaded box.
                    if (!string.IsNullOrWhiteSpace(model.Instructions))
                        column.Item().PaddingTop(10).Background(Colors.Grey.Lighten4)
                            .Padding(8).Text(model.Instructions).FontSize(9.5f);

                    // EnsureSpace moves a question to the next page when little room is left.
                    // A single question taller than a page then breaks across pages.
                    foreach (var q in model.Questions)
                        column.Item().PaddingTop(14).EnsureSpace().Element(c =>
                            ComposeQuestion(c, q, model.AnswerKey, model.IsSurvey));
                });

                // The paper's footer carries the current UTC date as day, short month name and
                // year, while the key's footer carries a warning and no date.
                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c, "Renvovex Assess",
                    model.AnswerKey ? "Answer key. Keep it private" : $"Printed on {DateTimeOffset.UtcNow:dd MMM yyyy}"));
            });
        });
    }

    /// <summary>
    /// Turns a zero-based index into spreadsheet-style letters: 0 is A, 25 is Z, 26 is AA and 27 is
    /// AB. Each pass takes the last letter from i % 26 and moves on to i / 26 - 1, so 26 yields A,
    /// then 0 yields A, then -1 ends the loop. A negative index returns an empty string.
    /// </summary>
    private static string Letter(int index)
    {
        // A, B, C and onwards.
        var s = string.Empty;
        for (var i = index; i >= 0; i = i / 26 - 1)
            s = (char)('A' + i % 26) + s;
        return s;
    }

    /// <summary>
    /// Draws a semibold label followed by an underline stretching across the rest of the row, used
    /// for the Name and Date fields.
    /// </summary>
    private static void Line(IContainer container, string label) =>
        container.Row(row =>
        {
            row.AutoItem().Text(label + ": ").SemiBold();
            row.RelativeItem().BorderBottom(1).BorderColor(Colors.Grey.Darken1).Height(14);
        });

    /// <summary>
    /// Draws a 10 point square, filled dark grey when filled is true and white otherwise.
    /// </summary>
    private static void Box(IContainer container, bool round, bool filled) =>
        container
            .Width(10).Height(10)
            .Border(1).BorderColor(Colors.Grey.Darken2)
            .Background(filled ? Colors.Grey.Darken2 : Colors.White);

    /// <summary>
    /// Each question is drawn as an optional section heading, an optional shaded group block, the
    /// numbered text with its marks, and an optional image, followed by an answer area chosen by
    /// Type, with key-only notes last.
    /// </summary>
    private static void ComposeQuestion(IContainer container, AssessPaperPdfQuestion q, bool key, bool survey)
    {
        container.Column(column =>
        {
            if (!string.IsNullOrWhiteSpace(q.SectionTitle))
                column.Item().PaddingBottom(6).BorderBottom(1).BorderColor(Colors.Grey.Medium)
                      .Text(q.SectionTitle).FontSize(12).Bold();

            // The shaded block appears when either the group title or its instructions has text,
            // and each of its lines is added only if that part has text.
            if (!string.IsNullOrWhiteSpace(q.GroupTitle) || !string.IsNullOrWhiteSpace(q.GroupInstructions))
                column.Item().PaddingBottom(6).Background(Colors.Grey.Lighten4).Padding(6).Column(group =>
                {
                    if (!string.IsNullOrWhiteSpace(q.GroupTitle)) group.Item().Text(q.GroupTitle!).Bold();
                    if (!string.IsNullOrWhiteSpace(q.GroupInstructions)) group.Item().Text(q.GroupInstructions!).FontSize(10);
                });

            // The extra gap above the question text is added only when a section heading was
            // drawn.
            column.Item().PaddingTop(string.IsNullOrWhiteSpace(q.SectionTitle) ? 0 : 6).Row(row =>
            {
                row.RelativeItem().Text($"{q.Number}. {q.Text}").SemiBold();
                // Marks show only on tests and only when the string is non-empty.
                if (!survey && !string.IsNullOrEmpty(q.Marks))
                    row.AutoItem().PaddingLeft(8).Text($"[{q.Marks}]").FontSize(9).FontColor(Colors.Grey.Darken1);
            });

            // A null or empty image array draws nothing; otherwise the picture is scaled to fit
            // within 160 points of height.
            if (q.Image is { Length: > 0 })
                column.Item().PaddingTop(6).PaddingLeft(14).MaxHeight(160).Image(q.Image).FitArea();

            switch (q.Type)
            {
                case "MultipleChoice":
                case "TrueFalse":
                case "Checkboxes":
                    for (var i = 0; i < q.Options.Count; i++)
                    {
                        // CorrectOptions is checked against the zero-based option index, and on
                        // the paper no box is filled and no text is bold.
                        var right = key && q.CorrectOptions.Contains(i);
                        var option = q.Options[i];
                        // Copied into a local so each lambda keeps this pass's index rather than
                        // capturing the shared loop variable.
                        var letter = i;
                        column.Item().PaddingTop(5).PaddingLeft(14).Row(row =>
                        {
                            row.ConstantItem(10).PaddingTop(2).Element(c => Box(c, q.Type != "Checkboxes", right));
                            row.RelativeItem().PaddingLeft(8).Text(t =>
                            {
                                var span = t.Span(Letter(letter) + ". " + option);
                                if (right) span.Bold();
                            });
                        });
                    }
                    // The hint to tick every correct answer goes only on the paper.
                    if (q.Type == "Checkboxes" && !key)
                        column.Item().PaddingTop(3).PaddingLeft(14).Text("Tick every correct answer.").Italic().FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                    break;

                case "Ordering":
                    column.Item().PaddingTop(3).PaddingLeft(14).Text("Put these in the right order. Write 1, 2, 3 ... in the box.").Italic().FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                    for (var i = 0; i < q.Options.Count; i++)
                    {
                        // Options is stored in the right order. The items are shown rotated, as
                        // matching targets are, and the key writes each one's stored place.
                        var shown = TargetAtSlot(i, q.Options.Count);
                        // With three items, rows 0, 1 and 2 show Options[1], Options[2] and
                        // Options[0], and the key writes 2, 3 and 1 in their boxes.
                        var place = (shown + 1).ToString();
                        var item = q.Options[shown];
                        column.Item().PaddingTop(5).PaddingLeft(14).Row(row =>
                        {
                            row.ConstantItem(22).Height(16).Border(1).BorderColor(Colors.Grey.Darken2)
                               .AlignCenter().AlignMiddle().Text(key ? place : string.Empty).Bold().FontSize(9);
                            row.RelativeItem().PaddingLeft(8).Text(item);
                        });
                    }
                    break;

                case "Matching":
                    column.Item().PaddingTop(3).PaddingLeft(14).Text("Write the letter of the match next to each item.").Italic().FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                    column.Item().PaddingTop(5).PaddingLeft(14).Row(row =>
                    {
                        row.RelativeItem().Column(left =>
                        {
                            for (var i = 0; i < q.Options.Count; i++)
                            {
                                var item = q.Options[i];
                                var number = i + 1;
                                // The key letter for item i is the slot where target i is shown:
                                // with three targets, target 0 is shown at slot 2, so item 1 gets
                                // C, and items 2 and 3 get A and B.
                                var answer = key ? Letter(ShownPosition(i, q.MatchTargets.Count)) : string.Empty;
                                left.Item().PaddingTop(4).Row(r =>
                                {
                                    r.ConstantItem(22).Height(16).Border(1).BorderColor(Colors.Grey.Darken2)
                                     .AlignCenter().AlignMiddle().Text(answer).Bold().FontSize(9);
                                    r.RelativeItem().PaddingLeft(8).Text($"{number}. {item}");
                                });
                            }
                        });
                        row.ConstantItem(20);
                        // Letters follow the slot, and TargetAtSlot picks which stored target each
                        // slot shows, so this column is not in MatchTargets order.
                        row.RelativeItem().Column(right =>
                        {
                            for (var i = 0; i < q.MatchTargets.Count; i++)
                            {
                                var shown = q.MatchTargets[TargetAtSlot(i, q.MatchTargets.Count)];
                                right.Item().PaddingTop(4).MinHeight(16).Text($"{Letter(i)}. {shown}");
                            }
                        });
                    });
                    break;

                case "Grid":
                    // Row labels come from Options and the choices from MatchTargets, which appear
                    // only in this hint; each row gets a blank line to write a choice on, left
                    // empty on the key as well.
                    column.Item().PaddingTop(3).PaddingLeft(14).Text("Choose one for each row: " + string.Join(" / ", q.MatchTargets)).Italic().FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                    for (var row = 0; row < q.Options.Count; row++)
                    {
                        var rowLabel = q.Options[row];
                        column.Item().PaddingTop(4).PaddingLeft(14).Row(r =>
                        {
                            r.RelativeItem().Text(rowLabel);
                            r.ConstantItem(120).Height(14).BorderBottom(1).BorderColor(Colors.Grey.Darken2);
                        });
                    }
                    break;

                case "Rating":
                    // A fixed five point scale.
                    column.Item().PaddingTop(6).PaddingLeft(14).Row(row =>
                    {
                        // The scale does not read Options, and its boxes stay empty on the key
                        // too.
                        for (var v = 1; v <= 5; v++)
                        {
                            var label = v.ToString();
                            row.ConstantItem(46).Row(r =>
                            {
                                r.ConstantItem(10).PaddingTop(2).Element(c => Box(c, true, false));
                                r.RelativeItem().PaddingLeft(5).Text(label).FontSize(9.5f);
                            });
                        }
                    });
                    break;

                case "ShortAnswer":
                    // Accepted answers are joined with spaced slashes; when there are none, the
                    // key says the answer is marked by hand.
                    if (key)
                        column.Item().PaddingTop(5).PaddingLeft(14).Text(q.AcceptedAnswers.Count > 0
                            ? string.Join("  /  ", q.AcceptedAnswers)
                            : "Marked by hand").Bold();
                    else
                        column.Item().PaddingTop(14).BorderBottom(1).BorderColor(Colors.Grey.Medium);
                    break;

                case "Number":
                    // A null CorrectText prints empty text on the key.
                    if (key)
                        column.Item().PaddingTop(5).PaddingLeft(14).Text(q.CorrectText ?? string.Empty).Bold();
                    else
                        column.Item().PaddingTop(14).PaddingLeft(14).Width(160).BorderBottom(1).BorderColor(Colors.Grey.Medium);
                    break;

                case "Date":
                    // Date questions get the same blank line on both the paper and the key.
                    column.Item().PaddingTop(14).PaddingLeft(14).Width(160).BorderBottom(1).BorderColor(Colors.Grey.Medium);
                    break;

                default:
                    // Essay and anything we have no shape for gets the blank lines the writer expects.
                    if (key)
                        column.Item().PaddingTop(5).PaddingLeft(14).Text("Marked by hand").Italic().FontColor(Colors.Grey.Darken1);
                    else
                        for (var line = 0; line < 5; line++)
                            column.Item().PaddingTop(16).BorderBottom(1).BorderColor(Colors.Grey.Lighten1);
                    break;
            }

            // The or pattern applies only to Type, so this note needs the key, an Ordering or
            // Matching question, and a CorrectText that is not blank.
            if (key && q.Type is "Ordering" or "Matching" && !string.IsNullOrWhiteSpace(q.CorrectText))
                column.Item().PaddingTop(3).PaddingLeft(14).Text(q.CorrectText).FontSize(8.5f).FontColor(Colors.Grey.Darken1);

            // Explanations appear only on the key, after every other part of the question.
            if (key && !string.IsNullOrWhiteSpace(q.Explanation))
                column.Item().PaddingTop(4).PaddingLeft(14).Text(q.Explanation).Italic().FontSize(9).FontColor(Colors.Grey.Darken1);
        });
    }

    // The key prints the item that sat in each slot, so the letter next to an item is the
    // shown position of its target rather than the position we stored it in.
    private static int ShownPosition(int target, int count) => count > 1 ? (target - 1 + count) % count : 0;
    /// <summary>
    /// TargetAtSlot gives (slot + 1) % count and ShownPosition undoes it with (target - 1 + count)
    /// % count; for four items, slots 0 to 3 show targets 1, 2, 3 and 0, and ShownPosition(0, 4) is
    /// 3. A count of 0 or 1 maps to 0, so % never divides by zero.
    /// </summary>
    private static int TargetAtSlot(int slot, int count) => count > 1 ? (slot + 1) % count : 0;
}
