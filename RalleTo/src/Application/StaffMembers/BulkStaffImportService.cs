/*
 * Produces downloadable staff-import workbooks and imports staff members from an uploaded .xlsx
 * file. GenerateTemplateAsync and GenerateTestFileAsync build a school-colored Staff sheet (plus
 * instructions or sample rows), upload it through the file proxy and return a short-lived download
 * link. ImportAsync reads the first worksheet, maps columns by header name, normalizes phone
 * numbers, validates every row and checks the plan's staff limit. Staff are created only when
 * nothing fails, in chunks inside one transaction delegate, each with a per-school employee number
 * from GenerateEmployeeNumberAsync. On any row or quota failure nothing is saved; instead
 * BuildAnnotatedErrorFile adds an Error column to the uploaded workbook, and that copy goes to the
 * failure notification.
 */
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.StaffMembers;

/// <summary>
/// The only instance fields are the four injected services; per-import data such as candidates,
/// errors and reserved employee numbers lives in locals, so nothing carries over between calls.
/// </summary>
public class BulkStaffImportService : IBulkStaffImportService
{
    /// <summary>
    /// Passed to the file proxy as the link lifetime and also used to compute ExpiresAt in the
    /// returned DTO, so both figures come from one value.
    /// </summary>
    private static readonly TimeSpan DownloadLinkLifetime = TimeSpan.FromMinutes(20);

    /// <summary>
    /// Number of staff added to the context before each SaveChangesAsync during import.
    /// </summary>
    private const int BatchSize = 100;
    /// <summary>
    /// Compared against lastRow - 1, the span of sheet rows after the header, so blank rows inside
    /// that span count too: a last used row of 2002 gives 2001 and is rejected.
    /// </summary>
    private const int MaxRows = 2000;
    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes; this also bounds the in-memory copy made while reading
    /// the upload.
    /// </summary>
    private const long MaxFileSizeBytes = 10 * 1024 * 1024;

    /// <summary>
    /// This order sets the column order of generated template and test sheets, and the example and
    /// test row arrays must follow the same positions; imports instead find columns by name, so
    /// uploaded columns may be reordered.
    /// </summary>
    private static readonly string[] Headers =
    [
        "First Name", "Last Name", "Gender", "Type", "Email", "Phone Number",
        "Address", "Emergency Name", "Emergency Phone", "WhatsApp Phone", "Notes",
    ];

    /// <summary>Headers that must have a non-blank value on every data row. Anything else is optional.</summary>
    private static readonly string[] RequiredHeaders =
    [
        "First Name", "Last Name", "Gender", "Email", "Phone Number",
        "Address", "Emergency Name", "Emergency Phone",
    ];

    /// <summary>
    /// Dependencies: the database context for schools and staff, file storage that returns download
    /// links, the per-row request validator, and the notifier that receives failed-import reports.
    /// </summary>
    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    private readonly IValidator<CreateStaffRequest> _validator;
    private readonly IBulkImportNotificationService _notifications;

    /// <summary>RequiredHeaders entries get a visible "*" suffix so the requirement is obvious at a glance.</summary>
    private static string DisplayHeader(string header) => RequiredHeaders.Contains(header) ? header + "*" : header;

    public BulkStaffImportService(IApplicationDbContext db, IFileProxyService files, IValidator<CreateStaffRequest> validator, IBulkImportNotificationService notifications)
    {
        _db = db;
        _files = files;
        _validator = validator;
        _notifications = notifications;
    }

