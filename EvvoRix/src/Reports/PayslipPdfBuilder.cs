/*
 * Builds a payslip PDF from a PayslipModel with QuestPDF. Build renders to bytes, and
 * BuildDocument produces the IDocument itself. BuildDocument first resolves the theme color, brand
 * details and a reference seed, then defines an A4 page: a header, staff info, earnings, optional
 * deductions, statutory info, a net pay card, a footer and a rotated foreground tag. Each private
 * Compose method fills one container and leaves the styling to the PrintLayout blocks.
 */
using EvvoRix.Reports;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

/// <summary>
/// Generates branded, A4, print-ready payslip PDFs via QuestPDF.
/// Reuses the shared <see cref="PrintLayout"/> header/section/table/footer blocks
/// so it matches the rest of the print module's visual identity.
/// </summary>
public static class PayslipPdfBuilder
{
    /// <summary>
    /// Callers that need the unrendered IDocument, rather than finished bytes, can call
    /// BuildDocument directly.
    /// </summary>
    public static byte[] Build(PayslipModel model) =>
        BuildDocument(model).GeneratePdf();

    public static IDocument BuildDocument(PayslipModel model)
    {
        // DefaultPrimary is passed as the fallback for the model's color string. The resolved
        // color feeds every section heading, table header and the net pay card.
        var primary = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);

        // A null, empty or whitespace-only motto becomes the fixed "Education is key" text; the
        // other brand fields pass through unchanged.
        var brand = new PrintBrand
        {
            SchoolName = model.SchoolName,
            Motto = string.IsNullOrWhiteSpace(model.SchoolMotto) ? "Education is key" : model.SchoolMotto!,
            Address = model.SchoolAddress,
            Phone = model.SchoolPhone,
            Email = model.SchoolEmail,
            Logo = model.SchoolLogo
        };

        // Generated once per document build.
        var referenceSeed = Guid.NewGuid();

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                // Margin sets all four sides to 28, and MarginLeft then overrides only the left
                // side to 40. Swapping these two calls would reset the left margin to 28.
                page.Margin(28);
                page.MarginLeft(40);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10.5f));

                // The foreground layer is drawn over the content, so the tag overlays the page
                // instead of taking space in the column.
                page.Foreground().Element(c => ComposeRequestedByTag(c, model));

                page.Content().Column(column =>
                {
                    // The header receives the title and the seed, so every page header built from
                    // this document shares one reference seed.
                    column.Item().Element(c => PrintLayout.ComposeHeader(c, brand, primary, "Payslip", referenceSeed));

                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Staff & Pay Period", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeStaffInfo(c, model));

                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Earnings", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeEarningsTable(c, model, primary));

                    // When the list is empty, the Deductions heading and table are left out
                    // entirely, and Earnings is followed directly by Statutory & Payment.
                    if (model.Deductions.Count > 0)
                    {
                        column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Deductions", primary));
                        column.Item().PaddingTop(8).Element(c => ComposeDeductionsTable(c, model, primary));
                    }

                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Statutory & Payment", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeStatutoryInfo(c, model));

                    column.Item().PaddingTop(18).Element(c => ComposeNetPay(c, model, primary));
                });

                // The timestamp is UTC and uses a 24-hour clock, but the format string adds no
                // zone marker.
                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c, $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}", "This payslip is computer-generated."));
            });
        });
    }

    private static void ComposeStaffInfo(IContainer container, PayslipModel model)
    {
        // When PayDate is null, the Pay Date cell reads "Not yet paid" instead of a date.
        container.Element(c => PrintLayout.InfoGrid(c, 3,
        [
            new InfoItem("Name", model.StaffName),
            new InfoItem("Employee No.", model.EmployeeNumber),
            new InfoItem("Pay Period", model.PeriodLabel),
            new InfoItem("Pay Date", model.PayDate?.ToString("dd MMM yyyy") ?? "Not yet paid"),
        ]));
    }

    private static void ComposeEarningsTable(IContainer container, PayslipModel model, Color primary)
    {
        container.Table(table =>
        {
            // The description column gets 3 of 4.5 relative units (two thirds of the width), and
            // the amount column gets the remaining third.
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn(3);
                columns.RelativeColumn(1.5f);
            });

            table.Header(header =>
            {
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Item");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignRight().Text("Amount (GHS)");
            });

            table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Text("Basic Salary");
            // N2 adds group separators and two decimals in the current culture; for example, 2500
            // becomes "2,500.00" under en-US. The currency appears only in the column header.
            table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).AlignRight().Text($"{model.BasicSalaryMajor:N2}");

            // Adds one row per allowance in list order. An empty list leaves just the Basic Salary
            // and Gross Pay rows.
            foreach (var allowance in model.Allowances)
            {
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Text(allowance.Name);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).AlignRight().Text($"{allowance.AmountMajor:N2}");
            }

            // Gross total row - shaded + bold
            table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.Grey.Lighten4))
                 .Text(t => t.Span("Gross Pay").Bold());
            // GrossMajor is printed as the model supplies it and is not summed from the rows
            // above.
            table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.Grey.Lighten4))
                 .AlignRight().Text(t => t.Span($"{model.GrossMajor:N2}").Bold());
        });
    }

    private static void ComposeDeductionsTable(IContainer container, PayslipModel model, Color primary)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn(3);
                columns.RelativeColumn(1.5f);
            });

            table.Header(header =>
            {
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Item");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignRight().Text("Amount (GHS)");
            });

            // Rows follow list order, and unlike the earnings table there is no total row.
            foreach (var deduction in model.Deductions)
            {
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).Text(deduction.Name);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, Colors.White)).AlignRight().Text($"{deduction.AmountMajor:N2}");
            }
        });
    }

    private static void ComposeStatutoryInfo(IContainer container, PayslipModel model)
    {
        // The employee SSNIT figure combines two model fields. For example, 110 plus 100 displays
        // as "GHS 210.00".
        var items = new List<InfoItem>
        {
            new("SSNIT (Employee)", $"GHS {(model.SsnitEmployeeMajor + model.Tier2EmployeeMajor):N2}"),
            new("SSNIT (Employer, not deducted)", $"GHS {model.SsnitEmployerMajor:N2}"),
            new("PAYE", $"GHS {model.PayeMajor:N2}"),
            new("Payment Method", model.PaymentMethod ?? "Not yet paid"),
        };
        // The reference is added only when it has visible text, so the grid holds four or five
        // items.
        if (!string.IsNullOrWhiteSpace(model.DisbursementReference))
            items.Add(new InfoItem("Reference", model.DisbursementReference!));

        container.Element(c => PrintLayout.InfoGrid(c, 2, items));
    }

    /// <summary>
    /// NetPayMajor is shown as the model supplies it; nothing here derives it from gross pay or
    /// deductions.
    /// </summary>
    private static void ComposeNetPay(IContainer container, PayslipModel model, Color primary) =>
        container.Element(c => PrintLayout.StatCard(c, "Net Pay", $"GHS {model.NetPayMajor:N2}", primary));

    /// <summary>Vertical "Requested by" label drawn on the page foreground.</summary>
    private static void ComposeRequestedByTag(IContainer container, PayslipModel model)
    {
        // RotateLeft turns the text a quarter turn counterclockwise, so the label reads bottom to
        // top in small light-grey type.
        container.RotateLeft().Text(model.RequestedByLabel).FontSize(8.5f).FontColor(Colors.Grey.Lighten1);
    }
}
