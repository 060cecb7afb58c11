using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

/// <summary>
/// Timetable-grid PDF renderer (days as rows, periods as columns, subject / teacher / room
/// per cell - the layout a school wants printed and posted).
///
/// The grid is laid out on a single landscape page. Day rows stretch to fill the page height
/// within fixed limits, and cell text is scaled up on A3.
/// </summary>
public static class TimetableGridPdfBuilder
{
    private const float HeaderBlockHeight = 150f;
    private const float SubtitleLineHeight = 30f;
    private const float GridTopPadding = 14f;
    private const float FooterBlockHeight = 40f;
    private const float GridHeaderRowHeight = 55f;
    private const float MinDayRowHeight = 36f;

    private static readonly Dictionary<int, string> DayNames = new()
    {
        [0] = "Sunday",
        [1] = "Monday",
        [2] = "Tuesday",
        [3] = "Wednesday",
        [4] = "Thursday",
        [5] = "Friday",
        [6] = "Saturday",
        [7] = "Sunday"
    };

    public static byte[] Build(TimetableGridModel model, TimetablePaperSize paperSize = TimetablePaperSize.A4)
        => BuildDocument(model, paperSize).GeneratePdf();

    public static IDocument BuildDocument(TimetableGridModel model, TimetablePaperSize paperSize = TimetablePaperSize.A4)
    {
        PrintFonts.Register();
        var primary = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);
        var motto = string.IsNullOrWhiteSpace(model.SchoolMotto) ? "Education is key" : model.SchoolMotto!;
        // One reference value is generated per document, so two renders of the same model carry
        // different references.
        var referenceSeed = Guid.NewGuid();

