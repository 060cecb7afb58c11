/*
 * Lays out one candidate's result as an A4 QuestPDF document: Build renders the document from
 * BuildDocument straight to PDF bytes. BuildDocument composes a branded header, the sitting title,
 * a two-column info grid and, only when review items exist, one block per question. The IsSurvey
 * flag changes labels throughout and swaps the score and percent cells for submission time and
 * question count. Each call passes a fresh Guid to the header and stamps the footer with the
 * current UTC time, so two builds of the same model can differ.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

// ------------------------------------------------------------------
// Candidate's result PDF. One model, one builder, two reports: a
// scored quiz gets a score block and the answers with their marks; a
// survey gets the number of questions and no score.
// ------------------------------------------------------------------

public record AssessCandidateResultReviewItem
{
    /// <summary>
    /// Printed before the question text as "Number. Text"; nothing here checks order or uniqueness.
    /// </summary>
    public int Number { get; init; }
    public required string Text { get; init; }
    public string? YourAnswer { get; init; }
    public string? CorrectAnswer { get; init; }
    public string? Explanation { get; init; }
    /// <summary>
    /// Shown at the right of the question row; the empty default leaves that cell blank.
    /// </summary>
    public string Marks { get; init; } = "";
}

public record AssessCandidateResultModel
{
    public required string OrganisationName { get; init; }
    public required string SittingTitle { get; init; }
    public string? CandidateName { get; init; }
    public string? Email { get; init; }
    public string? SubmittedAt { get; init; }
    public bool IsSurvey { get; init; }
    /// <summary>
    /// Prefix for every answer line; the default keeps its trailing space because the answer span
    /// follows with no separator added.
    /// </summary>
    public string AnswerLabel { get; init; } = "You answered: ";
    /// <summary>
    /// Required even for surveys, though only the quiz branch prints it.
    /// </summary>
    public required string Score { get; init; }
    public string? Percent { get; init; }
    /// <summary>
    /// Defaults to an empty array so Count is always readable; an empty list suppresses the whole
    /// answers section, and in survey mode its Count fills the Questions cell.
    /// </summary>
    public IReadOnlyList<AssessCandidateResultReviewItem> Review { get; init; }
        = Array.Empty<AssessCandidateResultReviewItem>();
}

public static class AssessCandidateResultPdfBuilder
{
    /// <summary>
    /// Generates the whole PDF in memory; BuildDocument returns the unrendered document for callers
    /// that need it.
    /// </summary>
    public static byte[] Build(AssessCandidateResultModel model)
    {
        return BuildDocument(model).GeneratePdf();
    }

    public static IDocument BuildDocument(AssessCandidateResultModel model)
    {
        // Called before composing, since the default text style below names the Sora family.
        PrintFonts.Register();

        var primary = PrintTheme.DefaultPrimary;
        var brand = new PrintBrand { SchoolName = model.OrganisationName };
        // A new value on every call, handed only to the header composer.
        var seed = Guid.NewGuid();

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(28);
                // Overrides just the left side of the 28-point margin set on the line above.
                page.MarginLeft(40);
                page.DefaultTextStyle(x =>
                    x.FontFamily("Sora").FontSize(10));

                page.Content().Column(column =>
                {
                    column.Item().Element(c =>
                        PrintLayout.ComposeHeader(
                            c,
                            brand,
                            primary,
                            model.IsSurvey ? "Response" : "Result",
                            seed));

                    column.Item().PaddingTop(8).Text(model.SittingTitle)
                        .FontSize(15).Bold();

                    // The first two cells change meaning by mode: a survey shows Name and Email, a
                    // quiz shows Candidate and hand-in time. A null or whitespace name becomes
                    // "Not given", while a null SubmittedAt in quiz mode gives an empty cell.
                    var items = new List<InfoItem>
                    {
                        new(
                            model.IsSurvey ? "Name" : "Candidate",
                            string.IsNullOrWhiteSpace(model.CandidateName)
                                ? "Not given"
                                : model.CandidateName),
                        new(
                            model.IsSurvey ? "Email" : "Handed in",
                            model.IsSurvey
                                ? model.Email ?? "Not given"
                                : model.SubmittedAt ?? ""),
                    };

                    if (model.IsSurvey)
                    {
                        items.Add(
                            new InfoItem(
                                "Submitted",
                                model.SubmittedAt ?? ""));
                        // With three review items this cell reads "3"; it counts review entries,
                        // not answered ones.
                        items.Add(
                            new InfoItem(
                                "Questions",
                                model.Review.Count.ToString()));
                    }
                    else
                    {
                        items.Add(new InfoItem("Score", model.Score));
                        // A null Percent prints as an empty cell rather than hiding the row.
                        items.Add(new InfoItem("Percent", model.Percent ?? ""));
                    }

                    // Both modes build exactly four cells, so the two-column grid fills two rows.
                    column.Item().PaddingTop(12).Element(c =>
                        PrintLayout.InfoGrid(c, 2, items));

                    if (model.Review.Count > 0)
                    {
                        column.Item().PaddingTop(16).Element(c =>
                            PrintLayout.SectionHeading(
                                c,
                                model.IsSurvey
                                    ? "Answers"
                                    : "Answers and marks",
                                primary));

                        // One block per review item, in list order.
                        foreach (var item in model.Review)
                        {
                            // EnsureSpace moves a question with its answer lines to the next page
                            // when little room is left, and lets one taller than a page split.
                            column.Item().PaddingTop(8).EnsureSpace().Column(q =>
                            {
                                q.Item().Row(row =>
                                {
                                    row.RelativeItem().Text(
                                            $"{item.Number}. {item.Text}")
                                        .SemiBold();
                                    row.AutoItem().Text(item.Marks)
                                        .FontSize(9)
                                        .FontColor(Colors.Grey.Darken1);
                                });

                                // A null or whitespace answer prints as "No answer", so every
                                // question shows an answer line.
                                q.Item().PaddingLeft(10).Text(t =>
                                {
                                    t.Span(model.AnswerLabel)
                                        .FontColor(Colors.Grey.Darken1);
                                    t.Span(
                                        string.IsNullOrWhiteSpace(
                                                item.YourAnswer)
                                            ? "No answer"
                                            : item.YourAnswer);
                                });

                                // Omitted when blank, so surveys that leave CorrectAnswer null
                                // show only the answer line.
                                if (!string.IsNullOrWhiteSpace(
                                        item.CorrectAnswer))
                                {
                                    q.Item().PaddingLeft(10).Text(t =>
                                    {
                                        t.Span("Correct answer: ")
                                            .FontColor(Colors.Grey.Darken1);
                                        t.Span(item.CorrectAnswer);
                                    });
                                }

                                // Rendered smaller, greyed and italic to set it apart from the
                                // answer lines above.
                                if (!string.IsNullOrWhiteSpace(
                                        item.Explanation))
                                {
                                    q.Item().PaddingLeft(10).Text(
                                            item.Explanation)
                                        .FontSize(8.5f)
                                        .FontColor(Colors.Grey.Darken1)
                                        .Italic();
                                }
                            });
                        }
                    }
                });

                // The timestamp is read in UTC as the footer is composed and formatted as day,
                // short month, year and 24-hour time.
                page.Footer().PaddingTop(8).Element(c =>
                    PrintLayout.Footer(
                        c,
                        "Renvovex Assess",
                        $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}"));
            });
        });
    }
}
