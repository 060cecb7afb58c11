/*
 * Turns a ReceiptModel into a single A4 PDF receipt. BuildDocument assembles the QuestPDF document
 * from the shared PrintLayout and PrintTheme helpers, and Build renders that document to bytes.
 * The page content stacks a header, the two headline amounts, a student grid and a payment-details
 * grid. A rotated label sits in the foreground and a timestamped footer sits at the bottom. Each
 * private Compose method fills the container it is given and reads only from the model.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

/// <summary>
/// Renders a <see cref="ReceiptModel"/> into a QuestPDF document, on the shared
/// <see cref="PrintLayout"/> helpers.
/// </summary>
public static class ReceiptPdfBuilder
{
    /// <summary>
    /// Each call builds a new document and renders it, so the header seed and footer timestamp
    /// differ between calls.
    /// </summary>
    public static byte[] Build(ReceiptModel model) => BuildDocument(model).GeneratePdf();

    public static IDocument BuildDocument(ReceiptModel model)
    {
        // PrimaryColor becomes the accent shared by the header, the section headings and the
        // balance card, with PrintTheme.DefaultPrimary passed as the fallback.
        var primary = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);
        // A null, empty or whitespace-only motto is replaced by the fixed text, so the header
        // always receives a motto.
        var motto = string.IsNullOrWhiteSpace(model.SchoolMotto)
            ? "Education is key"
            : model.SchoolMotto;
        // A new Guid is created for every build, so two renders of the same model hand the header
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
                page.Margin(28, Unit.Point);
                page.MarginLeft(40, Unit.Point);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10.5f));

                // The foreground layer is drawn over the content, so the label overlays the page
                // and does not push the column down.
                page.Foreground().Element(c => ComposeRequestedByTag(c, model));

                page.Content().Column(column =>
                {
                    column.Item().Element(c => PrintLayout.ComposeHeader(
                        c, brand, primary, "Payment Receipt", referenceSeed));

                    column.Item().PaddingTop(18).Element(c => ComposeAmount(c, model, primary));
                    column.Item().PaddingTop(18).Element(c => PrintLayout.SectionHeading(c, "Student Information", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeStudentInfo(c, model));
                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Payment Details", primary));
                    column.Item().PaddingTop(8).Element(c => ComposePaymentInfo(c, model));
                });

                // The timestamp is the UTC time of rendering, not the payment date.
                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c, $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}",
                    "This receipt confirms payment received."));
            });
        });
    }

    /// <summary>
    /// The two headline figures: the amount just paid, and what is still owed
    /// on the bill afterwards.
    /// </summary>
    private static void ComposeAmount(IContainer container, ReceiptModel model, Color primary) =>
        container.Row(row =>
        {
            // Both cards are RelativeItem, so they split the row width equally; N2 formats with
            // the current culture, giving "GHS 1,234.50" for 1234.5 under English formatting.
            row.Spacing(10, Unit.Point);
            row.RelativeItem().Element(c => PrintLayout.StatCard(
                c, "Amount Paid", $"GHS {model.AmountPaid:N2}", Colors.Green.Darken2));
            row.RelativeItem().Element(c => PrintLayout.StatCard(
                c, "Bill Balance After Payment", $"GHS {model.BillBalance:N2}", primary));
        });

    private static void ComposePaymentInfo(IContainer container, ReceiptModel model)
    {
        var items = new List<InfoItem>
        {
            new("Reference No.", model.ReferenceNo),
            new("Payment Date", model.PaymentDate.ToString("dd MMM yyyy")),
            new("Method", model.Method),
            new("Bill No.", model.BillNumber),
            new("Fee Category", model.FeeCategoryName),
            new("Term / Year", $"{model.TermName} / {model.AcademicYearName}"),
        };

        // The grid therefore holds six items, or seven when a note is present.
        if (!string.IsNullOrWhiteSpace(model.Note))
            items.Add(new InfoItem("Note", model.Note));

        container.Element(c => PrintLayout.InfoGrid(c, 2, items));
    }

    private static void ComposeStudentInfo(IContainer container, ReceiptModel model) =>
        container.Element(c => PrintLayout.InfoGrid(c, 3,
        [
            new InfoItem("Name", model.StudentName),
            new InfoItem("Admission No.", model.AdmissionNumber),
            new InfoItem("Class", model.ClassName),
        ]));

    /// <summary>
    /// RotateLeft turns the label so it runs vertically up the page.
    /// </summary>
    private static void ComposeRequestedByTag(IContainer container, ReceiptModel model) =>
        container.RotateLeft()
            .Text(model.RequestedByLabel)
            .FontSize(8.5f)
            .FontColor(Colors.Grey.Lighten1);
}
