/*
 * Builds a one-page-template A4 PDF statement of a student's bills and payments with QuestPDF.
 * BuildDocument resolves the theme colour, motto and school branding once, then composes a header,
 * student details, a three-card billing summary, a bills table and an optional payments table. A
 * rotated requested-by label sits in the page foreground, and a footer carries a UTC generation
 * timestamp. Build is a thin wrapper that renders the composed document to bytes. The private
 * helpers each fill one container and share only the model and the primary colour passed down to
 * them.
 */
using EvvoRix.Reports;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Colors = QuestPDF.Helpers.Colors;

namespace EvvoRix.Reports;

public static class StudentBillsPdfBuilder
{
    /// <summary>
    /// Each call creates a fresh reference GUID and timestamp, so two builds of the same model do
    /// not produce identical bytes.
    /// </summary>
    public static byte[] Build(StudentBillsModel model) => BuildDocument(model).GeneratePdf();

    /// <summary>
    /// Returns the unrendered document, so a caller can render it to a PDF or use it in other ways
    /// instead of getting bytes from Build.
    /// </summary>
    public static IDocument BuildDocument(StudentBillsModel model)
    {
        // The default primary colour is passed as the fallback for when the model's colour string
        // cannot be used.
        var primary = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);
        _ = PrintTheme.ParseColor(model.SecondaryColor, PrintTheme.DefaultSecondary);
        // A null, empty or whitespace-only motto is replaced by the fixed text, so the header
        // always has a motto line.
        var motto = string.IsNullOrWhiteSpace(model.SchoolMotto)
            ? "Education is key"
            : model.SchoolMotto;
        // Generated once per document and handed to the header, so every page built from this call
        // shares the same value.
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
                // Margin sets all four sides to 28 and MarginLeft then widens only the left to 40;
                // reversing these two calls would reset the left margin to 28.
                page.Margin(28);
                page.MarginLeft(40);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10.5f));
                // The foreground layer is drawn over the content on every page, so the label
                // appears on each page without taking space from the main column.
                page.Foreground().Element(c => ComposeRequestedByTag(c, model));

                page.Content().Column(column =>
                {
                    column.Item().Element(c =>
                        PrintLayout.ComposeHeader(
                            c, brand, primary, "Student Bills Statement", referenceSeed));
                    column.Item().PaddingTop(14).Element(c =>
                        PrintLayout.SectionHeading(c, "Student Information", primary));
                    column.Item().PaddingTop(8).Element(c =>
                        ComposeStudentInfo(c, model, primary));
                    column.Item().PaddingTop(14).Element(c =>
                        PrintLayout.SectionHeading(c, "Billing Summary", primary));
                    column.Item().PaddingTop(8).Element(c =>
                        ComposeSummary(c, model, primary));
                    column.Item().PaddingTop(14).Element(c =>
                        PrintLayout.SectionHeading(c, "Bills History", primary));
                    column.Item().PaddingTop(8).Element(c =>
                        ComposeBillsTable(c, model, primary));

                    // Payments are optional: with no payments, both the heading and the table are
                    // left out, whereas an empty bills list still gets its section with a
                    // placeholder message.
                    if (model.Payments.Count > 0)
                    {
                        column.Item().PaddingTop(14).Element(c =>
                            PrintLayout.SectionHeading(c, "Payment History", primary));
                        column.Item().PaddingTop(8).Element(c =>
                            ComposePaymentsTable(c, model, primary));
                    }
                });

                // The timestamp uses UTC and a day, abbreviated-month, year and 24-hour time
                // pattern.
                page.Footer().PaddingTop(8).Element(c =>
                    PrintLayout.Footer(
                        c, $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}", "End of Statement"));
            });
        });
    }

    /// <summary>
    /// The info grid takes all remaining width, followed by a fixed 14-point gap and a fixed
    /// 90-by-90 photo box. The photo box receives the student's initials along with the photo.
    /// </summary>
    private static void ComposeStudentInfo(IContainer container, StudentBillsModel model, Color primary)
    {
        container.Row(row =>
        {
            row.RelativeItem(3).Element(c =>
                PrintLayout.InfoGrid(c, 4,
                [
                    new InfoItem("Name", model.StudentName),
                    new InfoItem("Admission No.", model.AdmissionNumber),
                    new InfoItem("Gender", model.Gender),
                    new InfoItem("Class", model.ClassName),
                ]));
            row.ConstantItem(14);
            row.ConstantItem(90).Height(90).Element(photo =>
                PrintLayout.PhotoBox(
                    photo, model.StudentPhoto, PrintTheme.GetInitials(model.StudentName), primary));
        });
    }

    /// <summary>
    /// Three equal-width cards separated by 10 points; paid and outstanding use fixed green and
    /// red, and only the billed card follows the school's primary colour.
    /// </summary>
    private static void ComposeSummary(IContainer container, StudentBillsModel model, Color primary)
    {
        container.Row(row =>
        {
            row.Spacing(10);
            row.RelativeItem().Element(c =>
                PrintLayout.StatCard(c, "Total Billed", FormatMoney(model.TotalBilled), primary));
            row.RelativeItem().Element(c =>
                PrintLayout.StatCard(c, "Total Paid", FormatMoney(model.TotalPaid), Colors.Green.Darken2));
            row.RelativeItem().Element(c =>
                PrintLayout.StatCard(c, "Outstanding Balance", FormatMoney(model.TotalOutstanding), Colors.Red.Darken2));
        });
    }

    /// <summary>
    /// With no bills, a bordered grey message is drawn and the method returns before any table is
    /// created.
    /// </summary>
    private static void ComposeBillsTable(IContainer container, StudentBillsModel model, Color primary)
    {
        if (model.Bills.Count == 0)
        {
            container.Border(1).BorderColor(Colors.Grey.Lighten2)
                .Padding(16)
                .AlignCenter()
                .Text("No bills found for this student.")
                .FontColor(Colors.Grey.Darken1);
            return;
        }

        container.Table(table =>
        {
            // The relative weights sum to 10, so description and term/year each get 20% of the
            // width, bill number and status 15%, and the three money columns 10% each.
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn(1.5f);
                columns.RelativeColumn(2f);
                columns.RelativeColumn(2f);
                columns.RelativeColumn(1f);
                columns.RelativeColumn(1f);
                columns.RelativeColumn(1f);
                columns.RelativeColumn(1.5f);
            });

            table.Header(header =>
            {
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Bill #");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Description");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Term/Year");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignRight().Text("Amount (GHS)");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignRight().Text("Paid (GHS)");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignRight().Text("Balance (GHS)");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignCenter().Text("Status");
            });

            // Cells fill the table left to right, so each bill must add exactly seven cells in the
            // same order as the header; otherwise later values shift into the wrong columns.
            foreach (var bill in model.Bills)
            {
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Text(bill.BillNumber);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Text(bill.FeeCategoryName);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Text($"{bill.TermName} / {bill.AcademicYearName}");
                // N2 gives two decimals with grouping from the current culture; the currency
                // appears only in the header, not in each cell.
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).AlignRight().Text($"{bill.OriginalAmount:N2}");
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).AlignRight().Text($"{bill.AmountPaid:N2}");
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).AlignRight().Text($"{bill.Balance:N2}");
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Element(c =>
                    ComposeStatusBadge(c, bill.Status, primary));
            }
        });
    }

    private static void ComposePaymentsTable(IContainer container, StudentBillsModel model, Color primary)
    {
        container.Table(table =>
        {
            // Five columns of equal weight, each 20% of the table width.
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn(2f);
                columns.RelativeColumn(2f);
                columns.RelativeColumn(2f);
                columns.RelativeColumn(2f);
                columns.RelativeColumn(2f);
            });

            table.Header(header =>
            {
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Date");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Reference");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Bill #");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Method");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignRight().Text("Amount (GHS)");
            });

            foreach (var payment in model.Payments)
            {
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Text(payment.PaymentDate.ToString("dd MMM yyyy"));
                // A payment without a reference number shows a dash rather than an empty cell.
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Text(payment.ReferenceNo ?? "-");
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Text(payment.BillNumber);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Text(payment.Method);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).AlignRight().Text($"{payment.AmountPaid:N2}");
            }
        });
    }

    /// <summary>
    /// Only the exact, case-sensitive value "PartiallyPaid" is shortened to "Partial"; every other
    /// status is shown exactly as stored.
    /// </summary>
    private static void ComposeStatusBadge(IContainer container, string status, Color primary)
    {
        var label = status == "PartiallyPaid" ? "Partial" : status;
        container.AlignCenter().Element(c =>
            PrintLayout.StatusBadge(c, label, Colors.Grey.Lighten4, primary));
    }

    /// <summary>
    /// Prefixes the currency code and formats with two decimals using the current culture, e.g.
    /// 1234.5 becomes "GHS 1,234.50" under a culture that groups digits with commas.
    /// </summary>
    private static string FormatMoney(decimal amount) => $"GHS {amount:N2}";

    /// <summary>
    /// The label is rotated a quarter turn to the left and drawn small and in light grey, so it
    /// reads along the page edge rather than across the content.
    /// </summary>
    private static void ComposeRequestedByTag(IContainer container, StudentBillsModel model)
    {
        container
            .RotateLeft()
            .Text(model.RequestedByLabel)
            .FontSize(8.5f)
            .FontColor(Colors.Grey.Lighten1);
    }
}
