/*
 * Shared QuestPDF building blocks for printed school reports, each taking a container from the
 * caller and drawing one piece into it. ComposeHeader builds the page header and uses ComposeLogo,
 * which borrows PrintTheme.GetInitials when no logo image is given. InfoGrid lays out label/value
 * pairs row by row through Cell and EmptyCell. The two table helpers return the styled container
 * rather than drawing, so the caller adds the cell content.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

public static class PrintLayout
{
    /// <summary>
    /// Lays out three parts left to right: a 60-point square logo, a stretching block of school
    /// details, and a fixed 150-point block with the title, a reference and the generation date.
    /// </summary>
    public static void ComposeHeader(
        IContainer container,
        PrintBrand brand,
        Color primary,
        string documentTitle,
        Guid referenceSeed)
    {
        container.BorderBottom(2).BorderColor(primary).PaddingBottom(10).Row(row =>
        {
            row.ConstantItem(60).Height(60).Element(logo =>
                ComposeLogo(logo, brand.SchoolName, brand.Logo, primary));

            row.RelativeItem().PaddingLeft(12).Column(column =>
            {
                column.Item().Text(brand.SchoolName.ToUpperInvariant()).FontSize(18).Bold();
                if (!string.IsNullOrWhiteSpace(brand.Motto))
                    column.Item().Text($"\"{brand.Motto}\"").FontSize(9.5f).Italic().FontColor(Colors.Grey.Darken1);

                // Blank address, phone or email parts are dropped before joining, so no empty
                // separators show, and the line is skipped entirely when all three are blank.
                var contact = string.Join("  |  ", new[] { brand.Address, brand.Phone, brand.Email }
                    .Where(s => !string.IsNullOrWhiteSpace(s)));
                if (contact.Length > 0)
                    column.Item().PaddingTop(2).Text(contact).FontSize(8.5f).FontColor(Colors.Grey.Darken1);
            });

            row.ConstantItem(150).Column(column =>
            {
                column.Item().Background(primary).Padding(5).AlignRight()
                    .Text(documentTitle.ToUpperInvariant()).FontSize(9).Bold().FontColor(Colors.White);
                // The reference is the first four hex digits of the seed plus the current UTC time
                // to the minute, so the same seed printed in a later minute gets a different
                // reference.
                column.Item().PaddingTop(4).AlignRight()
                    .Text($"REF: {referenceSeed.ToString("N")[..4].ToUpperInvariant()}-{DateTimeOffset.UtcNow:yyyyMMddHHmm}")
                    .FontSize(7.5f).FontColor(Colors.Grey.Darken1);
                column.Item().AlignRight()
                    .Text($"Generated: {DateTimeOffset.UtcNow:dd MMM yyyy}")
                    .FontSize(7.5f).FontColor(Colors.Grey.Darken1);
            });
        });
    }

    /// <summary>
    /// A non-empty image byte array is scaled to fit the box; a null or zero-length one falls back
    /// to the school's initials on the primary colour.
    /// </summary>
    private static void ComposeLogo(IContainer container, string schoolName, byte[]? logo, Color primary)
    {
        if (logo is { Length: > 0 })
        {
            container.Image(logo).FitArea();
        }
        else
        {
            container.Background(primary).AlignCenter().AlignMiddle()
                .Text(PrintTheme.GetInitials(schoolName)).FontSize(20).Bold().FontColor(Colors.White);
        }
    }

    public static void SectionHeading(IContainer container, string label, Color primary)
    {
        container.Background(Colors.Grey.Lighten4).Padding(6)
            .Text(label.ToUpperInvariant()).FontSize(10).Bold().LetterSpacing(0.03f);
    }

    /// <summary>
    /// Chunks the items into rows of `columns` cells, e.g. five items with two columns give rows of
    /// 2, 2 and 1, the last padded with one empty cell so every row keeps the same widths. No items
    /// leaves just the outer border.
    /// </summary>
    public static void InfoGrid(IContainer container, int columns, IReadOnlyList<InfoItem> items)
    {
        container.Border(1).BorderColor(Colors.Grey.Lighten2).Column(column =>
        {
            for (var i = 0; i < items.Count; i += columns)
            {
                var rowItems = items.Skip(i).Take(columns).ToList();
                column.Item().Row(row =>
                {
                    for (var c = 0; c < columns; c++)
                    {
                        // The last cell in a row gets no right border because the grid's outer
                        // border already closes that edge.
                        var borderRight = c < columns - 1;
                        if (c < rowItems.Count)
                        {
                            var item = rowItems[c];
                            row.RelativeItem().Element(box => Cell(box, item.Label, item.Value, borderRight));
                        }
                        else
                        {
                            row.RelativeItem().Element(box => EmptyCell(box, borderRight));
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Every cell draws a bottom border to separate rows; the right border is optional so InfoGrid
    /// can omit it on the last column.
    /// </summary>
    public static void Cell(IContainer container, string label, string value, bool borderRight = false)
    {
        var cell = borderRight
            ? container.BorderBottom(1).BorderRight(1)
            : container.BorderBottom(1);

        cell.BorderColor(Colors.Grey.Lighten3).Padding(8).Column(col =>
        {
            col.Item().Text(label.ToUpperInvariant()).FontSize(8).Bold().FontColor(Colors.Grey.Darken2).LetterSpacing(0.02f);
            col.Item().PaddingTop(2).Text(value).FontSize(10.5f).SemiBold();
        });
    }

    public static void EmptyCell(IContainer container, bool borderRight = false)
    {
        var cell = borderRight
            ? container.BorderBottom(1).BorderRight(1)
            : container.BorderBottom(1);

        cell.BorderColor(Colors.Grey.Lighten3).Padding(8);
    }

    public static void StatCard(IContainer container, string label, string value, Color accent)
    {
        container.Background(Colors.Grey.Lighten5).Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).Column(col =>
        {
            col.Item().Text(label.ToUpperInvariant()).FontSize(8).Bold().FontColor(Colors.Grey.Darken2);
            col.Item().PaddingTop(3).Text(value).FontSize(15).Bold().FontColor(accent);
        });
    }

    /// <summary>
    /// Returns the styled container instead of drawing, so the caller's text inherits white bold
    /// 9-point as its default style.
    /// </summary>
    public static IContainer TableHeaderCell(IContainer container, Color background) =>
        container.Background(background).Padding(5).DefaultTextStyle(x => x.Bold().FontSize(9).FontColor(Colors.White));

    public static IContainer TableBodyCell(IContainer container, Color background) =>
        container.Background(background).BorderBottom(1).BorderColor(Colors.Grey.Lighten3).Padding(5);

    public static void StatusBadge(IContainer container, string text, Color background, Color foreground)
    {
        container
            .Background(background)
            .PaddingVertical(2)
            .PaddingHorizontal(5)
            .AlignCenter()
            .Text(text.ToUpperInvariant()).FontSize(7.5f).Bold().FontColor(foreground);
    }

    /// <summary>
    /// Same image-or-initials fallback as the header logo, but the caller supplies the initials and
    /// the fallback uses a grey background.
    /// </summary>
    public static void PhotoBox(IContainer container, byte[]? photo, string fallbackInitials, Color accent)
    {
        container.Border(1).BorderColor(accent).Padding(2).Element(inner =>
        {
            if (photo is { Length: > 0 })
            {
                inner.Image(photo).FitArea();
            }
            else
            {
                inner.Background(Colors.Grey.Lighten4).AlignCenter().AlignMiddle()
                    .Text(fallbackInitials).FontSize(20).Bold().FontColor(Colors.Grey.Darken2);
            }
        });
    }

    /// <summary>
    /// Only the left text is uppercased; the right text is printed as given.
    /// </summary>
    public static void Footer(IContainer container, string leftText, string rightText)
    {
        container.BorderTop(1).BorderColor(Colors.Grey.Lighten2).PaddingTop(5).Row(row =>
        {
            row.RelativeItem().Text(leftText.ToUpperInvariant()).FontSize(7.5f).Bold().FontColor(Colors.Grey.Darken1);
            row.RelativeItem().AlignRight().Text(rightText).FontSize(7.5f).FontColor(Colors.Grey.Darken1);
        });
    }
}
