/*
 * Turns a StaffDataModel into an A4 PDF through QuestPDF's fluent API. Build wraps BuildDocument
 * and returns the generated bytes. BuildDocument lays out a header, staff, contact and emergency
 * sections, optional notes and a footer in one column, and draws a rotated requested-by tag on the
 * page foreground. Private compose helpers fill the staff, contact and tag areas, while the shared
 * headings, grids, cells and footer come from PrintLayout.
 */
using System;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

#nullable enable

namespace EvvoRix.Reports;

public static class StaffDataPdfBuilder
{
    /// <summary>
    /// Each call builds a new document, so each PDF gets its own reference seed and generation
    /// timestamp.
    /// </summary>
    public static byte[] Build(StaffDataModel model) => BuildDocument(model).GeneratePdf();

    public static IDocument BuildDocument(StaffDataModel model)
    {
        var primary = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);
        // A null, empty or whitespace-only motto falls back to the fixed phrase.
        var motto = string.IsNullOrWhiteSpace(model.SchoolMotto)
            ? "Education is key"
            : model.SchoolMotto!;
        // Drawn once, outside the page callbacks, so every header drawn for this IDocument gets
        // the same value.
        var referenceSeed = Guid.NewGuid();

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(28);
                // This must follow Margin(28), which sets all four sides; the page ends up with 40
                // points on the left and 28 on the other sides.
                page.MarginLeft(40);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10.5f));

                var brand = new PrintBrand
                {
                    SchoolName = model.SchoolName,
                    Motto = motto,
                    Address = model.SchoolAddress,
                    Phone = model.SchoolPhone,
                    Email = model.SchoolEmail,
                    Logo = model.SchoolLogo,
                };

                // The foreground layer is drawn over the content, so the tag takes no space in the
                // column below.
                page.Foreground().Element(c => ComposeRequestedByTag(c, model));

                page.Content().Column(column =>
                {
                    column.Item().Element(c => PrintLayout.ComposeHeader(
                        c, brand, primary, "Staff Details", referenceSeed));

                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Staff Information", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeStaffInfo(c, model, primary));

                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Contact Information", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeContactInfo(c, model));

                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Emergency Contact", primary));
                    column.Item().PaddingTop(8).Element(c => PrintLayout.InfoGrid(c, 2,
                    [
                        new InfoItem("Contact Name", model.EmergencyName),
                        new InfoItem("Phone Number", model.EmergencyNumber),
                    ]));

                    // Whitespace-only notes skip both the heading and the bordered box.
                    if (!string.IsNullOrWhiteSpace(model.Notes))
                    {
                        column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Administrative Notes", primary));
                        column.Item().PaddingTop(8).Border(1).BorderColor(Colors.Grey.Lighten2).Padding(10)
                            .Text(model.Notes)
                            .FontSize(10.5f);
                    }
                });

                // The timestamp is taken in UTC as day, abbreviated month, year and 24-hour time.
                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c, "End of Document", $"Generated: {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}"));
            });
        });
    }

    private static void ComposeStaffInfo(IContainer container, StaffDataModel model, Color primary)
    {
        container.Row(row =>
        {
            // As the row's only relative item it takes all width left after the two constant
            // items, which use 104 points.
            row.RelativeItem(3).Element(c => PrintLayout.InfoGrid(c, 3,
            [
                new InfoItem("Name", model.StaffName),
                new InfoItem("Employee No.", model.EmployeeNumber),
                new InfoItem("Status", model.Status),
                new InfoItem("Gender", model.Gender),
                new InfoItem("Position", model.IsTeacher ? "Teacher" : "Staff"),
            ]));

            // An empty fixed item serves only as a 14-point gap between grid and photo.
            row.ConstantItem(14);

            // Fixed at 90 by 110 points; the staff name's initials are passed in alongside the
            // photo bytes, which may be null.
            row.ConstantItem(90)
               .Height(110)
               .Element(photo => PrintLayout.PhotoBox(
                    photo, model.StaffPhoto, PrintTheme.GetInitials(model.StaffName), primary));
        });
    }

    private static void ComposeContactInfo(IContainer container, StaffDataModel model)
    {
        container.Border(1).BorderColor(Colors.Grey.Lighten2).Column(column =>
        {
            column.Item().Row(row =>
            {
                // Only the left cell draws a right border, giving one divider between the two
                // halves; Email is required, so it has no fallback.
                row.RelativeItem(1).Element(c => PrintLayout.Cell(c, "Phone Number", model.PhoneNumber ?? "N/A", borderRight: true));
                row.RelativeItem(1).Element(c => PrintLayout.Cell(c, "Email Address", model.Email));
            });
            // The address sits alone in the second row and spans the full width.
            column.Item().Element(c => PrintLayout.Cell(c, "Residential Address", model.Address));
        });
    }

    private static void ComposeRequestedByTag(IContainer container, StaffDataModel model)
    {
        // The label turns 90 degrees counterclockwise and prints small and light grey.
        container.RotateLeft()
            .Text(model.RequestedByLabel)
            .FontSize(8.5f)
            .FontColor(Colors.Grey.Lighten1);
    }
}
