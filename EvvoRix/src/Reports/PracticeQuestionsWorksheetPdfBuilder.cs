/*
 * Turns a practice question set into an A4 worksheet PDF with QuestPDF. Build only renders the
 * document that BuildDocument describes into bytes. BuildDocument registers the embedded fonts and
 * resolves the brand colour and motto. It then stacks a header, a question count, name/class/date
 * blanks, instructions and the questions, and adds a footer. When every question is multiple
 * choice, the questions are split across two columns; otherwise each one takes the full width.
 * ComposeQuestion draws one question for both layouts.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

public static class PracticeQuestionsWorksheetPdfBuilder
{
    public static byte[] Build(PracticeQuestionsSetModel model) =>
        BuildDocument(model).GeneratePdf();

    public static IDocument BuildDocument(PracticeQuestionsSetModel model)
    {
        // Fonts must be registered before generation so that the Sora family in the default text
        // style resolves; later calls do nothing more, because registration runs once.
        PrintFonts.Register();
        var primary = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);
        var motto = string.IsNullOrWhiteSpace(model.SchoolMotto) ? "Education is key" : model.SchoolMotto;
        // A new Guid on each call, so two builds of the same model pass different seeds to the
        // header.
        var referenceSeed = Guid.NewGuid();

        // The Count check matters because All returns true on an empty list. An empty set
        // therefore gets the stacked layout and the general instructions. Type is matched as an
        // exact, case-sensitive string.
        var allMultipleChoice = model.Questions.Count > 0 &&
                                model.Questions.All(q => q.Type == "MultipleChoice");

        var brand = new PrintBrand
        {
            SchoolName = model.SchoolName,
            Motto = motto,
            Address = model.SchoolAddress,
            Phone = model.SchoolPhone,
            Email = model.SchoolEmail,
            Logo = model.SchoolLogo
        };

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                // Margin sets all four sides and MarginLeft then overrides only the left one, so
                // swapping these two calls would lose the wider left margin.
                page.Margin(28);
                page.MarginLeft(40);
                page.DefaultTextStyle(x => x.FontFamily(PrintFonts.Sora).FontSize(10));

                page.Content().Column(column =>
                {
                    column.Item().Element(c => PrintLayout.ComposeHeader(
                        c, brand, primary, "Practice Worksheet", referenceSeed));

                    column.Item().PaddingTop(4).Text($"{model.Questions.Count} question(s)")
                        .FontSize(9).FontColor(Colors.Grey.Darken1);

                    column.Item().PaddingTop(6).Row(row =>
                    {
                        row.RelativeItem().Text("Name: _______________________________").FontSize(9.5f);
                        row.RelativeItem().Text("Class: _____________    Date: _____________").FontSize(9.5f);
                    });

                    column.Item().PaddingTop(10).Element(c => ComposeInstructions(c, allMultipleChoice, primary));

                    // The same flag picks the instruction text, so the layout and the wording
                    // always agree.
                    if (allMultipleChoice)
                    {
                        column.Item().PaddingTop(16).Element(c =>
                            ComposeTwoColumnQuestions(c, model.Questions, primary));
                    }
                    else
                    {
                        // Each question is its own column item, with a 16-point gap above it.
                        foreach (var question in model.Questions)
                            column.Item().PaddingTop(16).Element(c => ComposeQuestion(c, question, primary));
                    }
                });

                page.Footer().PaddingTop(8).Element(c =>
                    PrintLayout.Footer(c, "Renvovex Practice Question Bank", $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}"));
            });
        });
    }

    private static void ComposeInstructions(IContainer container, bool allMultipleChoice, Color primary)
    {
        var text = allMultipleChoice
            ? "Answer ALL questions. For each question, circle the letter (A, B, C or D) of the correct answer."
            : "Answer ALL questions. Write your answers clearly in the spaces provided.";

        container.Background(Colors.Grey.Lighten4)
            .BorderLeft(3)
            .BorderColor(primary)
            .Padding(8)
            .Row(row =>
            {
                row.ConstantItem(90).Text("INSTRUCTIONS").FontSize(8.5f).Bold().LetterSpacing(0.02f)
                    .FontColor(Colors.Grey.Darken2);
                row.RelativeItem().Text(text).FontSize(9.5f);
            });
    }

    private static void ComposeTwoColumnQuestions(
        IContainer container,
        IReadOnlyList<PracticeQuestionsSetRow> questions,
        Color primary)
    {
        // Rounds up so the left column takes the odd question: 5 questions give (5+1)/2 = 3 on the
        // left and 2 on the right; 1 question gives 1 left and 0 right.
        var independentColumns = (questions.Count + 1) / 2;
        var left = questions.Take(independentColumns).ToList();
        var right = questions.Skip(independentColumns).ToList();

        container.Row(row =>
        {
            row.RelativeItem().PaddingRight(10).Column(col =>
            {
                foreach (var question in left)
                    col.Item().PaddingBottom(14).Element(c => ComposeQuestion(c, question, primary));
            });

            row.RelativeItem().PaddingLeft(10).Column(col =>
            {
                foreach (var question in right)
                    col.Item().PaddingBottom(14).Element(c => ComposeQuestion(c, question, primary));
            });
        });
    }

    private static void ComposeQuestion(IContainer container, PracticeQuestionsSetRow question, Color primary)
    {
        container.Column(column =>
        {
            column.Item().Row(row =>
            {
                // The 24-point number column matches the PaddingLeft(24) used below, so options
                // and answer lines line up under the question text.
                row.ConstantItem(24).Text($"{question.Number}.").FontSize(10.5f).Bold().FontColor(primary);
                row.RelativeItem().Text(question.QuestionText).FontSize(10.5f);
            });

            // Options are drawn only when the type is MultipleChoice and the list is non-null and
            // non-empty. Any type not matched here shows just the numbered question text.
            if (question.Type == "MultipleChoice" && question.Options is { Count: > 0 })
            {
                column.Item().PaddingLeft(24).PaddingTop(6).Column(options =>
                {
                    for (var i = 0; i < question.Options.Count; i++)
                    {
                        // The letter comes from the index offset from 'A', so index 0 gives A and
                        // index 2 gives C.
                        var letter = (char)('A' + i);
                        options.Item().PaddingBottom(3)
                            .Text($"{letter})  {question.Options[i]}")
                            .FontSize(10);
                    }
                });
            }
            else if (question.Type == "ShortAnswer")
            {
                column.Item().PaddingLeft(24).PaddingTop(10)
                    .LineHorizontal(0.75f)
                    .LineColor(Colors.Grey.Lighten1);
            }
            else if (question.Type == "Essay")
            {
                for (var i = 0; i < 4; i++)
                {
                    column.Item().PaddingLeft(24).PaddingTop(14)
                        .LineHorizontal(0.75f)
                        .LineColor(Colors.Grey.Lighten1);
                }
            }
        });
    }
}
