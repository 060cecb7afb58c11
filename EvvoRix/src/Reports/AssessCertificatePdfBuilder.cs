/*
 * Lays out a one-page landscape A4 certificate from an AssessCertificateModel and returns it
 * either as a QuestPDF document or as rendered PDF bytes. The model's strings are printed as
 * given, with no formatting done here. The accent colour drives the frame, the organisation name
 * and the title. Optional parts (logo, score, verification link) are left out when their values
 * are missing or blank.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

// Renders the achievement (certificate) PDF: a calm landscape sheet framed in
// the tenant's accent colour, with the logo, the candidate's name and a
// verification link.
public static class AssessCertificatePdfBuilder
{
    /// <summary>
    /// Renders the composed document straight to a PDF byte array. BuildDocument is for callers
    /// that need the document object instead.
    /// </summary>
    public static byte[] Build(AssessCertificateModel model) => BuildDocument(model).GeneratePdf();

    public static IDocument BuildDocument(AssessCertificateModel model)
    {
        // Registration comes before composing, because the page style below names the Sora family.
        PrintFonts.Register();

        // Only the length is checked: "#1a2b3c" is used, while "1a2b3c" (6 characters) or a null
        // colour falls back to the theme default.
        var primary = model.AccentColor != null && model.AccentColor.Length == 7
            ? Color.FromHex(model.AccentColor)
            : PrintTheme.DefaultPrimary;

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4.Landscape());
                page.Margin(28, Unit.Point);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(11));

                // Two nested frames: a 3pt outer border, a 6pt gap, then a 1pt inner border with
                // 24pt of padding before the text. Both borders use the accent colour.
                page.Content().Border(3, Unit.Point).BorderColor(primary).Padding(6, Unit.Point)
                    .Border(1, Unit.Point).BorderColor(primary).Padding(24, Unit.Point).Column(column =>
                    {
                        column.Spacing(6, Unit.Point);

                        // Logo + organisation
                        column.Item().AlignCenter().Column(header =>
                        {
                            // The logo row is added only when there are image bytes, so an empty
                            // array is treated the same as null.
                            if (model.Logo is { Length: > 0 })
                                header.Item().AlignCenter().Height(46, Unit.Point)
                                    .Image(model.Logo).FitArea();

                            header.Item().PaddingTop(4, Unit.Point).AlignCenter()
                                .Text(model.OrganisationName.ToUpperInvariant())
                                .FontSize(12).Bold().FontColor(primary).LetterSpacing(0.08f);
                        });

                        column.Item().PaddingTop(18, Unit.Point).AlignCenter()
                            .Text("Certificate of Achievement")
                            .FontSize(30).Bold().FontColor(primary);

                        column.Item().AlignCenter()
                            .Text("This is to certify that")
                            .FontSize(12).FontColor(Colors.Grey.Darken1);

                        column.Item().PaddingVertical(6, Unit.Point).AlignCenter()
                            .Text(model.CandidateName)
                            .FontSize(26).SemiBold();

                        column.Item().AlignCenter().LineHorizontal(1, Unit.Point).LineColor(Colors.Grey.Lighten1);

                        // The score clause is added only for a non-blank Percent. For example,
                        // "85%" gives "...passed Algebra with a score of 85%." and a blank value
                        // gives "...passed Algebra."
                        column.Item().PaddingTop(6, Unit.Point).AlignCenter().Text(t =>
                        {
                            t.AlignCenter();
                            t.Span("has successfully passed ").FontColor(Colors.Grey.Darken1);
                            t.Span(model.SittingTitle).SemiBold();
                            if (!string.IsNullOrWhiteSpace(model.Percent))
                            {
                                t.Span(" with a score of ").FontColor(Colors.Grey.Darken1);
                                t.Span(model.Percent!).SemiBold();
                            }
                            t.Span(".").FontColor(Colors.Grey.Darken1);
                        });

                        // Two equal relative columns place the date on the left and the reference
                        // on the right, each above its small grey caption.
                        column.Item().PaddingTop(30, Unit.Point).Row(row =>
                        {
                            row.RelativeItem().Column(c =>
                            {
                                c.Item().Text(model.Date).SemiBold();
                                c.Item().Text("Date").FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                            });
                            row.RelativeItem().AlignRight().Column(c =>
                            {
                                c.Item().AlignRight().Text(model.Reference).SemiBold();
                                c.Item().AlignRight().Text("Reference").FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                            });
                        });
                    });

                page.Footer().AlignCenter().Column(f =>
                {
                    // The URL serves as both the visible text and the link target. The line is
                    // skipped when the URL is blank, leaving only the issuer line.
                    if (!string.IsNullOrWhiteSpace(model.VerifyUrl))
                        f.Item().AlignCenter().Text(t =>
                        {
                            t.Span("Verify this certificate at ").FontSize(8f).FontColor(Colors.Grey.Darken1);
                            t.Hyperlink(model.VerifyUrl!, model.VerifyUrl!).FontSize(8f).FontColor(Colors.Grey.Darken2);
                        });

                    f.Item().AlignCenter().Text("Issued with Renvovex Assess")
                        .FontSize(8f).FontColor(Colors.Grey.Darken1);
                });
            });
        });
    }
}