        var brand = new PrintBrand
        {
            SchoolName = model.SchoolName,
            Motto = motto,
            Address = model.SchoolAddress,
            Phone = model.SchoolPhone,
            Email = model.SchoolEmail,
            Logo = model.SchoolLogo
        };

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                // A3 landscape is selectable when the periods outgrow the width of A4 landscape.
                page.Size(paperSize == TimetablePaperSize.A3 ? PageSizes.A3.Landscape() : PageSizes.A4.Landscape());
                page.Margin(24, Unit.Point);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(9));

                page.Content().Column(column =>
                {
                    column.Item().Element(c => PrintLayout.ComposeHeader(c, brand, primary, $"Timetable - {model.ClassName}", referenceSeed));
                    column.Item().PaddingTop(4).Text($"{model.AcademicYearName}  •  {model.TermName}").FontSize(9).FontColor(Colors.Grey.Darken1);
                    column.Item().PaddingTop(GridTopPadding).Element(c => ComposeGrid(c, model, primary, paperSize));
                });

                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c, "For printing and posting in the classroom or on a notice board.",
                    $"Generated on {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}"));
            });
        });
    }

    private static void ComposeGrid(IContainer container, TimetableGridModel model, Color primary, TimetablePaperSize paperSize)
    {
        // Day rows grow to fill the available page height (capped at maxDayRowHeight), so the grid
        // reads proportionally rather than leaving a large empty band at the bottom of the page. The
        // printable area inside the margins is 794x547pt on A4 landscape and 1123x794pt on A3 landscape.
        var pageHeight = paperSize == TimetablePaperSize.A3 ? 794f : 547f;
        var maxDayRowHeight = paperSize == TimetablePaperSize.A3 ? 110f : 70f;
        // The subtracted constants are estimates of the page chrome above and below the day rows.
        // On A4 this leaves 547 - 150 - 30 - 14 - 40 - 55 = 258pt, so five days get 51.6pt each,
        // while ten days would clamp up to the 36pt minimum.
        var availableForDayRows = pageHeight - HeaderBlockHeight - SubtitleLineHeight - GridTopPadding - FooterBlockHeight - GridHeaderRowHeight;
        // Math.Max guards against dividing by zero when there are no days. The clamp keeps a few
        // days from producing huge rows and keeps many days from shrinking rows below readable
        // height.
        var dayRowHeight = Math.Clamp(availableForDayRows / Math.Max(1, model.Days.Count), MinDayRowHeight, maxDayRowHeight);
        // A3's larger page needs proportionally larger cell text to keep the same visual ratio as A4.
        var fontScale = paperSize == TimetablePaperSize.A3 ? 1.3f : 1f;

        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // The day column gets weight 2 against 3 for each teaching period, and break
                // columns take a fixed 28pt out of the width first.
                columns.RelativeColumn(2); // Day column
                foreach (var period in model.Periods)
                {
                    if (period.IsTeachingPeriod)
                    {
                        columns.RelativeColumn(3);
                    }
                    else
                    {
                        // Break/Lunch strips stay narrow with a fixed width.
                        columns.ConstantColumn(28);
                    }
                }
            });

            table.Header(header =>
            {
                // MinHeight matches GridHeaderRowHeight, which the height budget in ComposeGrid
                // subtracts. Changing one without the other skews the day-row sizing.
                header.Cell().Element(c => GridHeaderCell(c, primary)).MinHeight(GridHeaderRowHeight).AlignCenter().AlignMiddle().Text("Day");
                foreach (var period in model.Periods)
                {
                    var headerCell = header.Cell().Element(c => GridHeaderCell(c, primary)).MinHeight(GridHeaderRowHeight).AlignCenter().AlignMiddle();
                    if (period.IsTeachingPeriod)
                    {
                        headerCell.Column(col =>
                        {
                            col.Item().AlignCenter().Text(period.PeriodName).FontSize(9 * fontScale).Bold();
                            col.Item().AlignCenter().Text(period.TimeRange).FontSize(7.5f * fontScale);
                        });
                    }
                    else
                    {
                        // Non-teaching columns still need a header cell so that header cells line
                        // up one-to-one with the defined columns.
                        headerCell.Text(string.Empty);
                    }
                }
            });

            for (var d = 0; d < model.Days.Count; d++)
            {
                var day = model.Days[d];
                // Rows alternate background by index, so the first day row is white.
                var background = d % 2 == 0 ? Colors.White : Colors.Grey.Lighten5;

                // The day key must exist in DayNames (0 to 7), otherwise the indexer throws
                // KeyNotFoundException.
                table.Cell().Element(c => GridBodyCell(c, background)).MinHeight(dayRowHeight).AlignCenter().AlignMiddle().Text(DayNames[day]).FontSize(9 * fontScale).Bold();

                foreach (var period in model.Periods)
                {
                    if (!period.IsTeachingPeriod)
                    {
                        // The strip spans every day row, so emitting it on any later row would add
                        // an extra cell and shift the table's cell flow. Later rows skip it, and
                        // the table places the next teaching cell after the spanned column.
                        if (d == 0)
                        {
                            // Break/Lunch strip: one cell spanning every day row,
                            // rotated, only emitted once (on the first day row).
                            table.Cell().RowSpan((uint)model.Days.Count).Element(c => GridBodyCell(c, Colors.Grey.Lighten3)).AlignCenter().AlignMiddle().RotateLeft()
                                .Text(text =>
                                {
                                    text.Span(period.PeriodName).FontSize(8.5f * fontScale).Bold().FontColor(Colors.Grey.Darken2);
                                    text.Span($"  ({period.TimeRange})").FontSize(7.5f * fontScale).FontColor(Colors.Grey.Darken2);
                                });
                        }

                        continue;
                    }

                    table.Cell().Element(c => GridBodyCell(c, background)).MinHeight(dayRowHeight).AlignCenter().AlignMiddle().Element(cell =>
                    {
                        // A missing slot still emits the bordered, shaded cell, so the grid stays
                        // rectangular and the column count per row is unchanged.
                        if (!period.Cells.TryGetValue(day, out var slot))
                        {
                            return; // empty cell - no slot for this day/period pair
                        }

                        cell.Column(col =>
                        {
                            col.Item().AlignCenter().Text(slot.SubjectName).FontSize(8.5f * fontScale).SemiBold();
                            if (!string.IsNullOrWhiteSpace(slot.TeacherName))
                            {
                                col.Item().AlignCenter().Text(slot.TeacherName).FontSize(7.5f * fontScale).FontColor(Colors.Grey.Darken1);
                            }
                            if (!string.IsNullOrWhiteSpace(slot.RoomLabel))
                            {
                                col.Item().AlignCenter().Text(slot.RoomLabel).FontSize(7 * fontScale).FontColor(Colors.Grey.Darken1);
                            }
                        });
                    });
                }
            }
        });
    }

    private static IContainer GridHeaderCell(IContainer container, Color background)
        => container.Background(background).BorderColor(Colors.Grey.Lighten4).BorderRight(1).Padding(5).DefaultTextStyle(x => x.FontColor(Colors.White).FontSize(9).Bold());

    private static IContainer GridBodyCell(IContainer container, Color background)
        => container.Background(background).BorderColor(Colors.Grey.Lighten3).BorderRight(1).BorderBottom(1).Padding(5);
}
