/*
 * Turns an expenses model into an A4 PDF: Build renders to bytes the document that BuildDocument
 * describes. BuildDocument registers fonts, resolves the header colour and motto, and builds a
 * brand for the shared header. It then stacks a summary line and the table from ComposeTable, with
 * a footer below. ComposeTable writes a header row, one six-cell row per expense, and a totals row
 * whose cells also fill exactly six columns. The printed total is model.TotalMajor as supplied; it
 * is never summed from the rows.
 */
namespace EvvoRix.Reports;

using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using static EvvoRix.Reports.PrintTheme;

/// <summary>
/// Renders <see cref="ExpensesListModel"/> into a print-ready A4 PDF with a
/// table of every expense row plus a totals footer, using the
/// expenses-specific column set and per-row alternating shading.
/// </summary>
public static class ExpensesListPdfBuilder
{
    /// <summary>
    /// The whole PDF is produced in memory as one byte array.
    /// </summary>
    public static byte[] Build(ExpensesListModel model) =>
        BuildDocument(model).GeneratePdf();

    public static IDocument BuildDocument(ExpensesListModel model)
    {
        // Fonts are registered before the page style below names the Sora family.
        PrintFonts.Register();
        // DefaultPrimary is passed as the fallback for the model's colour string.
        var primary = ParseColor(model.PrimaryColor, DefaultPrimary);
        // A null, empty or whitespace-only motto is replaced by the fixed text.
        var motto = string.IsNullOrWhiteSpace(model.SchoolMotto)
            ? "Education is key"
            : model.SchoolMotto;
        // A fresh Guid on each call means two builds of the same model hand the header different
        // seeds.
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
                // Margin sets all four sides to 28pt. MarginLeft then widens only the left side to
                // 40pt, so swapping the two calls would leave every side at 28pt.
                page.Margin(28, Unit.Point);
                page.MarginLeft(40, Unit.Point);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10));

                page.Content().Column(column =>
                {
                    column.Item().Element(c => PrintLayout.ComposeHeader(
                        c, brand, primary, "Expenses Export", referenceSeed));

                    // Both the count and the total come straight from the model. N2 formatting
                    // follows the current culture's separators.
                    column.Item().PaddingTop(4).Text($"{model.Expenses.Count} expense(s)" +
                        $"  •  Total GHS {model.TotalMajor:N2}")
                        .FontSize(9)
                        .FontColor(Colors.Grey.Darken1);

                    column.Item().PaddingTop(14).Element(c => ComposeTable(c, model, primary));
                });

                // The timestamp is taken in UTC at the moment the document is built.
                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c, "Renvovex Expense Tracking", $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}"));
            });
        });
    }

    private static void ComposeTable(IContainer container, ExpensesListModel model, Color primary)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn(2);    // Date
                columns.RelativeColumn(2.5f); // Category
                columns.RelativeColumn(3.5f); // Description
                columns.RelativeColumn(2.5f); // Vendor
                columns.RelativeColumn(2);    // Amount
                columns.RelativeColumn(2);    // Method
            });

            table.Header(header =>
            {
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Date");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Category");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Description");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Vendor");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignRight().Text("Amount (GHS)");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Method");
            });

            // The index drives the shading: rows 0, 2 and 4 are white, and rows 1 and 3 are
            // Grey.Lighten5.
            for (var i = 0; i < model.Expenses.Count; i++)
            {
                var row = model.Expenses[i];
                var background = i % 2 == 0 ? Colors.White : Colors.Grey.Lighten5;

                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(row.ExpenseDate);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(row.CategoryName);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(row.Description);
                // A null vendor becomes an empty string, so the cell is still emitted and the row
                // keeps its six cells.
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(row.Vendor ?? "");
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).AlignRight().Text(row.AmountMajor.ToString("N2"));
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(row.PaymentMethod);
            }

            // Total footer row, shaded slightly differently so it reads as a
            // totals row rather than another expense.
            var totalBackground = Colors.Grey.Lighten4;
            // Spanning Date through Vendor puts the total under the Amount column. The span of
            // four plus the total cell and the blank cell make six.
            table.Cell().ColumnSpan(4).Element(c => PrintLayout.TableBodyCell(c, totalBackground))
                .AlignRight().Text("Total").Bold();
            table.Cell().Element(c => PrintLayout.TableBodyCell(c, totalBackground))
                .AlignRight().Text(model.TotalMajor.ToString("N2")).Bold();
            // This empty cell fills the Method column and completes the totals row.
            table.Cell().Element(c => PrintLayout.TableBodyCell(c, totalBackground)).Text("");
        });
    }
}
