/*
 * Builds a landscape school certificate as a QuestPDF document from a CertificateModel.
 * BuildDocument resolves the colours and picks one Metrics set for the paper size, then composes a
 * single page. The page has a full-page foreground layer for watermarks and a padded content area.
 * In that area ComposeFrame draws the borders and corner accents and hands the interior to
 * ComposeBody, which stacks brand, title, recipient, achievement, context line, signatures and
 * footer in one column. Most font sizes and gaps come from Metrics, so A4 and A5 differ only by
 * that set, while the footer embeds a QR PNG built from the verify URL.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QRCoder;

namespace EvvoRix.Reports;

/// <summary>
/// Renders a school certificate PDF: watermarked parchment-style frame, school brand, recipient
/// and achievement with signatures, issue/reference details, embedded QR verification code.
/// </summary>
public static class CertificatePdfBuilder
{
    /// <summary>
    /// Renders straight to PDF bytes; callers that need the IDocument itself can call BuildDocument
    /// instead.
    /// </summary>
    public static byte[] Build(CertificateModel model) => BuildDocument(model).GeneratePdf();

    public static IDocument BuildDocument(CertificateModel model)
    {
        // Runs before any text is composed, because the page style and the name lines refer to the
        // "Sora" and "Great Vibes" families by name.
        PrintFonts.Register();

        // The model's colour strings go through PrintTheme.ParseColor with DefaultPrimary and
        // DefaultSecondary passed as the fallback values.
        var primary = PrintTheme.ParseColor(model.PrimaryColor, DefaultPrimary);
        var secondary = PrintTheme.ParseColor(model.SecondaryColor, DefaultSecondary);
        var metrics = GetMetrics(model.PaperSize);
        // Only A5 gets the A5 sheet; every other paper size falls to A4 landscape, matching the
        // default arm of GetMetrics.
        var pageSize = model.PaperSize == CertificatePaperSize.A5 ? PageSizes.A5.Landscape() : PageSizes.A4.Landscape();

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(pageSize);
                // No page margin, so the foreground watermarks span the whole sheet; the 16pt
                // content padding below supplies the gap between the sheet edge and the outer
                // border.
                page.Margin(0);
                page.DefaultTextStyle(x => x.FontFamily("Sora"));

                // Foreground is drawn above the content, which is why both watermarks use very low
                // alpha and the certificate text stays readable through them.
                page.Foreground().Element(c => ComposeWatermarks(c, model, secondary));
                page.Content().Padding(16).Element(c => ComposeFrame(c, model, primary, secondary, metrics));
            });
        });
    }

    // ---------------- frame & corner ornaments ----------------

    private static void ComposeFrame(IContainer container, CertificateModel model, QuestPDF.Infrastructure.Color primary,
        QuestPDF.Infrastructure.Color secondary, Metrics m)
    {
        // The primary layer sets the size of the stack; the four corner layers are overlays
        // aligned to the corners of that same area, so they sit on top of the 3pt outer border.
        container.Layers(layers =>
        {
            // Double-line frame with an inner hairline — a "formal" parchment border.
            layers.PrimaryLayer()
                .BorderColor(primary).Border(3)
                .Padding(5)
                .BorderColor(secondary).Border(1)
                .Padding(m.FramePadding)
                .AlignMiddle()
                .Element(c => ComposeBody(c, model, primary, secondary, m));

            // Corner accents.
            layers.Layer().AlignTop().AlignLeft().Element(c => ComposeCorner(c, secondary, top: true, left: true));
            // Each corner passes its own top/left flags so ComposeCorner can mirror the same L
            // shape.
            layers.Layer().AlignTop().AlignRight().Element(c => ComposeCorner(c, secondary, top: true, left: false));
            layers.Layer().AlignBottom().AlignLeft().Element(c => ComposeCorner(c, secondary, top: false, left: true));
            layers.Layer().AlignBottom().AlignRight().Element(c => ComposeCorner(c, secondary, top: false, left: false));
        });
    }

    /// <summary>
    /// Draws a 34×34pt L-shaped accent from two 4.5pt bars: for top-left, a 4.5pt strip across the
    /// full width, then a row holding a 4.5×29.5pt upright on the left, giving 4.5 + 29.5 = 34pt of
    /// height.
    /// </summary>
    private static void ComposeCorner(IContainer container, QuestPDF.Infrastructure.Color color, bool top, bool left)
    {
        container
            .Width(34).Height(34)
            .Column(column =>
            {
                // The horizontal bar goes before the row for top corners and after it (the !top
                // branch) for bottom corners, so it always hugs the outer edge.
                if (top)
                    column.Item().Height(4.5f).Background(color);

                column.Item().Row(row =>
                {
                    if (left)
                    {
                        // The RelativeItem takes up the remaining width, pushing the upright bar
                        // to the left or right edge depending on the branch.
                        row.ConstantItem(4.5f).Height(29.5f).Background(color);
                        row.RelativeItem();
                    }
                    else
                    {
                        row.RelativeItem();
                        row.ConstantItem(4.5f).Height(29.5f).Background(color);
                    }
                });

                if (!top)
                    column.Item().Height(4.5f).Background(color);
            });
    }

    // ---------------- watermarks ----------------

    private static void ComposeWatermarks(IContainer container, CertificateModel model, QuestPDF.Infrastructure.Color accent)
    {
        container.Layers(layers =>
        {
            // QuestPDF Layers needs a primary layer; an empty text item provides one without
            // drawing anything, leaving the visible watermarks to the secondary layers.
            layers.PrimaryLayer().Text(string.Empty);

            // Faint hologram: the school name, huge, very light, diagonal.
            layers.Layer().AlignMiddle().AlignCenter().Element(c => ComposeHologram(c, model, accent));

            // PREVIEW watermark over everything when the certificate is a preview.
            if (model.IsPreview)
                layers.Layer().AlignMiddle().AlignCenter().Element(ComposePreviewWatermark);
        });
    }

    /// <summary>
    /// The school name in capitals, rotated −18°, at 64pt and 5% alpha of the colour passed in,
    /// which BuildDocument supplies as the secondary colour.
    /// </summary>
    private static void ComposeHologram(IContainer container, CertificateModel model, QuestPDF.Infrastructure.Color accent)
    {
        container.Rotate(-18)
            .Text(model.SchoolName.ToUpperInvariant())
            .FontSize(64)
            .Bold()
            .FontColor(accent.WithAlpha(.05f));
    }

    /// <summary>
    /// Added only when IsPreview is set; it uses a steeper −30° angle and a higher 14% alpha than
    /// the hologram so it stands out.
    /// </summary>
    private static void ComposePreviewWatermark(IContainer container)
    {
        container.Rotate(-30)
            .Text("PREVIEW")
            .FontSize(68)
            .FontColor(Colors.Grey.Darken2.WithAlpha(.14f));
    }

    // ---------------- body ----------------

    private static void ComposeBody(IContainer container, CertificateModel model, QuestPDF.Infrastructure.Color primary,
        QuestPDF.Infrastructure.Color secondary, Metrics m)
    {
        container.Column(column =>
        {
            column.Item().AlignCenter().Element(c => ComposeBrand(c, model, primary, m));

            // Title: "CERTIFICATE"
            column.Item().PaddingTop(m.PadAfterBrand).AlignCenter()
                .Text("CERTIFICATE")
                .FontSize(m.EyebrowSize)
                .Bold()
                .LetterSpacing(0.25f)
                .FontColor(secondary);

            // The model's title, in capitals and the primary colour, sits 2pt under the fixed
            // "CERTIFICATE" eyebrow.
            column.Item().PaddingTop(2).AlignCenter()
                .Text(model.Title.ToUpperInvariant())
                .FontSize(m.TitleSize)
                .Bold()
                .FontColor(primary);

            column.Item().PaddingTop(m.PadAfterTitle).AlignCenter()
                .Text("This certificate is proudly presented to")
                .FontSize(m.PresentedToSize)
                .Italic()
                .FontColor(Colors.Grey.Darken2);

            // The recipient name uses the script family; the rule below it is 0.55 ×
            // AchievementWidth wide, i.e. 253pt on A4 and 181.5pt on A5.
            column.Item().PaddingTop(m.PadAfterPresentedTo).AlignCenter()
                .Text(model.StudentName)
                .FontSize(m.StudentNameSize)
                .FontFamily("Great Vibes")
                .FontColor(Colors.Black);

            // A short rule under the student name.
            column.Item().PaddingTop(2).AlignCenter()
                .Width(m.AchievementWidth * 0.55f).Height(1.5f).Background(secondary);

            // A fixed width of AchievementWidth (460pt A4, 330pt A5) makes long achievement text
            // wrap into centred lines instead of spanning the frame.
            column.Item().PaddingTop(m.PadAfterName).AlignCenter().Width(m.AchievementWidth)
                .Text(model.AchievementText)
                .FontSize(m.AchievementSize)
                .LineHeight(1.35f)
                .AlignCenter()
                .FontColor(Colors.Grey.Darken3);

            // Context line: class · year · term · issued date
            column.Item().PaddingTop(m.PadAfterAchievement).AlignCenter()
                .Text(ComposeContextLine(model))
                .FontSize(m.ContextSize)
                .FontColor(Colors.Grey.Darken1);

            // Signatures
            column.Item().PaddingTop(m.PadAfterContext).Element(c => ComposeSignatures(c, model, m));

            // Footer: certificate number, issue date, verification URL + QR
            column.Item().PaddingTop(m.PadAfterSignatures).Element(c => ComposeFooter(c, model, secondary, m));
        });
    }

    // ---------------- brand block ----------------

    private static void ComposeBrand(IContainer container, CertificateModel model, QuestPDF.Infrastructure.Color primary, Metrics m)
    {
        container.Column(column =>
        {
            // The logo slot has a fixed LogoHeight, so an image or the initials badge cannot push
            // the rest of the body down.
            column.Item().AlignCenter().Height(m.LogoHeight)
                .Element(logo => ComposeLogo(logo, model.SchoolName, model.SchoolLogo, primary, m));

            column.Item().PaddingTop(4).AlignCenter()
                .Text(model.SchoolName.ToUpperInvariant())
                .FontSize(m.BrandNameSize)
                .Bold();

            // The motto line is left out entirely when the motto is blank; otherwise it is wrapped
            // in literal double quotes.
            if (!string.IsNullOrWhiteSpace(model.SchoolMotto))
                column.Item().PaddingTop(1).AlignCenter()
                    .Text($"\"{model.SchoolMotto}\"")
                    .FontSize(m.MottoSize)
                    .Italic()
                    .FontColor(Colors.Grey.Darken1);
        });
    }

    private static void ComposeLogo(IContainer container, string schoolName, byte[]? logo, QuestPDF.Infrastructure.Color primary, Metrics m)
    {
        // Any non-empty logo byte array is drawn with FitArea, scaled to fit within the slot; a
        // null or empty array falls through to the initials badge.
        if (logo is { Length: > 0 })
        {
            container.Image(logo).FitArea();
            return;
        }

        // The badge is square: its width is LogoHeight here and its height comes from the caller.
        // The initials are 35% of that size, e.g. 46 × 0.35 = 16.1pt on A4.
        container.Width(m.LogoHeight).Background(primary)
            .AlignCenter().AlignMiddle()
            .Text(PrintTheme.GetInitials(schoolName))
            .FontSize(m.LogoHeight * 0.35f)
            .Bold()
            .FontColor(Colors.White);
    }

    // ---------------- context & signatures ----------------

    private static string ComposeContextLine(CertificateModel model)
    {
        // Class and term are optional, but the academic year and issued date are always added.
        // With no class or term the line is just the year name, the separator, then the date.
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(model.ClassName)) parts.Add(model.ClassName);
        parts.Add(model.AcademicYearName);
        if (!string.IsNullOrWhiteSpace(model.TermName)) parts.Add(model.TermName!);
        // The full-month "dd MMMM yyyy" pattern uses the current culture's month names, unlike the
        // short "dd MMM yyyy" pattern in the footer.
        parts.Add(model.IssuedDate.ToString("dd MMMM yyyy"));
        // The separator is a bullet padded by three spaces on each side.
        return string.Join("   •   ", parts);
    }

    private static void ComposeSignatures(IContainer container, CertificateModel model, Metrics m)
    {
        // A signatory counts as present when either its name or its title is non-blank; if neither
        // signatory is present, nothing is drawn in the signature slot.
        bool hasOne = !string.IsNullOrWhiteSpace(model.Signatory1Name) || !string.IsNullOrWhiteSpace(model.Signatory1Title);
        bool hasTwo = !string.IsNullOrWhiteSpace(model.Signatory2Name) || !string.IsNullOrWhiteSpace(model.Signatory2Title);

        // A lone signature gets half the achievement width: 230pt on A4, 165pt on A5.
        float slotWidth = m.AchievementWidth * 0.5f;

        if (hasOne && hasTwo)
        {
            // With both signatories, two equal relative columns sit either side of a fixed 30pt
            // gap.
            container.Row(row =>
            {
                row.RelativeItem().Element(c => ComposeSignatureLine(c, model.Signatory1Name, model.Signatory1Title, model.Signatory1UseElectronicSignature, m));
                row.ConstantItem(30);
                row.RelativeItem().Element(c => ComposeSignatureLine(c, model.Signatory2Name, model.Signatory2Title, model.Signatory2UseElectronicSignature, m));
            });
        }
        else if (hasOne)
        {
            container.AlignCenter().Width(slotWidth).Element(c => ComposeSignatureLine(c, model.Signatory1Name, model.Signatory1Title, model.Signatory1UseElectronicSignature, m));
        }
        else if (hasTwo)
        {
            container.AlignCenter().Width(slotWidth).Element(c => ComposeSignatureLine(c, model.Signatory2Name, model.Signatory2Title, model.Signatory2UseElectronicSignature, m));
        }
    }

    private static void ComposeSignatureLine(IContainer container, string? name, string? title, bool useElectronicSignature, Metrics m)
    {
        container.Column(column =>
        {
            // The script "electronic signature" appears only when the flag is set and a name
            // exists; otherwise a blank block of SignatureBlankHeight leaves room to sign by hand.
            if (useElectronicSignature && !string.IsNullOrWhiteSpace(name))
            {
                column.Item().AlignCenter()
                    .Text(name)
                    .FontSize(m.ElectronicSignatureSize)
                    .FontFamily("Great Vibes")
                    .FontColor(Colors.Black);
            }
            else
            {
                column.Item().Height(m.SignatureBlankHeight);
            }

            // The signature rule is an empty item with only a top border, so it spans the full
            // slot width.
            column.Item().BorderTop(1).BorderColor(Colors.Grey.Darken1);
            // A single space stands in for a blank name so a text row is still laid out under the
            // rule.
            column.Item().PaddingTop(3).AlignCenter()
                .Text(string.IsNullOrWhiteSpace(name) ? " " : name!)
                .FontSize(m.SignatureNameSize)
                .SemiBold();

            if (!string.IsNullOrWhiteSpace(title))
                column.Item().AlignCenter()
                    .Text(title!)
                    .FontSize(m.SignatureTitleSize)
                    .FontColor(Colors.Grey.Darken2);
        });
    }

    // ---------------- footer ----------------

    private static void ComposeFooter(IContainer container, CertificateModel model, QuestPDF.Infrastructure.Color secondary, Metrics m)
    {
        container.BorderTop(1).BorderColor(Colors.Grey.Lighten2).PaddingTop(4)
            .Row(row =>
            {
                row.RelativeItem().Column(left =>
                {
                    // A blank certificate number prints a fixed "PENDING APPROVAL" label instead
                    // of a number.
                    left.Item().Text(string.IsNullOrWhiteSpace(model.CertificateNumber)
                            ? "CERTIFICATE NO. PENDING APPROVAL"
                            : $"CERTIFICATE NO. {model.CertificateNumber}")
                        .FontSize(m.FooterSize)
                        .Bold()
                        .FontColor(secondary);

                    if (!string.IsNullOrWhiteSpace(model.VerifyUrl))
                        left.Item().Text($"Verify at {model.VerifyUrl}")
                            .FontSize(m.FooterSize)
                            .FontColor(Colors.Grey.Darken1);
                });

                // The right half holds the issue date and, if there is one, the QR code, both
                // right-aligned as auto-sized items.
                row.RelativeItem().AlignRight().Row(right =>
                {
                    right.AutoItem().AlignMiddle()
                        .Text($"Issued {model.IssuedDate:dd MMM yyyy}")
                        .FontSize(m.FooterSize)
                        .FontColor(Colors.Grey.Darken1);

                    // The QR image appears only with a non-blank verify URL, matching the "Verify
                    // at" text on the left. It is fitted into a QrSize square (36pt A4, 26pt A5).
                    if (!string.IsNullOrWhiteSpace(model.VerifyUrl))
                        right.AutoItem().PaddingLeft(8).Width(m.QrSize).Height(m.QrSize)
                            .Image(QrPng(model.VerifyUrl!));
                });
            });
    }

    /// <summary>
    /// Encodes the text at error-correction level M and renders it at 10 pixels per module with
    /// quiet zones, so the white margin is part of the PNG.
    /// </summary>
    private static byte[] QrPng(string text)
    {
        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
        var graphic = new PngByteQRCode(data);
        return graphic.GetGraphic(10, drawQuietZones: true);
    }

    // ---------------- sizing ----------------

    private readonly record struct Metrics(
        float FramePadding,
        float LogoHeight,
        float BrandNameSize,
        float MottoSize,
        float EyebrowSize,
        float TitleSize,
        float PresentedToSize,
        float StudentNameSize,
        float AchievementSize,
        float AchievementWidth,
        float ContextSize,
        float FooterSize,
        float SignatureBlankHeight,
        float SignatureNameSize,
        float SignatureTitleSize,
        float ElectronicSignatureSize,
        float PadAfterBrand,
        float PadAfterTitle,
        float PadAfterPresentedTo,
        float PadAfterName,
        float PadAfterAchievement,
        float PadAfterContext,
        float PadAfterSignatures,
        float QrSize);

    /// <summary>
    /// The A5 values are roughly 0.7 of the A4 ones, close to the 595/842 page ratio, e.g.
    /// TitleSize 24 → 17 and AchievementWidth 460 → 330. The default arm serves A4 and any other
    /// value.
    /// </summary>
    private static Metrics GetMetrics(CertificatePaperSize paperSize) => paperSize switch
    {
        // A4 landscape is 842×595pt, A5 is 595×421pt.
        CertificatePaperSize.A5 => new Metrics(
            FramePadding: 14,
            LogoHeight: 32,
            BrandNameSize: 12.5f,
            MottoSize: 7.5f,
            EyebrowSize: 8.5f,
            TitleSize: 17,
            PresentedToSize: 8.5f,
            StudentNameSize: 27,
            AchievementSize: 8.5f,
            AchievementWidth: 330,
            ContextSize: 7.5f,
            FooterSize: 6.5f,
            SignatureBlankHeight: 18,
            SignatureNameSize: 8.5f,
            SignatureTitleSize: 7,
            ElectronicSignatureSize: 16,
            PadAfterBrand: 8,
            PadAfterTitle: 8,
            PadAfterPresentedTo: 3,
            PadAfterName: 8,
            PadAfterAchievement: 6,
            PadAfterContext: 4,
            PadAfterSignatures: 8,
            QrSize: 26),
        _ => new Metrics(
            FramePadding: 24,
            LogoHeight: 46,
            BrandNameSize: 15,
            MottoSize: 9,
            EyebrowSize: 11,
            TitleSize: 24,
            PresentedToSize: 10.5f,
            StudentNameSize: 38,
            AchievementSize: 11,
            AchievementWidth: 460,
            ContextSize: 9,
            FooterSize: 7.5f,
            SignatureBlankHeight: 30,
            SignatureNameSize: 10,
            SignatureTitleSize: 8.5f,
            ElectronicSignatureSize: 22,
            PadAfterBrand: 14,
            PadAfterTitle: 16,
            PadAfterPresentedTo: 4,
            PadAfterName: 16,
            PadAfterAchievement: 10,
            PadAfterContext: 18,
            PadAfterSignatures: 12,
            QrSize: 36)
    };

    /// <summary>
    /// Fallback colours passed to PrintTheme.ParseColor in BuildDocument; as expression-bodied
    /// properties they are read afresh on each access.
    /// </summary>
    private static QuestPDF.Infrastructure.Color DefaultPrimary => Colors.BlueGrey.Darken4;
    private static QuestPDF.Infrastructure.Color DefaultSecondary => Colors.Amber.Darken2;
}
