/*
 * Turns a results model into an A4 PDF with QuestPDF, laying out one of two reports depending on
 * IsSurvey. BuildDocument describes the whole page: a shared header, title lines and a summary
 * grid, then either the per-question survey summary followed by a card per response, or the marks
 * table followed by the per-question table. Summary and the Compose helpers each fill a container
 * handed to them by BuildDocument and read only the model they are given. Build renders that
 * description to PDF bytes in one step.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

/// <summary>
/// Builds the results report. A survey one leads with the response counts and
/// each question's answers condensed, because a survey's value is spread
/// across many answers rather than a mark, then lists every response. An
/// assessment one leads with the scores, then goes question by question.
/// </summary>
public static class AssessResultsPdfBuilder
{
    /// <summary>
    /// Renders the document from BuildDocument straight to bytes; BuildDocument stays public for
    /// callers that want the unrendered IDocument.
    /// </summary>
    public static byte[] Build(AssessResultsPdfModel model)
    {
        return BuildDocument(model).GeneratePdf();
    }

    public static IDocument BuildDocument(AssessResultsPdfModel model)
    {
        // Runs before the page sets Sora as the default font family, so the family is registered
        // before any text uses it.
        PrintFonts.Register();
        var primary = PrintTheme.DefaultPrimary;
        var brand = new PrintBrand { SchoolName = model.OrganisationName };
        // A fresh value is made on every call and passed to the header, so building the same model
        // twice hands the header different seeds.
        var seed = Guid.NewGuid();

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(28, Unit.Point);
                page.MarginLeft(40, Unit.Point);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10));

                page.Content().Column(column =>
                {
                    // The header label is the only header input that changes between the two
                    // report kinds.
                    column.Item().Element(c =>
                        PrintLayout.ComposeHeader(
                            c, brand, primary, model.IsSurvey ? "Survey responses" : "Results", seed));

                    column.Item().PaddingTop(8)
                        .Text(model.SittingTitle).Bold().FontSize(15);
                    column.Item().Text(model.FormTitle)
                        .FontSize(9).FontColor(Colors.Grey.Darken1);

                    // The column count matches the number of items Summary returns for each kind,
                    // 2 for a survey and 4 for an assessment, so each summary fills exactly one
                    // row of the grid.
                    column.Item().PaddingTop(12).Element(c =>
                        PrintLayout.InfoGrid(c, model.IsSurvey ? 2 : 4, Summary(model)));

                    if (model.IsSurvey)
                    {
                        column.Item().PaddingTop(16).Element(c =>
                            PrintLayout.SectionHeading(c, "Summary", primary));

                        foreach (var q in model.Questions)
                        {
                            // ShowEntire keeps a question's title, counts and breakdown lines
                            // together on one page rather than splitting them.
                            column.Item().PaddingTop(8).ShowEntire().Column(item =>
                            {
                                item.Item().Text($"{q.Number}. {q.Text}").SemiBold();
                                item.Item().Text($"{q.Answered} answered, {q.Skipped} skipped")
                                    .FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                                // Breakdown lines are printed as given, indented under the
                                // question, with no formatting of their own.
                                foreach (var line in q.Breakdown)
                                {
                                    item.Item().PaddingLeft(10).Text(line).FontSize(9.5f);
                                }
                            });
                        }

                        column.Item().PaddingTop(16).Element(c =>
                            PrintLayout.SectionHeading(c, "Every response", primary));

                        // With no responses the loop below does nothing, so this line is the only
                        // content under the heading.
                        if (model.Responses.Count == 0)
                        {
                            column.Item().PaddingTop(8)
                                .Text("No responses yet.").FontColor(Colors.Grey.Darken1);
                        }

                        for (var i = 0; i < model.Responses.Count; i++)
                        {
                            // The response is copied to a local so the lambda captures this
                            // iteration's response rather than the loop index.
                            var response = model.Responses[i];
                            // EnsureSpace moves a response card to the next page when little room
                            // is left, and lets a card taller than a whole page split across pages.
                            column.Item().PaddingTop(10).EnsureSpace().Element(c =>
                                ComposeResponse(c, response, model.Questions, primary));
                        }

                        // Say so plainly whenever the listing is cut short.
                        if (model.ResponsesShown is { } shown && shown < model.Submitted)
                        {
                            // For example, with ResponsesShown 50 and Submitted 120 this prints
                            // "Showing the first 50 of 120 responses."; when ResponsesShown is
                            // null or not below Submitted, no note appears.
                            column.Item().PaddingTop(8)
                                .Text($"Showing the first {shown} of {model.Submitted} responses.")
                                .FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                        }
                    }
                    else
                    {
                        column.Item().PaddingTop(16).Element(c =>
                            PrintLayout.SectionHeading(c, "Marks", primary));

                        column.Item().PaddingTop(6).Element(c => ComposeMarks(c, model, primary));

                        // The question table and its heading are skipped together when there are
                        // no questions, so an empty table never prints.
                        if (model.Questions.Count > 0)
                        {
                            column.Item().PaddingTop(16).Element(c =>
                                PrintLayout.SectionHeading(c, "Question by question", primary));

                            column.Item().PaddingTop(6).Element(c =>
                                ComposeQuestions(c, model, primary));
                        }
                    }
                });

                // The timestamp uses UTC, so it can differ from the reader's local clock.
                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c, "Renvovex Assess", $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}"));
            });
        });
    }

    /// <summary>
    /// Null statistics print "None yet" rather than an empty cell, so a sitting with nothing handed
    /// in still shows all four boxes.
    /// </summary>
    private static List<InfoItem> Summary(AssessResultsPdfModel m) =>
        m.IsSurvey
            ?
            [
                new InfoItem("Responses", m.Submitted.ToString()),
                new InfoItem("Still filling it in", m.InProgress.ToString())
            ]
            :
            [
                new InfoItem("Handed in", m.Submitted.ToString()),
                new InfoItem("Average", m.Average ?? "None yet"),
                new InfoItem("Highest", m.Highest ?? "None yet"),
                new InfoItem("Lowest", m.Lowest ?? "None yet")
            ];

    private static void ComposeMarks(
        IContainer container,
        AssessResultsPdfModel model,
        Color primary)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // The five relative widths add up to 12, so Candidate gets 3.5/12 of the table
                // width, about 29 percent.
                columns.RelativeColumn(3.5f);
                columns.RelativeColumn(2.5f);
                columns.RelativeColumn(2f);
                columns.RelativeColumn(1.5f);
                columns.RelativeColumn(2.5f);
            });

            table.Header(header =>
            {
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Candidate");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Contact");
                // The "0.#" format drops a zero fraction and keeps one decimal place, so 40 prints
                // as "40" and 12.5 as "12.5".
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary))
                    .AlignRight().Text($"Score (of {model.TotalMarks:0.#})");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary))
                    .AlignRight().Text("%");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Status");
            });

            for (var i = 0; i < model.Rows.Count; i++)
            {
                var row = model.Rows[i];
                // Even-indexed rows are white and odd ones light grey, so the first data row is
                // always white.
                var background = i % 2 == 0 ? Colors.White : Colors.Grey.Lighten5;
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(row.Name);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(row.Contact ?? "");
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).AlignRight().Text(row.Score);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).AlignRight().Text(row.Percent ?? "");
                // With no submitted value the cell shows only the status; otherwise the two are
                // joined with a comma and a space.
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(
                    row.Submitted is null ? row.Status : row.Status + ", " + row.Submitted);
            }
        });
    }

    private static void ComposeQuestions(
        IContainer container,
        AssessResultsPdfModel model,
        Color primary)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // The number column is a fixed 28 points, and the other five share what is left in
                // the ratio 5:2:3:1.5:1.5.
                columns.ConstantColumn(28);
                columns.RelativeColumn(5);
                columns.RelativeColumn(2);
                columns.RelativeColumn(3);
                columns.RelativeColumn(1.5f);
                columns.RelativeColumn(1.5f);
            });

            table.Header(header =>
            {
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("#");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Question");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary))
                    .AlignRight().Text("Marks earned");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Most picked wrong");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary))
                    .AlignRight().Text("Answered");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary))
                    .AlignRight().Text("Skipped");
            });

            for (var i = 0; i < model.Questions.Count; i++)
            {
                var q = model.Questions[i];
                var background = i % 2 == 0 ? Colors.White : Colors.Grey.Lighten5;
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(q.Number.ToString());
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(q.Text);
                // A null MarksEarned prints "Not marked yet" instead of a number.
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background))
                    .AlignRight().Text(q.MarksEarned ?? "Not marked yet");
                // Without a "most picked wrong" figure the cell stays a dash
                // rather than implying an answer key exists.
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background))
                    .Text(q.MostPickedWrong ?? "-");
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background))
                    .AlignRight().Text(q.Answered.ToString());
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background))
                    .AlignRight().Text(q.Skipped.ToString());
            }
        });
    }

    /// <summary>
    /// Draws one bordered card: a shaded strip with the respondent and optional submission time,
    /// then one section per question.
    /// </summary>
    private static void ComposeResponse(
        IContainer container,
        AssessResultsPdfResponse response,
        IReadOnlyList<AssessResultsPdfQuestion> questions,
        Color primary)
    {
        container.Border(1).BorderColor(Colors.Grey.Lighten2).Column(column =>
        {
            column.Item().Background(Colors.Grey.Lighten4).Padding(6).Row(row =>
            {
                // The name takes the remaining width and the submission time sizes to its text,
                // which pushes the time to the right edge.
                row.RelativeItem().Text(response.Who).SemiBold();
                if (response.Submitted is not null)
                    row.AutoItem().Text(response.Submitted).FontSize(8.5f).FontColor(Colors.Grey.Darken1);
            });

            // The card loops over the questions, not the answers, so every question appears even
            // when the response holds fewer answers.
            for (var i = 0; i < questions.Count; i++)
            {
                // Answers line up with questions by position; an answer list shorter than the
                // question list gives null for the missing ones, and any extra answers are never
                // printed.
                var answer = i < response.Answers.Count ? response.Answers[i] : null;
                column.Item().BorderTop(1).BorderColor(Colors.Grey.Lighten3).Padding(6).Column(item =>
                {
                    item.Item().Text($"{questions[i].Number}. {questions[i].Text}")
                        .FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                    // Null, empty and whitespace-only answers all print "No answer" in medium
                    // grey, while real answers print in black.
                    item.Item().PaddingTop(1)
                        .Text(string.IsNullOrWhiteSpace(answer) ? "No answer" : answer)
                        .FontColor(string.IsNullOrWhiteSpace(answer) ? Colors.Grey.Medium : Colors.Black);
                });
            }
        });
    }
}
