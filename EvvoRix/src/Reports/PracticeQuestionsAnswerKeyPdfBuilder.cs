/*
 * Renders a marking scheme for a set of practice questions as an A4 PDF using QuestPDF. Build
 * turns the document from BuildDocument into bytes; BuildDocument prepares branding, then lays out
 * a header, a teacher-only banner, a question count and an answer per question. When every
 * question is multiple choice, ComposeTwoColumnAnswers splits the answers across two columns;
 * otherwise they stack in one. ComposeAnswer renders each answer by question type, with
 * placeholder text wherever an answer or guide is missing.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

public static class PracticeQuestionsAnswerKeyPdfBuilder
{
    /// <summary>
    /// Each call rebuilds the document, so the header seed and footer timestamp differ between
    /// calls even for the same model.
    /// </summary>
    public static byte[] Build(PracticeQuestionsSetModel model)
    {
        return BuildDocument(model).GeneratePdf();
    }

    public static IDocument BuildDocument(PracticeQuestionsSetModel model)
    {
        PrintFonts.Register();

        var primary = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);

        // Null, empty or whitespace-only mottos fall back to a fixed motto, so the header always
        // receives one.
        var motto = string.IsNullOrWhiteSpace(model.SchoolMotto) ? "Education is key" : model.SchoolMotto;
        // A new Guid is made on every build and passed only to the header.
        var referenceSeed = Guid.NewGuid();

        // The Count check is needed because All returns true for an empty list; an empty set
        // therefore takes the single-column path, which adds no answers.
        var allMultipleChoice = model.Questions.Count > 0
            && model.Questions.All(q => q.Type == "MultipleChoice");

        var brand = new PrintBrand
        {
            SchoolName = model.SchoolName,
            Motto = motto,
            Address = model.SchoolAddress,
            Phone = model.SchoolPhone,
            Email = model.SchoolEmail,
            Logo = model.SchoolLogo,
        };

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(28f, Unit.Point);
                // Replaces only the left side of the 28-point margin set just before, giving a
                // 40-point left edge.
                page.MarginLeft(40f, Unit.Point);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10f));

                page.Content().Column(column =>
                {
                    column.Item().Element(c => PrintLayout.ComposeHeader(
                        c, brand, primary, "Marking Scheme", referenceSeed));

                    column.Item().PaddingTop(8f).Background(Colors.Amber.Lighten4).Padding(6f)
                        .Text("FOR TEACHER USE ONLY - not for distribution to students")
                        .FontSize(8.5f).Bold().FontColor(Colors.Amber.Darken3);

                    column.Item().PaddingTop(4f).Text(
                        $"{model.Questions.Count} question(s)").FontSize(9f).FontColor(Colors.Grey.Darken1);

                    // Both paths render each question through ComposeAnswer and differ only in
                    // layout and spacing.
                    if (allMultipleChoice)
                    {
                        column.Item().PaddingTop(14f).Element(c => ComposeTwoColumnAnswers(
                            c, model.Questions, primary));
                    }
                    else
                    {
                        column.Item().PaddingTop(14f).Column(col =>
                        {
                            foreach (var question in model.Questions)
                            {
                                col.Item().PaddingBottom(12f).Element(c => ComposeAnswer(c, question, primary));
                            }
                        });
                    }
                });

                // The footer timestamp is UTC at build time, not the time the questions were
                // written.
                page.Footer().PaddingTop(8f).Element(c => PrintLayout.Footer(
                    c, "Renvovex Practice Question Bank", $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}"));
            });
        });
    }

    private static void ComposeTwoColumnAnswers(
        IContainer container,
        IReadOnlyList<PracticeQuestionsSetRow> questions,
        Color primary)
    {
        // Rounds up so the left column takes the odd item: 5 questions give half = 3, so the first
        // three in list order go left and the last two right; 1 question leaves the right column
        // empty.
        var half = (questions.Count + 1) / 2;
        var left = questions.Take(half).ToList();
        var right = questions.Skip(half).ToList();

        container.Row(row =>
        {
            row.RelativeItem().PaddingRight(10f).Column(col =>
            {
                foreach (var question in left)
                {
                    col.Item().PaddingBottom(10f).Element(c => ComposeAnswer(c, question, primary));
                }
            });

            row.RelativeItem().PaddingLeft(10f).Column(col =>
            {
                foreach (var question in right)
                {
                    col.Item().PaddingBottom(10f).Element(c => ComposeAnswer(c, question, primary));
                }
            });
        });
    }

    private static void ComposeAnswer(
        IContainer container,
        PracticeQuestionsSetRow question,
        Color primary)
    {
        container.Row(row =>
        {
            // The number sits in a fixed 24-point cell, so answer text lines up whatever the
            // number's width.
            row.ConstantItem(24f).Text($"{question.Number}.")
                .FontSize(10.5f).Bold().FontColor(primary);

            row.RelativeItem().Column(column =>
            {
                // A MultipleChoice question with null or no options skips this branch, matches
                // none below, and shows only its number.
                if (question.Type == "MultipleChoice" && question.Options is { Count: > 0 })
                {
                    // IndexOf needs an exact string match and takes the first duplicate: options
                    // ["4","5","6"] with answer "6" give index 2, letter 'C'. A missing or
                    // unmatched answer gives -1, printed as "?".
                    var correctIndex = question.CorrectAnswer is null
                        ? -1
                        : question.Options.ToList().IndexOf(question.CorrectAnswer);
                    var letter = correctIndex >= 0 ? ((char)('A' + correctIndex)).ToString() : "?";

                    column.Item().Text(text =>
                    {
                        text.Span(letter + ")  ").Bold().FontColor(primary);
                        text.Span(question.CorrectAnswer ?? "(no correct answer set)")
                            .FontSize(10.5f);
                    });
                    // Returning ends only this column lambda, so the later type checks are
                    // skipped.
                    return;
                }

                if (question.Type == "ShortAnswer")
                {
                    column.Item().Text(text =>
                    {
                        text.Span("Answer: ").Bold().FontColor(primary);
                        text.Span(question.CorrectAnswer ?? "(no answer set)")
                            .FontSize(10.5f);
                    });
                    return;
                }

                // Essays repeat the question text above the guide; any unrecognised type falls
                // through all branches and shows only its number.
                if (question.Type == "Essay")
                {
                    column.Item().Text(question.QuestionText)
                        .FontSize(9f).Italic().FontColor(Colors.Grey.Darken1);
                    column.Item().PaddingTop(2f).Text(text =>
                    {
                        text.Span("Marking guide: ").Bold().FontColor(primary);
                        text.Span(question.MarkingGuide ?? "(no marking guide set)")
                            .FontSize(10.5f);
                    });
                }
            });
        });
    }
}
