/*
 * Turns a ReportCardModel into an A4 terminal-report PDF using QuestPDF's fluent layout API.
 * BuildDocument resolves the theme colour and motto, then stacks the header, student information,
 * subjects table and remarks in one content column. It also draws a rotated tag in the page
 * foreground and a timestamped footer. Each private Compose method fills the container it is
 * handed and uses the shared PrintLayout and PrintTheme helpers for styling, so all sections look
 * alike. Most optional values that are missing print as "-".
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

public static class ReportCardPdfBuilder
{
    /// <summary>
    /// Renders the document from BuildDocument into PDF bytes in memory; BuildDocument itself
    /// returns the document without rendering it.
    /// </summary>
    public static byte[] Build(ReportCardModel model)
    {
        var document = BuildDocument(model);
        return document.GeneratePdf();
    }

    public static IDocument BuildDocument(ReportCardModel model)
    {
        // The resolved colour is shared by the header, section headings, name banner, table header
        // row and photo box.
        var primary = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);
        // A null, empty or whitespace-only motto is replaced by the fixed default text.
        var motto = string.IsNullOrWhiteSpace(model.SchoolMotto)
            ? "Education is key"
            : model.SchoolMotto;

        // A fresh value on every call, so two builds of the same model hand different seeds to
        // ComposeHeader.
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
                page.Size(PageSizes.A4);
                page.Margin(28);
                // Must come after Margin(28), which sets all four sides; in the reverse order the
                // left margin would fall back to 28.
                page.MarginLeft(40); // clear the rotated "Requested by" tag
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10.5f));
                // The foreground layer is drawn over the page content on every page.
                page.Foreground().Element(c => ComposeRequestedByTag(c, model));

                page.Content().Column(column =>
                {
                    column.Item().Element(c => PrintLayout.ComposeHeader(c, brand, primary, "Terminal Report", referenceSeed));

                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Student Information", primary));
                    column.Item().PaddingTop(6).Element(c => ComposeStudentNameBanner(c, model.StudentName, primary));
                    column.Item().PaddingTop(8).Element(c => ComposeStudentInfo(c, model, primary));

                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Assessment", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeSubjectsTable(c, model, primary));

                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Remarks", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeRemarks(c, model));
                });

                // The timestamp is UTC, taken when the footer is composed, not the school's local
                // time.
                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c, "End of Terminal Report", $"Generated: {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}"));
            });
        });
    }

    private static void ComposeStudentNameBanner(IContainer container, string name, Color primary)
    {
        // Invariant upper-casing keeps the banner identical whatever the server culture is.
        container.Background(primary).Padding(8).Text(name.ToUpperInvariant())
            .FontSize(15).Bold().FontColor(Colors.White).LetterSpacing(0.02f);
    }

    private static void ComposeStudentInfo(IContainer container, ReportCardModel model, Color primary)
    {
        var items = new List<InfoItem>
        {
            new("Admission No.", model.AdmissionNumber),
            new("Gender", model.StudentGender ?? "-"),
            new("Date of Birth", FormatDate(model.StudentDateOfBirth)),
            new("Age", model.StudentAge?.ToString() ?? "-"),
            new("Class", model.ClassName),
            new("Academic Year", model.AcademicYearName),
            new("Term", model.TermName),
            new("Attendance", FormatAttendance(model)),
        };
        // Position is added only when both the rank and the class size are present; otherwise the
        // grid has eight items.
        if (model.Position is { } pos && model.PositionOutOf is { } of)
            items.Add(new("Position", $"{pos} out of {of}"));

        container.Row(row =>
        {
            // Only the grid is relative, so it takes all width left after the 14-point spacer and
            // the fixed 90 by 110 photo box.
            row.RelativeItem(3).Element(c => PrintLayout.InfoGrid(c, 3, items));
            row.ConstantItem(14);
            row.ConstantItem(90).Height(110).Element(photo =>
                PrintLayout.PhotoBox(photo, model.StudentPhoto, PrintTheme.GetInitials(model.StudentName), primary));
        });
    }

    private static string FormatDate(DateTime? date)
        => date?.ToString("dd MMM yyyy") ?? "-";

    private static string FormatAttendance(ReportCardModel model)
    {
        // The decimal cast keeps the fraction until formatting, where "0" rounds it: 2 of 3 days
        // gives 66.67 and prints "2/3 (67%)". A null or zero total skips the percentage and avoids
        // dividing by zero.
        if (model is { AttendanceDaysPresent: { } days, AttendanceTotalSchoolDays: { } total } && total > 0)
        {
            var rate = (decimal)days * 100 / total;
            return $"{days}/{total} ({rate:0}%)";
        }
        // Falls back to the day count alone, such as "12 days", or "-" when that is missing too.
        return model?.AttendanceDaysPresent is { } d ? $"{d} days" : "-";
    }

    private static void ComposeSubjectsTable(IContainer container, ReportCardModel model, Color primary)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // Ten relative parts in all, so Subject and Remark each get 30% of the width and
                // each score column gets 10%.
                columns.RelativeColumn(3);
                columns.RelativeColumn(1);
                columns.RelativeColumn(1);
                columns.RelativeColumn(1);
                columns.RelativeColumn(1);
                columns.RelativeColumn(3);
            });

            table.Header(header =>
            {
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Subject");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignCenter().Text("Class");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignCenter().Text("Exam");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignCenter().Text("Total");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).AlignCenter().Text("Grade");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Remark");
            });

            // An index loop gives the row parity: even rows are white and odd rows use the neutral
            // stripe, so the first row is always white.
            for (var index = 0; index < model.Subjects.Count; index++)
            {
                ReportCardSubjectRow subject = model.Subjects[index];
                var background = index % 2 == 0 ? Colors.White : PrintTheme.NeutralStripe;

                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).Text(subject.SubjectName)
                    .FontColor(Colors.Black);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).AlignCenter()
                    .Text(Format(subject.ClassWork)).FontColor(Colors.Black);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).AlignCenter()
                    .Text(Format(subject.Exam)).FontColor(Colors.Black);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).AlignCenter()
                    .Text(Format(subject.TotalScore)).FontColor(Colors.Black);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background)).AlignCenter()
                    .Text(subject.Grade ?? "-").FontColor(Colors.Black);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, background))
                    .Text(subject.Remark ?? "-").FontColor(Colors.Black);
            }
        });
    }

    private static void ComposeRemarks(IContainer container, ReportCardModel model)
    {
        // Conduct, Interest and Attitude sit side by side with dividing right borders, and the
        // teacher's remarks span the full width below them.
        container.Border(1).BorderColor(Colors.Grey.Lighten2).Column(column =>
        {
            column.Item().Row(row =>
            {
                row.RelativeItem().Element(c => PrintLayout.Cell(c, "Conduct", model.Conduct ?? "-", borderRight: true));
                row.RelativeItem().Element(c => PrintLayout.Cell(c, "Interest", model.Interest ?? "-", borderRight: true));
                row.RelativeItem().Element(c => PrintLayout.Cell(c, "Attitude", model.Attitude ?? "-"));
            });
            column.Item().Element(c => PrintLayout.Cell(c, "Teacher's Remarks", model.TeachersRemarks ?? "-"));
        });
    }

    /// <summary>
    /// RotateLeft turns the label a quarter turn so it runs up the page edge inside the widened
    /// left margin.
    /// </summary>
    private static void ComposeRequestedByTag(IContainer container, ReportCardModel model) =>
        container.RotateLeft().Text(model.RequestedByLabel)
            .FontSize(8.5f).FontColor(Colors.Grey.Lighten1);

    /// <summary>
    /// Scores show one decimal place, so 72 prints as "72.0", and a missing score prints "-".
    /// </summary>
    private static string Format(decimal? value) => value?.ToString("0.0") ?? "-";
}
