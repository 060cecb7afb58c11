/*
 * Builds an Excel export of the chosen staff members for one school and returns a short-lived
 * download link to it. GenerateAsync checks its input and loads the school and the matching staff,
 * ordered by last name and then first name. It lays out a worksheet with a title row, a header row
 * in the school's colours and one row per staff member. It then saves the workbook to memory and
 * hands the bytes to the file proxy. That upload's key and expiry go back to the caller as a
 * FileDownloadDto.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using ClosedXML.Excel;

namespace RalleTo.Application.StaffMembers;

public class BulkStaffExcelService : IBulkStaffExcelService
{
    /// <summary>
    /// The same lifetime goes to the upload and to the reported ExpiresAt, so the two stay in step.
    /// </summary>
    private static readonly TimeSpan DownloadLinkLifetime = TimeSpan.FromMinutes(20);

    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;

    public BulkStaffExcelService(IApplicationDbContext db, IFileProxyService files)
    {
        _db = db;
        _files = files;
    }

    public async Task<Result<FileDownloadDto>> GenerateAsync(
        Guid schoolId,
        IReadOnlyList<Guid> staffIds,
        string actorName,
        CancellationToken cancellationToken = default)
    {
        // Returns before any database query when the list is empty.
        if (staffIds.Count == 0)
            return Result<FileDownloadDto>.Failure("No staff IDs provided.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null)
            return Result<FileDownloadDto>.Failure("School not found.");

        // Schools without their own colours fall back to these fixed hex values for the header and
        // the shaded rows.
        var primaryHex = school.PrimaryColor ?? "#EA580C";
        var secondaryHex = school.SecondaryColor ?? "#FFF7ED";

        // Filtering on schoolId as well drops IDs that belong to other schools, and IDs with no
        // match are skipped. Only a result with no matches at all fails.
        var allStaff = await _db.Staff
            .Where(s => staffIds.Contains(s.Id) && s.SchoolId == schoolId)
            .OrderBy(s => s.LastName)
            .ThenBy(s => s.FirstName)
            .ToListAsync(cancellationToken);

        if (allStaff.Count == 0)
            return Result<FileDownloadDto>.Failure("No matching staff members found.");

        using var wb = new XLWorkbook();
        var ws = wb.Worksheets.Add("Staff");
        ws.Row(1).Height = 24;
        var titleCell = ws.Cell(1, 1);
        titleCell.Value = $"{school.Name} — Staff Export — {DateTimeOffset.UtcNow:dd MMM yyyy}";
        titleCell.Style.Font.Bold = true;
        titleCell.Style.Font.FontSize = 13;
        ws.Range(1, 1, 1, 13).Merge();

        string[] headers =
        [
            "Employee No.", "First Name", "Last Name", "Gender", "Type", "Status",
            "Email", "Phone Number", "Address", "Emergency Name", "Emergency Phone", "Notes"
        ];

        for (var h = 0; h < headers.Length; h++)
        {
            var hCell = ws.Cell(2, h + 1);
            hCell.Value = headers[h];
            hCell.Style.Fill.BackgroundColor = XLColor.FromHtml(primaryHex);
            hCell.Style.Font.FontColor = XLColor.White;
            hCell.Style.Font.Bold = true;
        }

        var altFill = XLColor.FromHtml(secondaryHex);
        for (var r = 0; r < allStaff.Count; r++)
        {
            // Row 1 holds the title and row 2 the headers, so data starts at row 3. With r = 1,
            // row 4 is the first shaded row, and every other row is shaded after that.
            var row = r + 3;
            var s = allStaff[r];
            var rowRange = ws.Row(row);
            if (r % 2 == 1) rowRange.Style.Fill.BackgroundColor = altFill;

            ws.Cell(row, 1).Value = s.EmployeeNumber;
            ws.Cell(row, 2).Value = s.FirstName;
            ws.Cell(row, 3).Value = s.LastName;
            ws.Cell(row, 4).Value = s.Gender;
            ws.Cell(row, 5).Value = s.IsTeacher ? "Teaching" : "Non-Teaching";
            ws.Cell(row, 6).Value = s.Status.ToString();
            ws.Cell(row, 7).Value = s.Email;
            ws.Cell(row, 8).Value = s.PhoneNumber ?? "";
            ws.Cell(row, 9).Value = s.Address ?? "";
            ws.Cell(row, 10).Value = s.EmergencyName ?? "";
            ws.Cell(row, 11).Value = s.EmergencyNumber ?? "";
            ws.Cell(row, 12).Value = s.Notes ?? "";
        }

        // This runs after every cell is filled, so column widths fit the data as well as the
        // headers.
        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(2);

        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        // Saving leaves the stream at its end, so it is rewound for the upload to read from the
        // start.
        ms.Position = 0;

        var downloadKey = await _files.UploadAsync(
            schoolId,
            ms,
            "staff-excel",
            "Staff Export.xlsx",
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            DownloadLinkLifetime,
            cancellationToken);

        // DownloadUrl carries whatever key UploadAsync returned. ExpiresAt is worked out after the
        // upload, so it can fall slightly after the real expiry.
        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = downloadKey,
            ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime)
        });
    }
}
