namespace EvvoRix.Reports;

using QRCoder;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

// Plain-English guide: this class makes the guest's event ticket as a
// printable PDF file — the "door pass" for Renvovex Assess.
//
// Think of it like a receipt, but for getting into an event. The PDF is
// built from the ticket model each time it is asked for.
//
// Shaped like a boarding pass / branded receipt — centred content in a
// thin grey border on a white sheet, a QR code for door check-in, the
// guest's name, and the event's date/place:
//   1. HEADER — organisation logo + name, centred
//   2. EVENT — title, date, place, centred
//   3. GUEST — name (and an "Admits N" line when they bought several seats)
//   4. QR CODE — big, centred; door staff scan this
//   5. CODE — the short ticket code printed large, centred, letter-spaced
//
// The organisation name takes the accent colour; the lighter type is
// dark grey. The footer notes that the ticket was issued with
// Renvovex Assess.
//
// Text uses the Sora font. QRCoder renders the QR code as a PNG byte
// array to embed in the QR image slot. The page is A5 portrait.

public static class AssessTicketPdfBuilder
{
    /// <summary>Renders the guest ticket model to PDF bytes.</summary>
    public static byte[] Build(AssessTicketModel model) =>
        BuildDocument(model).GeneratePdf();

    public static IDocument BuildDocument(AssessTicketModel model)
    {
        // Fonts are registered before any text is laid out, since the default style names Sora and
        // QuestPDF would otherwise fail to find the family or fall back to another font.
        PrintFonts.Register();

        // An accent colour that is missing or does not parse falls back to the theme's default
        // primary, so the organisation name is always coloured.
        var primary = PrintTheme.ParseColor(model.AccentColor, PrintTheme.DefaultPrimary);
        // The QR image is made once, before layout, from the same code that is printed below it,
        // so the scanned value and the printed value always match.
        var qr = QrPng(model.Code);

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A5.Portrait());
                page.Margin(28);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(11));

                page.Content()
                    .Border(1)
                    .BorderColor(Colors.Grey.Lighten1)
                    .Padding(22)
                    .Column(column =>
                    {
                        column.Spacing(4);

                        // ── centred org header: logo + name ──
                        column.Item().AlignCenter().Column(header =>
                        {
                            // The logo row is only added when bytes are present; a null or empty
                            // array leaves just the name in the header, with no blank gap.
                            if (model.Logo is { Length: > 0 })
                                header.Item().AlignCenter().Height(42)
                                    .Image(model.Logo).FitArea();

                            header.Item().PaddingTop(2).AlignCenter()
                                .Text(model.OrganisationName.ToUpperInvariant())
                                .FontSize(11).Bold().FontColor(primary).LetterSpacing(0.08f);
                        });

                        // ── centred event title / date / place ──
                        column.Item().PaddingTop(10).AlignCenter().Text(model.EventTitle)
                            .FontSize(20).Bold();
                        column.Item().PaddingTop(2).AlignCenter().Text(model.When).FontSize(10.5f)
                            .FontColor(Colors.Grey.Darken2);
                        // Place is optional; a blank or whitespace-only value adds no line, so the
                        // spacing stays even.
                        if (!string.IsNullOrWhiteSpace(model.Where))
                            column.Item().AlignCenter().Text(model.Where).FontSize(10.5f)
                                .FontColor(Colors.Grey.Darken2);

                        // ── guest + places ──
                        column.Item().PaddingTop(10).AlignCenter().LineHorizontal(1).LineColor(Colors.Grey.Lighten2);
                        column.Item().PaddingTop(10).AlignCenter().Text(model.GuestName)
                            .FontSize(14).SemiBold();
                        // "Admits N" shows only for two or more seats; one seat, zero or a
                        // negative count shows no line.
                        if (model.Places > 1)
                            column.Item().AlignCenter().Text($"Admits {model.Places}")
                                .FontSize(10).FontColor(Colors.Grey.Darken1);

                        // ── QR code for door check-in ──
                        column.Item().PaddingTop(14).AlignCenter().Width(240).Image(qr);

                        // ── the ticket code itself — large, letter-spaced ──
                        column.Item().PaddingTop(10).AlignCenter().Text(model.Code)
                            .FontSize(22).Bold().LetterSpacing(0.14f);
                        column.Item().AlignCenter().Text("Show this code at the door")
                            .FontSize(9).FontColor(Colors.Grey.Darken1);
                    });

                page.Footer()
                    .AlignCenter()
                    .Text("Issued with Renvovex Assess")
                    .FontSize(8).FontColor(Colors.Grey.Darken1);
            });
        });
    }

    /// <summary>
    /// Error correction level M lets a slightly smudged or creased print still scan at the door.
    /// </summary>
    private static byte[] QrPng(string text)
    {
        using var gen = new QRCodeGenerator();
        using var data = gen.CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
        var png = new PngByteQRCode(data);
        // 20 pixels per module gives a large bitmap, so the image stays sharp when it is scaled
        // into the 240-point slot.
        return png.GetGraphic(20);
    }
}
