/*
 * Turns a BECE registration slip model into an A4 QuestPDF document with a branded header, an
 * index-number card, a candidate grid, a subjects table and a footer. Build renders that document
 * straight to PDF bytes, while BuildDocument returns it unrendered. BuildDocument works out the
 * color, motto, seed and brand once and passes them to the private compose helpers as arguments,
 * so the helpers share no state.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

/// <summary>
/// Generates the BECE Registration Slip PDF using shared print components.
/// </summary>
public static class BeceRegistrationSlipPdfBuilder
{
    public static byte[] Build(BeceRegistrationSlipModel model)
    {
        var document = BuildDocument(model);
        // GeneratePdf does the actual rendering here; BuildDocument only describes the layout.
        return document.GeneratePdf();
    }

    public static IDocument BuildDocument(BeceRegistrationSlipModel model)
    {
        PrintFonts.Register();
        // Parsed once and handed to every section, so the header, index card, headings and table
        // header all use the same color.
        var primary = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);
        var motto = string.IsNullOrWhiteSpace(model.SchoolMotto)
            ? "Education is key"
            : model.SchoolMotto;
        // A new Guid is made on every call, so two builds of the same model give the header
        // different seeds.
        var referenceSeed = Guid.NewGuid();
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
                page.Margin(28);
                // Margin sets all four sides to 28, and this later call widens only the left side
                // to 40.
                page.MarginLeft(40);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10.5f));

                page.Content().Column(column =>
                {
                    column.Item().Element(c =>
                        PrintLayout.ComposeHeader(c, brand, primary, "BECE Registration Slip", referenceSeed));

                    column.Item().PaddingTop(18).Element(c => ComposeIndexNumber(c, model, primary));
                    column.Item().PaddingTop(18).Element(c =>
                        PrintLayout.SectionHeading(c, "Candidate Information", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeCandidateInfo(c, model));
                    column.Item().PaddingTop(14).Element(c =>
                        PrintLayout.SectionHeading(c, "Registered Subjects", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeSubjects(c, model, primary));
                });

                // A blank or whitespace-only certificate number prints the pending label. The
                // timestamp is taken in UTC at build time and shows day, short month, year, hours
                // and minutes.
                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c,
                    string.IsNullOrWhiteSpace(model.CertificateNumber)
                        ? "SLIP NO. PENDING APPROVAL"
                        : $"SLIP NO. {model.CertificateNumber}",
                    $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}"));
            });
        });
    }

    private static void ComposeIndexNumber(IContainer container, BeceRegistrationSlipModel model, Color primary)
    {
        // A missing or whitespace-only index number shows "Pending" instead of an empty card.
        container.Element(c => PrintLayout.StatCard(
            c, "WAEC Index Number",
            string.IsNullOrWhiteSpace(model.IndexNumber) ? "Pending" : model.IndexNumber,
            primary));
    }

    private static void ComposeCandidateInfo(IContainer container, BeceRegistrationSlipModel model)
    {
        // Only ClassName falls back to a dash, and the other values go to the grid as given.
        // Examination is always BECE.
        container.Element(c => PrintLayout.InfoGrid(c, 3,
        [
            new InfoItem("Name", model.StudentName),
            new InfoItem("Admission No.", model.AdmissionNumber),
            new InfoItem("Class", model.ClassName ?? "-"),
            new InfoItem("Academic Year", model.AcademicYearName),
            new InfoItem("Examination", "BECE"),
        ]));
    }

    private static void ComposeSubjects(IContainer container, BeceRegistrationSlipModel model, Color primary)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // Widths split 2:3, so Category takes two fifths of the table width and Subjects
                // takes three fifths.
                columns.RelativeColumn(2);
                columns.RelativeColumn(3);
            });

            table.Header(header =>
            {
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Category");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Subjects");
            });

            table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Text("Core");
            // An empty list prints "None registered". Otherwise the names are joined with a comma
            // and a space, so English and Science become "English, Science".
            table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Text(
                model.CoreSubjects.Count > 0 ? string.Join(", ", model.CoreSubjects) : "None registered");

            table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.Grey.Lighten5)).Text("Elective");
            table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.Grey.Lighten5)).Text(
                model.ElectiveSubjects.Count > 0 ? string.Join(", ", model.ElectiveSubjects) : "None registered");
        });
    }
}
