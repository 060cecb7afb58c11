/*
 * Turns an AssessInvoiceModel into an A4 invoice or receipt PDF using the shared PrintLayout
 * pieces. The page runs, in order, through a header, stat cards, a bill-to grid, an item table, a
 * totals block, and optional note, terms and payment link. Every money value and date arrives as a
 * pre-formatted string and is printed as given, so no totals are computed here. Nullable fields
 * switch whole rows or sections on and off. StatusLabel decides the extra status card and the
 * colours.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Collections.Generic;

namespace EvvoRix.Reports;

/// <summary>
/// One row of the item table; each value fills one of the four columns.
/// </summary>
public class AssessInvoiceLineModel
{
    public string Description { get; init; } = string.Empty;
    public string Quantity { get; init; } = string.Empty;
    public string UnitPrice { get; init; } = string.Empty;
    public string LineTotal { get; init; } = string.Empty;
}

public class AssessInvoiceTaxModel
{
    public string Label { get; init; } = string.Empty;
    public string Amount { get; init; } = string.Empty;
}

/// <summary>
/// Null optional fields (Discount, Paid, Balance, Note, Terms, PayUrl) make the builder leave out
/// the matching row or section.
/// </summary>
public class AssessInvoiceModel
{
    public string OrganisationName { get; init; } = string.Empty;
    public string? PrimaryColor { get; init; }
    public string? ContactLine { get; init; }

    public string Reference { get; init; } = string.Empty;
    public string StatusLabel { get; init; } = string.Empty;

    public string BillToName { get; init; } = string.Empty;
    public string BillToEmail { get; init; } = string.Empty;
    public string? BillToPhone { get; init; }
    public string? BillToAddress { get; init; }

    public string IssueDate { get; init; } = string.Empty;
    public string DueDate { get; init; } = string.Empty;

    public IReadOnlyList<AssessInvoiceLineModel> Lines { get; init; } = [];

    public string Subtotal { get; init; } = string.Empty;
    public IReadOnlyList<AssessInvoiceTaxModel> Taxes { get; init; } = [];
    public string? Discount { get; init; }
    public string Total { get; init; } = string.Empty;
    public string? Paid { get; init; }
    public string? Balance { get; init; }

    public string? Note { get; init; }
    public string? Terms { get; init; }
    public string? PayUrl { get; init; }
}

/// <summary>
/// Builds an institution invoice/receipt using the shared QuestPDF layout — header, stats,
/// info grids and line table.
/// </summary>
public static class AssessInvoicePdfBuilder
{
    public static byte[] Build(AssessInvoiceModel model) => BuildDocument(model).GeneratePdf();

    public static IDocument BuildDocument(AssessInvoiceModel model)
    {
        PrintFonts.Register();
        // Falls back to the default primary colour when PrimaryColor is not usable.
        var primary = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);
        var brand = new PrintBrand { SchoolName = model.OrganisationName };
        // The match is exact and case-sensitive, so only "Paid" or "Void" adds the third Status
        // card.
        var stamped = model.StatusLabel is "Paid" or "Void";

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(28);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10.5f));

                page.Content().Column(column =>
                {
                    // A new Guid is passed on every build, so two renders of the same model are
                    // not identical.
                    column.Item().Element(c => PrintLayout.ComposeHeader(c, brand, primary, $"Invoice {model.Reference}", Guid.NewGuid()));

                    column.Item().PaddingTop(18).Row(row =>
                    {
                        row.Spacing(10);
                        // With a Balance, the card reads "Amount Due" and shows it. Otherwise it
                        // reads "Total" and shows Total. A Void invoice greys this card.
                        row.RelativeItem().Element(c => PrintLayout.StatCard(
                            c, model.Balance is null ? "Total" : "Amount Due", model.Balance ?? model.Total,
                            model.StatusLabel == "Void" ? Colors.Grey.Darken1 : primary));
                        row.RelativeItem().Element(c => PrintLayout.StatCard(
                            c, "Due Date", model.DueDate, primary));
                        if (stamped)
                            row.RelativeItem().Element(c => PrintLayout.StatCard(
                                c, "Status", model.StatusLabel, model.StatusLabel == "Paid" ? Colors.Green.Darken2 : Colors.Red.Darken2));
                    });

                    column.Item().PaddingTop(18).Element(c => PrintLayout.SectionHeading(c, "Bill To", primary));
                    column.Item().PaddingTop(8).Element(c => PrintLayout.InfoGrid(c, 3, BillTo(model)));

                    column.Item().PaddingTop(18).Element(c => PrintLayout.SectionHeading(c, "Items", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeLines(c, model, primary));

                    // The rows come in a fixed order: Subtotal, Discount, each tax in list order,
                    // Total, Paid, Still to pay. Total and Still to pay are bold.
                    column.Item().PaddingTop(10).AlignRight().Width(230).Column(totals =>
                    {
                        totals.Item().Element(c => TotalRow(c, "Subtotal", model.Subtotal, false));
                        if (model.Discount is not null)
                            totals.Item().Element(c => TotalRow(c, "Discount", "-" + model.Discount, false));
                        foreach (var tax in model.Taxes)
                            totals.Item().Element(c => TotalRow(c, tax.Label, tax.Amount, false));
                        totals.Item().Element(c => TotalRow(c, "Total", model.Total, true));
                        if (model.Paid is not null)
                            totals.Item().Element(c => TotalRow(c, "Paid", model.Paid, false));
                        if (model.Balance is not null)
                            totals.Item().Element(c => TotalRow(c, "Still to pay", model.Balance, true));
                    });

                    if (!string.IsNullOrWhiteSpace(model.Note))
                        column.Item().PaddingTop(16).Text(model.Note).FontSize(10);

                    if (!string.IsNullOrWhiteSpace(model.Terms))
                    {
                        column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Payment Terms", primary));
                        column.Item().PaddingTop(6).Text(model.Terms).FontSize(10);
                    }

                    if (!string.IsNullOrWhiteSpace(model.PayUrl))
                    {
                        column.Item().PaddingTop(14).Text(text =>
                        {
                            text.Span("Pay online: ").Bold();
                            // The pay link is printed as coloured plain text, not as a hyperlink.
                            text.Span(model.PayUrl).FontColor(Colors.Blue.Darken2);
                        });
                    }
                });

                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c, $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}",
                    string.IsNullOrWhiteSpace(model.ContactLine) ? model.OrganisationName : model.ContactLine));
            });
        });
    }

    /// <summary>
    /// Always yields Name, Email, Phone and Issued, with a blank phone shown as "-". Address is
    /// appended only when non-blank, so the three-column grid gets four or five items.
    /// </summary>
    private static List<InfoItem> BillTo(AssessInvoiceModel m) =>
    [
        new InfoItem("Name", m.BillToName),
        new InfoItem("Email", m.BillToEmail),
        new InfoItem("Phone", string.IsNullOrWhiteSpace(m.BillToPhone) ? "-" : m.BillToPhone),
        new InfoItem("Issued", m.IssueDate),
        .. string.IsNullOrWhiteSpace(m.BillToAddress) ? [] : new[] { new InfoItem("Address", m.BillToAddress!) }
    ];

    private static void ComposeLines(IContainer container, AssessInvoiceModel model, Color primary)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // The weights add up to 12.2, so the description takes about 49% of the width and
                // each money column about 20%.
                columns.RelativeColumn(6);
                columns.RelativeColumn(1.4f);
                columns.RelativeColumn(2.4f);
                columns.RelativeColumn(2.4f);
            });

            table.Header(header =>
            {
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Description");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignRight().Text("Qty");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignRight().Text("Price");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignRight().Text("Amount");
            });

            // The zero-based index drives the striping: rows 0, 2, 4 are white and rows 1, 3, 5
            // are light grey. An empty Lines list leaves only the header row.
            for (var i = 0; i < model.Lines.Count; i++)
            {
                var line = model.Lines[i];
                var background = i % 2 == 0 ? Colors.White : Colors.Grey.Lighten5;
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(line.Description);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).AlignRight().Text(line.Quantity);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).AlignRight().Text(line.UnitPrice);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).AlignRight().Text(line.LineTotal);
            }
        });
    }

    /// <summary>
    /// The label stretches over the spare width and the value takes only the width it needs, which
    /// keeps amounts flush right. When strong is set, both are bold.
    /// </summary>
    private static void TotalRow(IContainer container, string label, string value, bool strong)
    {
        container.PaddingVertical(2).Row(row =>
        {
            var l = row.RelativeItem().Text(label);
            var v = row.AutoItem().Text(value);
            if (strong)
            {
                l.Bold();
                v.Bold();
            }
        });
    }
}
