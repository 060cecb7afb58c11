/*
 * Renders one payment as a single-page A4 PDF receipt with QuestPDF. Callers fill an
 * AssessReceiptModel, and Build passes it to BuildDocument and turns the result into bytes.
 * BuildDocument registers fonts and resolves the brand colour, then lays out the page from top to
 * bottom: header, two stat cards, a payer grid, a details grid and a footer. The Refunded flag
 * changes the title, the stat label and colour, and the footer text, and Details adds a "Refunded
 * On" row when it is set.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

/// <summary>
/// What the builder needs to render an Assess payment receipt. Keeping this a
/// plain POCO means EvvoRix holds no dependency on the platform's payment
/// entity or status enum.
/// </summary>
public class AssessReceiptModel
{
    public string OrganisationName { get; init; } = string.Empty;
    public string PayerName { get; init; } = string.Empty;
    public string PayerEmail { get; init; } = string.Empty;
    public string PayerPhone { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;
    /// <summary>
    /// Currency is printed before every amount, so with the default and Amount 12.5 the text reads
    /// "GHS 12.50".
    /// </summary>
    public string Currency { get; init; } = "GHS";
    public string ForWhat { get; init; } = string.Empty;
    public string Kind { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public decimal Fees { get; init; }
    /// <summary>
    /// Total is printed exactly as given in both the stat card and the "Total Paid" row; nothing
    /// here checks it against Amount plus Fees.
    /// </summary>
    public decimal Total { get; init; }
    public DateTimeOffset PaidAt { get; init; }
    public bool Refunded { get; init; }
    public DateTimeOffset? RefundedAt { get; init; }
    public string? PrimaryColor { get; init; }
}

/// <summary>
/// Produces a single-page A4 Assess payment receipt as a PDF. Reuses PrintBrand /
/// PrintLayout / PrintTheme so it shares the receipts visual style, but is a
/// standalone document since there's exactly one payment.
/// </summary>
public static class AssessReceiptPdfBuilder
{
    /// <summary>
    /// Composes the document through BuildDocument and renders it straight to PDF bytes.
    /// </summary>
    public static byte[] Build(AssessReceiptModel model)
    {
        var document = BuildDocument(model);
        return document.GeneratePdf();
    }

    public static IDocument BuildDocument(AssessReceiptModel model)
    {
        // Fonts are registered before composing because the default text style below names the
        // "Sora" family.
        PrintFonts.Register();

        // A null or empty PrimaryColor goes to ParseColor together with DefaultPrimary as the
        // fallback.
        var primary = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);
        var brand = new PrintBrand { SchoolName = model.OrganisationName };

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(28);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10.5f));

                page.Content().Column(column =>
                {
                    // A new Guid is created on every call, so two renders of the same payment pass
                    // different values to the header.
                    column.Item().Element(c => PrintLayout.ComposeHeader(
                        c, brand, primary, model.Refunded ? "Refunded Receipt" : "Payment Receipt", Guid.NewGuid()));

                    // Hero stats — paid/refunded amount + date.
                    column.Item().PaddingTop(18).Row(row =>
                    {
                        row.Spacing(10);
                        // The N2 format uses the current culture, so Total 1500.5 typically shows
                        // as "GHS 1,500.50".
                        row.RelativeItem().Element(c => PrintLayout.StatCard(
                            c, model.Refunded ? "Amount Refunded" : "Amount Paid",
                            $"{model.Currency} {model.Total:N2}",
                            model.Refunded ? Colors.Red.Darken2 : Colors.Green.Darken2));
                        row.RelativeItem().Element(c => PrintLayout.StatCard(
                            c, "Date", model.PaidAt.ToString("dd MMM yyyy"), primary));
                    });

                    column.Item().PaddingTop(18).Element(c => PrintLayout.SectionHeading(c, "Paid By", primary));
                    // Blank or whitespace email and phone values become "-", but the payer name is
                    // shown even when it is empty.
                    column.Item().PaddingTop(8).Element(c => PrintLayout.InfoGrid(c, 3, [
                        new InfoItem("Name", model.PayerName),
                        new InfoItem("Email", string.IsNullOrWhiteSpace(model.PayerEmail) ? "-" : model.PayerEmail),
                        new InfoItem("Phone", string.IsNullOrWhiteSpace(model.PayerPhone) ? "-" : model.PayerPhone),
                    ]));

                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Payment Details", primary));
                    column.Item().PaddingTop(8).Element(c => PrintLayout.InfoGrid(c, 2, Details(model)));
                });

                // The timestamp records when the PDF was composed, in UTC, not when the payment
                // was made.
                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c, $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}",
                    model.Refunded ? "This payment was refunded." : "This receipt confirms payment received."));
            });
        });
    }

    /// <summary>
    /// Builds the payment rows in display order. The label for the amount row depends on Kind,
    /// matched exactly and case-sensitively. For example, "Invoice" gives "Invoice Amount", and any
    /// other value, including empty, falls back to "Entry Fee".
    /// </summary>
    private static List<InfoItem> Details(AssessReceiptModel m)
    {
        var items = new List<InfoItem>
        {
            new("Reference No.", m.Reference),
            new("Paid On", m.PaidAt.ToString("dd MMM yyyy HH:mm")),
            new("For", m.ForWhat),
            new("Type", m.Kind),
            new(m.Kind switch
            {
                "Event ticket" => "Ticket Price",
                "Invoice" => "Invoice Amount",
                "Booking" => "Booking Amount",
                _ => "Entry Fee",
            }, $"{m.Currency} {m.Amount:N2}"),
            new("Transaction Fees", $"{m.Currency} {m.Fees:N2}"),
            new("Total Paid", $"{m.Currency} {m.Total:N2}"),
        };
        // The refund row is added last and only for refunded payments. If RefundedAt is null, it
        // shows "-".
        if (m.Refunded)
            items.Add(new InfoItem("Refunded On", m.RefundedAt?.ToString("dd MMM yyyy") ?? "-"));
        return items;
    }
}
