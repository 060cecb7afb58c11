using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Students;

/// <summary>
/// Student backup service.
///
/// Generates a school-colored (no logo) Excel file for a specific list of
/// students. The school's primary/secondary colors from branding are used
/// for the header fill and alternating row fill.
///
/// Used only by the bulk "Download Excel" action for a selected set of
/// students.
/// </summary>
public class BulkStudentExcelService : IBulkStudentExcelService
{
    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;

    public BulkStudentExcelService(
        IApplicationDbContext db,
        IFileProxyService files)
    {
        _db = db;
        _files = files;
    }

    /// <summary>
    /// The same span is given to the upload and used for the returned expiry.
    /// </summary>
    private static readonly TimeSpan DownloadLinkLifetime = TimeSpan.FromMinutes(20);

    public async Task<Result<FileDownloadDto>> GenerateAsync(
        Guid schoolId,
        IReadOnlyList<Guid> studentIds,
        string actorName,
        CancellationToken cancellationToken = default)
    {
        // An empty list is refused before any database call.
        if (studentIds.Count == 0)
            return Result<FileDownloadDto>.Failure("No student IDs provided.");

        // ── Load school for branding + title row ────────────────────────
        var school = await _db.Schools
            .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);

        if (school is null)
            return Result<FileDownloadDto>.Failure("School not found.");

        // Branding colors fall back to defaults so we always have a
        // valid header even if the school has not configured one.
        var primaryHex   = school.PrimaryColor   ?? "#EA580C"; // orange-600
        var secondaryHex = school.SecondaryColor ?? "#FFF7ED"; // orange-50

        // ── Load students ───────────────────────────────────────────────
        var students = await _db.Students
            .Include(s => s.CurrentClass)
            .Where(s => studentIds.Contains(s.Id) && s.SchoolId == schoolId)
            .OrderBy(s => s.LastName)
            .ThenBy(s => s.FirstName)
            .ToListAsync(cancellationToken);

        // This also covers a list made up only of IDs from other schools, which yields no rows and
        // no file.
        if (students.Count == 0)
            return Result<FileDownloadDto>.Failure("No matching students found.");

        // ── Build workbook ──────────────────────────────────────────────
        using var workbook = new XLWorkbook();
        var ws = workbook.Worksheets.Add("Students");

        // Column headers
        var headers = new[]
        {
            "Admission No.", "First Name", "Last Name", "Other Names", "Date of Birth", "Gender",
            "Religion", "Status", "Class", "Mother's Name", "Mother's Phone", "Father's Name",
            "Father's Phone", "Address", "Emergency Name", "Emergency Phone", "Emergency Relationship","Emergency Address", "WhatsApp Number", "Notes"
        };

        for (var c = 0; c < headers.Length; c++)
            ws.Cell(1, c + 1).Value = headers[c];

        // Bold header row with school primary color fill
        var headerRange = ws.Range(1, 1, 1, headers.Length);
        headerRange.Style.Font.Bold = true;
        // FromHtml parses the stored colour string, so a malformed value in branding fails here
        // rather than falling back to the default.
        headerRange.Style.Fill.BackgroundColor = XLColor.FromHtml(primaryHex);
        headerRange.Style.Font.FontColor = XLColor.White;
        headerRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

        // Data rows
        var row = 2;
        foreach (var s in students)
        {
            ws.Cell(row, 1).Value  = s.AdmissionNumber;
            ws.Cell(row, 2).Value  = s.FirstName;
            ws.Cell(row, 3).Value  = s.LastName;
            ws.Cell(row, 4).Value  = s.OtherNames ?? string.Empty;
            // Written as text in day-month-year order, so the cell stays a string and does not
            // become a spreadsheet date.
            ws.Cell(row, 5).Value  = s.DateOfBirth.ToString("dd/MM/yyyy");
            ws.Cell(row, 6).Value  = s.Gender;
            ws.Cell(row, 7).Value  = s.Religion ?? string.Empty;
            ws.Cell(row, 8).Value  = s.Status.ToString();
            ws.Cell(row, 9).Value  = s.CurrentClass?.ClassName ?? string.Empty;
            ws.Cell(row, 10).Value = s.MotherName ?? string.Empty;
            ws.Cell(row, 11).Value = s.MotherNumber ?? string.Empty;
            ws.Cell(row, 12).Value = s.FatherName ?? string.Empty;
            ws.Cell(row, 13).Value = s.FatherNumber ?? string.Empty;
            ws.Cell(row, 14).Value = s.Address ?? string.Empty;
            ws.Cell(row, 15).Value = s.EmergencyName;
            ws.Cell(row, 16).Value = s.EmergencyNumber;
            ws.Cell(row, 17).Value = s.EmergencyRelationship;
            ws.Cell(row, 18).Value = s.EmergencyAddress ?? string.Empty;
            ws.Cell(row, 19).Value = s.WhatsAppNumber ?? string.Empty;
            ws.Cell(row, 20).Value = s.Notes ?? string.Empty;

            // Alternate row fill uses the school's secondary color (lighter)
            if (row % 2 == 0)
                ws.Range(row, 1, row, headers.Length).Style.Fill.BackgroundColor =
                    XLColor.FromHtml(secondaryHex);

            row++;
        }

        // Widths are fitted before the title row exists, so the long title text does not widen
        // column one.
        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);

        // ── Stamp an attribution cell above the header row ─────────────
        ws.Row(1).InsertRowsAbove(1);
        var stamp = ws.Cell(1, 1);
        stamp.Value = $"{school.Name} — Student Export ({DateTimeOffset.UtcNow:dd MMM yyyy})";
        stamp.Style.Font.Bold = true;
        stamp.Style.Font.FontSize = 13;
        // The merge spans the same width as the header, so the title reads across all twenty
        // columns.
        ws.Range(1, 1, 1, headers.Length).Merge();

        using var ms = new MemoryStream();
        workbook.SaveAs(ms);

        // ── Upload the finished workbook and return a download URL ──
        var fileName = $"students-{DateTimeOffset.UtcNow:yyyyMMdd-HHmmss}.xlsx";
        var url = await _files.UploadAsync(
            schoolId,
            new MemoryStream(ms.ToArray()),
            "student-excel-bulk",
            fileName,
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            DownloadLinkLifetime,
            cancellationToken);

        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = url,
            ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime)
        });
    }
}
