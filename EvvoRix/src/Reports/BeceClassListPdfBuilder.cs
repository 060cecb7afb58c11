/*
 * Turns a BeceClassListModel into an A4 PDF. BuildDocument resolves the colour, motto and
 * branding, then lays out a header, a summary line, the candidate table and a footer. Build
 * renders that document to bytes. ComposeTable writes one four-cell row per candidate in list
 * order, shading alternate rows.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

/// <summary>
/// Renders a single class's BECE candidate list — every student plus their
/// Admission No. and any IndexNumber already assigned — for cross-checking
/// against WAEC's registration portal. Any student whose IndexNumber is
/// still null renders as "Pending", so this doubles as a "what's still missing?"
/// audit document.
/// </summary>
public static class BeceClassListPdfBuilder
{
    /// <summary>
    /// Each call builds a fresh document, so the reference seed and the footer timestamp differ
    /// between two renders of the same model.
    /// </summary>
    public static byte[] Build(BeceClassListModel model) =>
        BuildDocument(model).GeneratePdf();

    public static IDocument BuildDocument(BeceClassListModel model)
    {
        PrintFonts.Register();

        // The model's colour string is parsed with DefaultPrimary passed as the fallback value.
        var primary  = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);
        // A null, empty or whitespace-only motto is replaced by the fixed default text.
        var motto    = string.IsNullOrWhiteSpace(model.SchoolMotto) ? "Education is key" : model.SchoolMotto;
        // A new Guid is made on every call and handed to the header, so it is never shared between
        // documents.
        var referenceSeed = Guid.NewGuid();
        var brand    = new PrintBrand
        {
            SchoolName = model.SchoolName,
            Motto      = motto,
            Address    = model.SchoolAddress,
            Phone      = model.SchoolPhone,
            Email      = model.SchoolEmail,
            Logo       = model.SchoolLogo
        };

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(28);
                // Setting MarginLeft after Margin overrides only the left side, giving 40 on the
                // left and 28 on the other three sides.
                page.MarginLeft(40);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10));

                page.Content().Column(column =>
                {
                    column.Item().Element(c => PrintLayout.ComposeHeader(
                        c, brand, primary, $"BECE Candidate List - {model.ClassName}", referenceSeed));

                    // The count comes straight from Candidates, so an empty list prints "0
                    // candidate(s)" and the table shows only its header row.
                    column.Item().PaddingTop(4).Text($"{model.AcademicYearName}  •  {model.Candidates.Count} candidate(s)")
                        .FontSize(9).FontColor(Colors.Grey.Darken1);

                    column.Item().PaddingTop(14).Element(c => ComposeTable(c, model, primary));
                });

                // The timestamp is taken in UTC when the document is composed, not in local time.
                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c, "For cross-checking against WAEC's registration portal.",
                    $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}"));
            });
        });
    }

    private static void ComposeTable(IContainer container, BeceClassListModel model, Color primary)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // The relative widths 2:4:3:2 split the row into 11 shares, so the name column
                // gets 4/11, about 36% of the width.
                columns.RelativeColumn(2);
                columns.RelativeColumn(4);
                columns.RelativeColumn(3);
                columns.RelativeColumn(2);
            });

            table.Header(header =>
            {
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Admission No.");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Name");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Index No.");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Status");
            });

            for (var i = 0; i < model.Candidates.Count; i++)
            {
                var row = model.Candidates[i];
                // Even indexes are white and odd ones light grey, so row 0 is white and row 1 is
                // grey.
                var background = i % 2 == 0 ? Colors.White : Colors.Grey.Lighten5;

                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(row.AdmissionNumber);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(row.StudentName);
                // Only a null index number becomes "Pending"; an empty string prints as a blank
                // cell.
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(row.IndexNumber ?? "Pending");
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(row.RegistrationStatus);
            }
        });
    }
}