    /// <summary>
    /// Builds the template workbook in memory, uploads it and returns its link; the only failure
    /// case is an unknown school.
    /// </summary>
    public async Task<Result<FileDownloadDto>> GenerateTemplateAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null) return Result<FileDownloadDto>.Failure("School not found.");

        // Falls back to fixed colors when the school has none set; the primary color fills header
        // cells and the secondary color stripes alternate example rows.
        var primaryHex = school.PrimaryColor ?? "#EA580C";
        var backgroundHex = school.SecondaryColor ?? "#FFF7ED";

        using var workbook = new XLWorkbook();

        var ws = workbook.Worksheets.Add("Staff");
        // Header cells follow Headers order, with required ones suffixed by * through
        // DisplayHeader; ImportAsync strips that suffix again when matching names.
        for (var c = 0; c < Headers.Length; c++)
        {
            var cell = ws.Cell(1, c + 1);
            cell.Value = DisplayHeader(Headers[c]);
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = XLColor.FromHtml(primaryHex);
            cell.Style.Font.FontColor = XLColor.White;
        }

        // Illustrative rows, styled as data + the standard striped report layout.
        string[][] exampleRows =
        [
            [
                "Kwame", "Asante", "Male", "Teaching", "kwame.asante@example.com", "244000010",
                "Accra, Ghana", "Abena Asante", "244000011", "244000010", ""
            ],
            [
                "Adjoa", "Darko", "Female", "Teaching", "adjoa.darko@example.com", "244000012",
                "Kumasi, Ghana", "Yaw Darko", "244000013", "", ""
            ],
            [
                "Kojo", "Frimpong", "Male", "Non-Teaching", "kojo.frimpong@example.com", "244000014",
                "Tema, Ghana", "Esi Frimpong", "244000015", "", "Front-desk / admin."
            ],
        ];

        // Example data starts at sheet row 2, and r % 2 == 1 shades only the second example, which
        // lands on sheet row 3.
        for (var r = 0; r < exampleRows.Length; r++)
        {
            var row = r + 2;
            for (var c = 0; c < exampleRows[r].Length; c++)
                ws.Cell(row, c + 1).Value = exampleRows[r][c];

            if (r % 2 == 1)
                ws.Range(row, 1, row, Headers.Length).Style.Fill.BackgroundColor = XLColor.FromHtml(backgroundHex);
        }

        // Sizing runs after all values are written so widths fit the examples, and freezing row 1
        // keeps the headers visible while scrolling.
        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);

        // Added after the Staff sheet so Staff stays first, which matters because ImportAsync
        // reads only the first worksheet.
        BuildInstructionsSheet(workbook, primaryHex);

        using var ms = new MemoryStream();
        workbook.SaveAs(ms);

        // A fresh MemoryStream over ms.ToArray() is passed because SaveAs leaves ms positioned at
        // its end, while the copy starts at position 0.
        var url = await _files.UploadAsync(
            schoolId,
            new MemoryStream(ms.ToArray()),
            "staff-bulk-import-template",
            "Renvovex Bulk Staff Add Template.xlsx",
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            DownloadLinkLifetime,
            cancellationToken);

        // ExpiresAt is taken from the current clock after the upload, using the same lifetime that
        // was passed to UploadAsync.
        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = url,
            ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime),
        });
    }

    /// <summary>
    /// Writes a Column/Rule table for people filling in the sheet; its wording has to be kept in
    /// step by hand with NormalizePhone, the Type parsing and RequiredHeaders, since nothing here
    /// reads it back.
    /// </summary>
    private static void BuildInstructionsSheet(XLWorkbook workbook, string primaryHex)
    {
        var wsInst = workbook.Worksheets.Add("Instructions");
        var instructions = new[]
        {
            ("First Name", "Required."),
            ("Last Name", "Required."),
            ("Gender", "Required. Use \"Male\" or \"Female\"."),
            ("Type", "Optional. Use \"Teaching\" or \"Non-Teaching\". Leave blank for Non-Teaching."),
            ("Email", "Required. Must be a valid email address."),
            ("Phone Number", "Required. Must be exactly 9 digits, excluding the leading 0 (e.g. 244000010 for 0244000010)."),
            ("Address", "Required."),
            ("Emergency Name", "Required."),
            ("Emergency Phone", "Required. Must be exactly 9 digits, excluding the leading 0 (e.g. 244000011 for 0244000011)."),
            ("WhatsApp Phone", "Optional - only if the staff member has WhatsApp. If provided, must be exactly 9 digits, excluding the leading 0 (e.g. 244000010 for 0244000010)."),
            ("Notes", "Optional."),
        };

        wsInst.Cell(1, 1).Value = "Column";
        wsInst.Cell(1, 2).Value = "Rule";
        wsInst.Range(1, 1, 1, 2).Style.Font.Bold = true;
        wsInst.Range(1, 1, 1, 2).Style.Fill.BackgroundColor = XLColor.FromHtml(primaryHex);
        wsInst.Range(1, 1, 1, 2).Style.Font.FontColor = XLColor.White;
        // The 11 rule entries fill sheet rows 2 to 12.
        for (var r = 0; r < instructions.Length; r++)
        {
            wsInst.Cell(r + 2, 1).Value = instructions[r].Item1;
            wsInst.Cell(r + 2, 2).Value = instructions[r].Item2;
        }

        // 11 entries + 3 gives row 14, leaving row 13 blank between the table and the merged
        // italic note.
        var noteRow = instructions.Length + 3;
        wsInst.Cell(noteRow, 1).Value = "Columns marked with * in the Staff sheet's header row are required. " +
            "Employee numbers are generated automatically - do not add a column for them. " +
            "Columns can be reordered, but don't rename, remove, or add columns to row 1 of the Staff sheet.";
        wsInst.Cell(noteRow, 1).Style.Font.Italic = true;
        wsInst.Range(noteRow, 1, noteRow, 2).Merge();

        wsInst.Columns().AdjustToContents();
    }

    /// <summary>
    /// Returns Failure, with no notification, for problems that stop reading: no file, oversized,
    /// unreadable, missing required columns, no rows or too many rows. Row and quota problems
    /// instead return Success with SuccessCount 0 and trigger the failure notification.
    /// </summary>
    public async Task<Result<BulkImportResultDto>> ImportAsync(Guid schoolId, Guid actorSchoolUserId, IFormFile file, CancellationToken cancellationToken = default)
    {
        // Checked before any database query so empty or oversized uploads are turned away first.
        if (file is null || file.Length == 0)
            return Result<BulkImportResultDto>.Failure("No file uploaded.");
        if (file.Length > MaxFileSizeBytes)
            return Result<BulkImportResultDto>.Failure("File must be 10MB or smaller.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null) return Result<BulkImportResultDto>.Failure("School not found.");

        XLWorkbook workbook;
        // Any exception while copying or parsing, such as a non-xlsx upload, becomes the same
        // user-facing message.
        try
        {
            using var stream = file.OpenReadStream();
            // OpenReadStream may hand back a non-seekable stream; XLWorkbook needs a seekable one, so
            // buffer it in memory first. Bounded by the 10MB size check above.
            var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer, cancellationToken);
            buffer.Position = 0;
            workbook = new XLWorkbook(buffer);
        }
        catch (Exception)
        {
            return Result<BulkImportResultDto>.Failure("Could not read the uploaded file. Make sure it's a valid .xlsx workbook.");
        }

        // The workbook stays open through validation because the failure path writes the Error
        // column into this same workbook before saving it.
        using (workbook)
        {
            // Only the first worksheet is read; any other sheets, such as the template's
            // Instructions sheet, are ignored.
            var ws = workbook.Worksheets.First();

            // Build the model from the *uploaded file's own header row*, matched by name (case-insensitive) - not from a separately-built set of headers.
            var headerRow = ws.Row(1);
            // With an empty header row, lastColumn is 0, the loop below does nothing and every
            // required header is then reported missing.
            var lastColumn = headerRow.LastCellUsed()?.Address.ColumnNumber ?? 0;
            var columnByHeader = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // Example: a header of "Email *" trims to "Email *", loses the star to become "Email
            // ", and the final TrimEnd gives "Email".
            for (var c = 1; c <= lastColumn; c++)
            {
                // Strip the "*" required-column marker the downloadable template adds to header names.
                var header = headerRow.Cell(c).GetString().Trim().TrimEnd('*').TrimEnd();
                // Blank header cells are ignored, and when a name appears twice the leftmost
                // column wins.
                if (!string.IsNullOrEmpty(header) && !columnByHeader.ContainsKey(header))
                    columnByHeader[header] = c;
            }

            // Only RequiredHeaders must be present; a missing optional column such as Notes or
            // WhatsApp Phone simply reads as blank through GetValue.
            var missingHeaders = RequiredHeaders.Where(h => !columnByHeader.ContainsKey(h)).ToList();
            if (missingHeaders.Count > 0)
                return Result<BulkImportResultDto>.Failure(
                    $"The uploaded file is missing required column(s): {string.Join(", ", missingHeaders)}. " +
                    "Download the template to see the expected format.");

            // LastRowUsed returns null for an empty sheet, which falls back to 1 (header only) and
            // yields the no-data failure.
            var lastRow = ws.LastRowUsed()?.RowNumber() ?? 1;
            if (lastRow <= 1)
                return Result<BulkImportResultDto>.Failure("No data rows found in the uploaded file.");
            if (lastRow - 1 > MaxRows)
                return Result<BulkImportResultDto>.Failure($"The file has too many rows (max {MaxRows}). Split it into multiple files.");

            // Normalize phone values here: hand the downstream validator only clean 10-digit strings with the
            // leading 0, and surface malformed values as a plain sentence in the error report rather than as a
            // raw FluentValidation message.
            static (string? Normalized, string? Error) NormalizePhone(string label, string raw, bool required)
            {
                // Everything except digits is stripped, so spaces, dashes or brackets are
                // tolerated: "024 400 0010" becomes "0244000010". A value carrying a country code
                // has more than 10 digits and falls through to the error.
                var digits = Regex.Replace(raw, "[^0-9]", "");
                if (digits.Length == 0)
                    return required ? (null, $"'{label}' is required.") : (null, null);

                // Accept either 9 digits without the leading 0 (244000001) or 10 digits with it (0244000001).
                if (digits.Length == 9)
                    return ("0" + digits, null);

                // A 10-digit value must start with 0, so "1244000010" is rejected by the final
                // return.
                if (digits.Length == 10 && digits[0] == '0')
                    return (digits, null);

                return (null, $"'{label}' must be exactly 9 digits, excluding the leading 0 (e.g. 244000001 for 0244000001).");
            }

            // Validate every row and collect annotated errors first - nothing is persisted until the whole file passes
            // (all-or-nothing).
            var candidates = new List<(int Row, CreateStaffRequest Request)>();
            var rowErrors = new List<BulkImportRowError>();

            // row is the 1-based sheet row number, and that is the number shown in row errors and
            // used to place text in the annotated file.
            for (var row = 2; row <= lastRow; row++)
            {
                // Reads a trimmed cell as text by header name and returns an empty string when the
                // column is absent.
                string GetValue(string header) => columnByHeader.TryGetValue(header, out var col) ? ws.Cell(row, col).GetString().Trim() : string.Empty;

                // All values are read before the blank-row check below, which looks only at
                // required fields, so a row with just Type, WhatsApp Phone or Notes filled is also
                // skipped without error.
                var firstName = GetValue("First Name");
                var lastName = GetValue("Last Name");
                var gender = GetValue("Gender");
                var typeRaw = GetValue("Type");
                var email = GetValue("Email");
                var phoneRaw = GetValue("Phone Number");
                var address = GetValue("Address");
                var emergencyName = GetValue("Emergency Name");
                var emergencyNumberRaw = GetValue("Emergency Phone");
                var whatsAppRaw = GetValue("WhatsApp Phone");
                var notes = GetValue("Notes");

                // Skip rows whose required fields are all blank instead of counting them as a failure.
                if (new[] { firstName, lastName, gender, email, phoneRaw, address, emergencyName, emergencyNumberRaw }
                    .All(string.IsNullOrEmpty))
                    continue;

                // Every problem in the row is gathered here instead of stopping at the first one,
                // so a single row can report several reasons.
                var rowMessages = new List<string>();

                // Phones are normalized before the request is built, so the validator sees either
                // a 10-digit value or an empty string; the optional WhatsApp number stays null
                // when blank.
                var (phone, phoneError) = NormalizePhone("Phone Number", phoneRaw, required: true);
                if (phoneError is not null) rowMessages.Add(phoneError);

                var (emergencyNumber, emergencyError) = NormalizePhone("Emergency Phone", emergencyNumberRaw, required: true);
                if (emergencyError is not null) rowMessages.Add(emergencyError);

                var (whatsApp, whatsAppError) = NormalizePhone("WhatsApp Phone", whatsAppRaw, required: false);
                if (whatsAppError is not null) rowMessages.Add(whatsAppError);

                // A blank Type means Non-Teaching (false), matching is case-insensitive, and any
                // other text gives null, which is recorded as an error. The request still gets
                // false, so the validator runs and its other messages for the row are collected
                // too.
                bool? isTeaching = string.IsNullOrEmpty(typeRaw) ? false :
                    typeRaw.Equals("Teaching", StringComparison.OrdinalIgnoreCase) ? true :
                    typeRaw.Equals("Non-Teaching", StringComparison.OrdinalIgnoreCase) ? false :
                    null;
                if (isTeaching is null)
                    rowMessages.Add("'Type' must be \"Teaching\" or \"Non-Teaching\".");

                // Phones that failed normalization become empty strings here, and blank Notes
                // become null.
                var request = new CreateStaffRequest
                {
                    FirstName = firstName,
                    LastName = lastName,
                    Gender = gender,
                    Email = email,
                    PhoneNumber = phone ?? string.Empty,
                    WhatsAppNumber = whatsApp,
                    Address = address,
                    EmergencyName = emergencyName,
                    EmergencyNumber = emergencyNumber ?? string.Empty,
                    IsTeacher = isTeaching ?? false,
                    Notes = string.IsNullOrEmpty(notes) ? null : notes,
                };

                var result = _validator.Validate(request);
                // Phone-number failures are skipped here - NormalizePhone already surfaced them as a plain
                // sentence above, so passing FluentValidation's own message through could duplicate the
                // same problem.
                rowMessages.AddRange(result.Errors
                    .Where(e => e.PropertyName is not "PhoneNumber" and not "EmergencyNumber" and not "WhatsAppNumber")
                    .Select(e => e.ErrorMessage));

                if (rowMessages.Count > 0)
                {
                    // The Identifier falls back to "Row N" when both names are blank; for example,
                    // such a row at sheet row 7 is reported as "Row 7".
                    var identifier = $"{firstName} {lastName}".Trim();
                    rowErrors.Add(new BulkImportRowError
                    {
                        RowNumber = row,
                        Identifier = string.IsNullOrEmpty(identifier) ? $"Row {row}" : identifier,
                        Errors = rowMessages,
                    });
                }
                else
                {
                    // Candidates keep their sheet row number, though only the request is used when
                    // saving.
                    candidates.Add((row, request));
                }
            }

            // Skipped blank rows are not counted, so they do not inflate TotalRows.
            var totalDataRows = candidates.Count + rowErrors.Count;
            var fileErrors = new List<string>();

            // The quota is checked only when every row passed, so row errors and the quota error
            // are never reported together.
            if (rowErrors.Count == 0)
            {
                // Plan quota check: staff counts toward MaxStaff, counted against existing staff plus this import's candidates.
                var limits = school.GetEffectiveLimits();
                // Only staff with Active status count toward the limit.
                var existingCount = await _db.Staff.CountAsync(s => s.SchoolId == schoolId && s.Status == StaffStatus.Active, cancellationToken);
                // Example: 180 active staff plus 50 candidates gives 230, which is above a
                // MaxStaff of 200, so the import fails; 150 + 50 = 200 passes because reaching the
                // limit exactly is allowed.
                if (existingCount + candidates.Count > limits.MaxStaff)
                {
                    fileErrors.Add(
                        $"This import would bring your staff count to {existingCount + candidates.Count}, " +
                        $"exceeding your plan's limit of {limits.MaxStaff}. Upgrade your plan or reduce the file.");
                }
            }

            if (rowErrors.Count > 0 || fileErrors.Count > 0)
            {
                // FailureCount is the number of bad rows when row errors exist; for a quota
                // failure every data row counts as failed, for example 50 of 50.
                var failResult = new BulkImportResultDto
                {
                    TotalRows = totalDataRows,
                    SuccessCount = 0,
                    FailureCount = rowErrors.Count > 0 ? rowErrors.Count : totalDataRows,
                    FileErrors = fileErrors,
                    RowErrors = rowErrors,
                };

                // The annotated copy is built from the workbook already in memory and sent with
                // the summary, named after the upload with "-errors.xlsx" in place of its
                // extension.
                var errorFileBytes = BuildAnnotatedErrorFile(workbook, ws, lastColumn, rowErrors, fileErrors);
                await _notifications.SendImportFailedAsync(schoolId, actorSchoolUserId, "Staff", file.FileName, failResult, errorFileBytes, $"{Path.GetFileNameWithoutExtension(file.FileName)}-errors.xlsx", cancellationToken);

                // Returned as Success because the import ran and produced a report; callers read
                // SuccessCount and the error lists from the DTO.
                return Result<BulkImportResultDto>.Success(failResult);
            }

            // Employee numbers are system-generated (random E0000-E9999 per school). Track numbers already
            // handed out this import so duplicates within the same file are avoided too, not just against
            // existing staff.
            var reservedEmployeeNumbers = new HashSet<string>();

            // Every chunk save for this import happens inside the one delegate handed to
            // ExecuteInTransactionAsync.
            await _db.ExecuteInTransactionAsync(async ct =>
            {
                // Reset at the start of the delegate so that, if the delegate is run again,
                // numbers reserved on an earlier run are not treated as taken.
                reservedEmployeeNumbers.Clear();

                // Example: 250 candidates give chunks of 100, 100 and 50, with one
                // SaveChangesAsync after each.
                foreach (var chunk in candidates.Chunk(BatchSize))
                {
                    foreach (var (_, request) in chunk)
                    {
                        // The employee number is reserved in reservedEmployeeNumbers as it is
                        // generated, so later rows in the same chunk skip it even before it is
                        // saved.
                        var staff = new Staff
                        {
                            SchoolId = schoolId,
                            EmployeeNumber = await GenerateEmployeeNumberAsync(schoolId, reservedEmployeeNumbers, cancellationToken),
                            FirstName = request.FirstName.Trim(),
                            LastName = request.LastName.Trim(),
                            Gender = request.Gender.Trim(),
                            Email = request.Email.Trim(),
                            PhoneNumber = request.PhoneNumber?.Trim(),
                            WhatsAppNumber = request.WhatsAppNumber?.Trim(),
                            Address = request.Address.Trim(),
                            EmergencyName = request.EmergencyName.Trim(),
                            EmergencyNumber = request.EmergencyNumber.Trim(),
                            IsTeacher = request.IsTeacher ?? false,
                            Notes = request.Notes?.Trim(),
                        };

                        _db.Staff.Add(staff);
                    }

                    // Save per chunk, not once after every chunk - keeps each DB round trip short.
                    await _db.SaveChangesAsync(ct);
                }
            }, cancellationToken);

            // Reached only when every non-blank row was added; FailureCount is 0 and no
            // notification is sent.
            return Result<BulkImportResultDto>.Success(new BulkImportResultDto
            {
                TotalRows = totalDataRows,
                SuccessCount = candidates.Count,
                FailureCount = 0,
            });
        }
    }

    /// <summary>
    /// Builds a Staff sheet with the same headers, filled with either passing or deliberately
    /// failing rows, for trying the import end to end. It has no Instructions sheet and no
    /// striping, and it is uploaded the same way as the template.
    /// </summary>
    public async Task<Result<FileDownloadDto>> GenerateTestFileAsync(Guid schoolId, bool valid, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null) return Result<FileDownloadDto>.Failure("School not found.");

        var primaryHex = school.PrimaryColor ?? "#EA580C";

        using var workbook = new XLWorkbook();

        var ws = workbook.Worksheets.Add("Staff");
        for (var c = 0; c < Headers.Length; c++)
        {
            var cell = ws.Cell(1, c + 1);
            cell.Value = DisplayHeader(Headers[c]);
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = XLColor.FromHtml(primaryHex);
            cell.Style.Font.FontColor = XLColor.White;
        }

        var rows = valid ? BuildValidTestRows() : BuildInvalidTestRows();
        for (var r = 0; r < rows.Count; r++)
        {
            for (var c = 0; c < rows[r].Length; c++)
                ws.Cell(r + 2, c + 1).Value = rows[r][c];
        }

        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);

        using var ms = new MemoryStream();
        workbook.SaveAs(ms);

        // The tag only changes the download file name.
        var tag = valid ? "Passing" : "Failing";
        var url = await _files.UploadAsync(
            schoolId,
            new MemoryStream(ms.ToArray()),
            "staff-bulk-import-test",
            $"Renvovex Bulk Staff Test - {tag}.xlsx",
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            DownloadLinkLifetime,
            cancellationToken);

        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = url,
            ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime),
        });
    }

    /// <summary>
    /// Name pools are indexed with i modulo their length in BuildValidTestRows.
    /// </summary>
    private static readonly string[] TestFemaleNames = ["Adjoa", "Abena", "Efua", "Yaa", "Akosua"];
    private static readonly string[] TestMaleNames = ["Kwame", "Kojo", "Yaw", "Kwabena", "Kwesi"];
    private static readonly string[] TestLastNames = ["Asante", "Darko", "Annan", "Appiah", "Osei"];

    /// <summary>
    /// Builds nine rows that alternate female (even i) and male (odd i). Example, i = 4: female
    /// name index 4, last name index 4, 4 % 3 = 1 so Teaching, phone "240000004" (nine digits,
    /// normalized to "0240000004"), emergency "200000004", no WhatsApp.
    /// </summary>
    private static List<string[]> BuildValidTestRows()
    {
        const int count = 9;
        var rows = new List<string[]>(count);

        for (var i = 0; i < count; i++)
        {
            var isFemale = i % 2 == 0;
            var firstName = isFemale ? TestFemaleNames[i % TestFemaleNames.Length] : TestMaleNames[i % TestMaleNames.Length];
            var lastName = TestLastNames[i % TestLastNames.Length];
            var typeValue = i % 3 == 0 ? "Non-Teaching" : "Teaching";
            // Appending i keeps every email in the file distinct even where names repeat across
            // rows.
            var email = $"{firstName.ToLowerInvariant()}.{lastName.ToLowerInvariant()}{i}@example.com";

            rows.Add([
                firstName, lastName,
                isFemale ? "Female" : "Male",
                typeValue,
                email,
                $"24{i:D7}",
                "Accra, Ghana",
                $"{lastName} Contact",
                $"20{i:D7}",
                i % 3 == 0 ? $"24{i:D7}" : "", // WhatsApp phone (some rows)
                "", // Notes
            ]);
        }

        return rows;
    }

    /// <summary>
    /// The eighth row is fully valid, so importing this file also shows that a good row is not
    /// saved while other rows fail.
    /// </summary>
    private static List<string[]> BuildInvalidTestRows()
    {
        // Most rows are deliberately broken in exactly one way.
        // Columns: First Name, Last Name, Gender, Type, Email, Phone, Address, Emergency Name, Emergency Phone, WhatsApp, Notes
        return
        [
            new[] { "", "Asante", "Male", "Teaching", "kwame.asante@example.com", "244000001", "Accra, Ghana", "Abena Asante", "244000011", "", "" },        // 1. missing First Name
            new[] { "Adjoa", "", "Female", "Teaching", "adjoa.darko@example.com", "244000002", "Kumasi, Ghana", "Yaw Darko", "244000012", "", "" },              // 2. missing Last Name
            new[] { "Kojo", "Annan", "Male", "Non-Teaching", "not-an-email", "244000003", "Tema, Ghana", "Esi Annan", "244000013", "", "" },                      // 3. invalid email
            new[] { "Yaa", "Appiah", "Female", "Teaching", "yaa.appiah@example.com", "12345", "Accra, Ghana", "Kwesi Appiah", "244000014", "", "" },             // 4. phone not 9 digits
            new[] { "Kwabena", "Osei", "Male", "Teaching", "kwabena.osei@example.com", "244000005", "", "Adjoa Osei", "244000015", "", "" },                     // 5. missing Address
            new[] { "Efua", "Darko", "Female", "Non-Teaching", "efua.darko@example.com", "244000006", "Accra, Ghana", "Kojo Darko", "12345", "", "" },            // 6. emergency number invalid
            new[] { "Kwesi", "Mensah", "Male", "Volunteer", "kwesi.mensah@example.com", "244000007", "Accra, Ghana", "Yaa Mensah", "244000017", "", "" },         // 7. invalid Type
            new[] { "Akosua", "Frimpong", "Female", "Teaching", "akosua.frimpong@example.com", "244000008", "Accra, Ghana", "Kwabena Frimpong", "244000018", "", "" },
        ];
    }

    /// <summary>
    /// Returns a number from E0000 to E9999 that the school does not use in the database and that
    /// is not already in reserved, adding it to reserved before returning.
    /// </summary>
    private async Task<string> GenerateEmployeeNumberAsync(Guid schoolId, HashSet<string> reserved, CancellationToken cancellationToken)
    {
        // Numbers run from E0000 up to E9999 per school.
        // Try random numbers first to look more natural/spread out; fall back to a sequential scan if that keeps colliding.
        for (var attempt = 0; attempt < 20; attempt++)
        {
            // Random.Shared.Next(0, 10000) yields 0 to 9999, formatted to four digits, so 42
            // becomes "E0042". Tries already in reserved are skipped without a database query.
            var candidate = $"E{Random.Shared.Next(0, 10000):D4}";
            if (reserved.Contains(candidate)) continue;

            var exists = await _db.Staff.AnyAsync(
                s => s.SchoolId == schoolId && s.EmployeeNumber == candidate,
                cancellationToken);

            if (exists) continue;

            reserved.Add(candidate);
            return candidate;
        }

        // After 20 misses, every number the school uses is loaded once and the scan runs upward
        // from E0000. Example: with 9,000 of 10,000 numbers taken, each random try succeeds about
        // 10% of the time, so all 20 miss with a probability of 0.9^20, about 12%.
        var taken = (await _db.Staff
            .Where(s => s.SchoolId == schoolId)
            .Select(s => s.EmployeeNumber)
            .ToListAsync(cancellationToken))
            .ToHashSet();

        for (var n = 0; n <= 9999; n++)
        {
            var candidate = $"E{n:D4}";
            // reserved.Add returns false for a number already reserved, so the one call both
            // checks the number and reserves it.
            if (taken.Contains(candidate) || !reserved.Add(candidate)) continue;
            return candidate;
        }

        // Reached only when all 10,000 numbers are taken or reserved; this method reports it as an
        // exception, not as a Result.
        throw new InvalidOperationException("This school has used all available employee numbers (E0000-E9999).");
    }

    /// <summary>
    /// Annotates the uploaded sheet with an "Error" column holding the reasons for each bad row (and an
    /// overall reason for whole-file failures) highlighted in red, then returns the in-memory .xlsx bytes.
    /// Used for the failure notification.
    /// </summary>
    private static byte[] BuildAnnotatedErrorFile(
        XLWorkbook workbook,
        IXLWorksheet ws,
        int lastColumn,
        List<BulkImportRowError> rowErrors,
        List<string> fileErrors)
    {
        // The Error column sits just past the header row's last used column, so it never
        // overwrites a named column.
        var errorCol = lastColumn + 1;

        var errorHeader = ws.Cell(1, errorCol);
        errorHeader.Value = "Error";
        errorHeader.Style.Font.Bold = true;
        errorHeader.Style.Fill.BackgroundColor = XLColor.FromHtml("#DC2626");
        errorHeader.Style.Font.FontColor = XLColor.White;

        // Several messages for one row are joined with " | ", so two messages A and B become "A |
        // B"; each sheet row has at most one row-error entry, which keeps the dictionary keys
        // unique.
        var rowErrorByRow = rowErrors.ToDictionary(e => e.RowNumber, e => string.Join(" | ", e.Errors));
        var fileErrorsText = fileErrors.Count > 0 ? string.Join(" | ", fileErrors) : null;

        // The loop runs to the sheet's last used row, so a file-level error is written on every
        // row from 2 down, including blank rows that were skipped on import.
        var lastRow = ws.LastRowUsed()?.RowNumber() ?? 1;
        for (var row = 2; row <= lastRow; row++)
        {
            string? text;
            if (rowErrorByRow.TryGetValue(row, out var rowText))
                text = fileErrorsText is null ? rowText : $"{rowText} | {fileErrorsText}";
            else
                text = fileErrorsText;

            if (text is null) continue; // row has no errors

            var cell = ws.Cell(row, errorCol);
            cell.Value = text;
            cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#FEE2E2");
            cell.Style.Font.FontColor = XLColor.FromHtml("#991B1B");
        }

        // Only the new column is resized; the uploaded columns keep their widths.
        ws.Column(errorCol).AdjustToContents();

        // The whole workbook is saved, including any other sheets from the upload, so the result
        // is the user's file plus the Error column.
        using var ms = new MemoryStream();
        workbook.SaveAs(ms);
        return ms.ToArray();
    }
}
