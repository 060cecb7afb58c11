/*
 * Turns a StudentDataModel into an A4 PDF of one student's record using QuestPDF. Build renders
 * the document that BuildDocument describes. BuildDocument resolves the theme color and motto,
 * then lays out a header and fixed sections for student, parental and emergency details. It adds
 * certificate and notes sections only when the model has data for them. Private Compose helpers
 * draw each section through PrintLayout, a rotated requested-by tag sits in the page foreground,
 * and a footer stamps the generation time.
 */
using EvvoRix.Reports;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvoRix.Reports;

public static class StudentDataPdfBuilder
{
    /// <summary>
    /// Only this entry point produces bytes, while BuildDocument returns the unrendered document
    /// for callers that need it.
    /// </summary>
    public static byte[] Build(StudentDataModel model)
    {
        IDocument document = BuildDocument(model);
        return document.GeneratePdf();
    }

    public static IDocument BuildDocument(StudentDataModel model)
    {
        // The second argument is the fallback handed to ParseColor. The resulting color is
        // threaded through the header, headings, photo box and certificate table header.
        Color primary = PrintTheme.ParseColor(model.PrimaryColor, PrintTheme.DefaultPrimary);
        string motto = string.IsNullOrWhiteSpace(model.SchoolMotto) ? "Education is key" : model.SchoolMotto;
        // A new GUID is made on every call, so two builds of the same model pass different seeds
        // to ComposeHeader.
        Guid referenceSeed = Guid.NewGuid();

        PrintBrand brand = new()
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
                // Margin sets all four sides first, and MarginLeft then overrides only the left to
                // 40. Swapping the two calls would reset the left margin to 28.
                page.Margin(28);
                page.MarginLeft(40);
                page.DefaultTextStyle(x => x.FontFamily("Sora").FontSize(10.5f));

                // The foreground layer is drawn above the page content on every page, so the tag
                // repeats if the document runs past one page.
                page.Foreground().Element(c => ComposeRequestedByTag(c, model));

                page.Content().Column(column =>
                {
                    column.Item().Element(c => PrintLayout.ComposeHeader(c, brand, primary, "Student Details", referenceSeed));

                    // Student Information
                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Student Information", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeStudentInfo(c, model, primary));

                    // Parental Details
                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Parental Details", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeParentalDetails(c, model));

                    // Emergency Contact
                    column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Emergency Contact", primary));
                    column.Item().PaddingTop(8).Element(c => ComposeEmergencyContact(c, model));

                    // Certificates (optional)
                    if (model.Certificates is not null && model.Certificates.Count > 0)
                    {
                        column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Certificates", primary));
                        column.Item().PaddingTop(8).Element(c => ComposeCertificates(c, model, primary));
                    }

                    // Administrative Notes (optional)
                    if (!string.IsNullOrWhiteSpace(model.Notes))
                    {
                        column.Item().PaddingTop(14).Element(c => PrintLayout.SectionHeading(c, "Administrative Notes", primary));
                        // The notes text is printed as given inside a light grey bordered box,
                        // with no trimming.
                        column.Item().PaddingTop(8).Border(1)
                            .BorderColor(Colors.Grey.Lighten2)
                            .Padding(10).Text(model.Notes).FontSize(10.5f);
                    }
                });

                // The timestamp is read in UTC, not local time, when the footer is composed. It is
                // formatted as day, abbreviated month, four-digit year and 24-hour time.
                page.Footer().PaddingTop(8).Element(c => PrintLayout.Footer(
                    c, "End of Document", $"Generated: {DateTimeOffset.UtcNow:dd MMM yyyy HH:mm}"));
            });
        });
    }

    private static void ComposeStudentInfo(IContainer container, StudentDataModel model, Color primary)
    {
        container.Row(row =>
        {
            // Relative width 3 is the only relative item in this row, so the grid takes all width
            // left after the 14-point gap and the 90-point photo column.
            row.RelativeItem(3).Element(c => PrintLayout.InfoGrid(c, 3,
            [
                new InfoItem("Name", model.StudentName),
                new InfoItem("Admission No.", model.AdmissionNumber),
                new InfoItem("Status", model.Status),
                new InfoItem("Gender", model.Gender),
                new InfoItem("Date of Birth", model.DateOfBirth.ToString("dd MMM yyyy")),
                new InfoItem("Class", model.ClassName),
            ]));

            row.ConstantItem(14);

            // The photo area is fixed at 90 by 110 points, and initials derived from the student
            // name are passed alongside the photo.
            row.ConstantItem(90).Height(110).Element(photo =>
                PrintLayout.PhotoBox(photo, model.StudentPhoto, PrintTheme.GetInitials(model.StudentName), primary));
        });
    }

    private static void ComposeParentalDetails(IContainer container, StudentDataModel model)
    {
        // Missing parent names and numbers print as N/A, while Address is passed straight through.
        container.Border(1).BorderColor(Colors.Grey.Lighten2).Column(column =>
        {
            column.Item().Row(row =>
            {
                // borderRight on the left cell draws the divider between the two halves of the
                // row.
                row.RelativeItem(1).Element(c => PrintLayout.Cell(c, "Father's Name", model.FatherName ?? "N/A", borderRight: true));
                row.RelativeItem(1).Element(c => PrintLayout.Cell(c, "Mother's Name", model.MotherName ?? "N/A"));
            });
            column.Item().Row(row =>
            {
                row.RelativeItem(1).Element(c => PrintLayout.Cell(c, "Father's Number", model.FatherNumber ?? "N/A", borderRight: true));
                row.RelativeItem(1).Element(c => PrintLayout.Cell(c, "Mother's Number", model.MotherNumber ?? "N/A"));
            });
            column.Item().Element(c => PrintLayout.Cell(c, "Residential Address", model.Address));
        });
    }

    private static void ComposeEmergencyContact(IContainer container, StudentDataModel model)
    {
        List<InfoItem> emergency = new()
        {
            new InfoItem("Contact Name", model.EmergencyName),
            new InfoItem("Relationship", model.EmergencyRelationship),
            new InfoItem("Phone Number", model.EmergencyNumber),
        };

        // Optional entries are appended after the three fixed ones, so the grid gets 3, 4 or 5
        // items. For example, it gets 5 when both address and WhatsApp are present.
        if (!string.IsNullOrWhiteSpace(model.EmergencyAddress))
            emergency.Add(new InfoItem("Address", model.EmergencyAddress!));

        if (!string.IsNullOrWhiteSpace(model.WhatsAppNumber))
            emergency.Add(new InfoItem("WhatsApp Number", model.WhatsAppNumber!));

        PrintLayout.InfoGrid(container, 3, emergency);
    }

    private static void ComposeCertificates(IContainer container, StudentDataModel model, Color primary)
    {
        container.Table(table =>
        {
            // The widths are split 3:2:2:3 out of 10. Title and certificate number each get 30% of
            // the table width, and type and year each get 20%.
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn(3);
                columns.RelativeColumn(2);
                columns.RelativeColumn(2);
                columns.RelativeColumn(3);
            });

            // QuestPDF repeats a table header on each page when the table spans pages.
            table.Header(header =>
            {
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Title");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Type");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Academic Year");
                header.Cell().Element(c => PrintLayout.TableHeaderCell(c, primary)).Text("Certificate No.");
            });

            for (int i = 0; i < model.Certificates!.Count; i++)
            {
                StudentDataCertificateRow cert = model.Certificates[i];
                // Row shading alternates by index: rows 0, 2 and 4 are white, and rows 1, 3 and 5
                // use the neutral stripe.
                Color rowBg = (i % 2 == 0) ? Colors.White : PrintTheme.NeutralStripe;

                table.Cell().Element(c => PrintLayout.TableBodyCell(c, rowBg)).Text(cert.Title).FontColor(Colors.Black);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, rowBg)).Text(cert.TypeLabel).FontColor(Colors.Black);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, rowBg)).Text(cert.AcademicYearName).FontColor(Colors.Black);
                table.Cell().Element(c => PrintLayout.TableBodyCell(c, rowBg)).Text(cert.CertificateNumber ?? "-").FontColor(Colors.Black);
            }
        });
    }

    private static void ComposeRequestedByTag(IContainer container, StudentDataModel model)
    {
        // RotateLeft turns the text 90 degrees counterclockwise, so the label reads bottom to top.
        container.RotateLeft().Text(model.RequestedByLabel)
            .FontSize(8.5f)
            .FontColor(Colors.Grey.Lighten1);
    }
}
