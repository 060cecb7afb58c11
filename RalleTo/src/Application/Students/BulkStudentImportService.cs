/*
 * Produces Excel workbooks for adding students in bulk and imports them back. A template and test
 * workbooks are built with ClosedXML, uploaded through the file service with a 20-minute link
 * lifetime, and returned as a download key. Import reads the first sheet of an uploaded .xlsx,
 * finds columns by header text, and validates every row, then applies a plan limit to the whole
 * file. It is all-or-nothing: any failure saves no students and sends a notification with the
 * workbook annotated by an extra Error column. Otherwise all rows are inserted in one transaction,
 * with generated admission numbers and current-year enrollments. Headers and RequiredHeaders drive
 * both the sheets that are built and the parsing.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Students;

/// <summary>
/// Holds no per-request state beyond locals, so the admission-number reservations and column map
/// live only inside one ImportAsync call.
/// </summary>
public class BulkStudentImportService : IBulkStudentImportService
{
    /// <summary>
    /// Number of students added to the context before each SaveChangesAsync inside the import
    /// transaction; 250 candidates are saved as 100, 100 and 50.
    /// </summary>
    private const int BatchSize = 100;
    /// <summary>
    /// Counts every row between the header and the last used row, including blank ones that are
    /// later skipped, so a last used row of 2001 passes and 2002 is rejected.
    /// </summary>
    private const int MaxRows = 2000;
    private const long MaxFileSizeBytes = 10 * 1024 * 1024; // 10MB
    /// <summary>
    /// Used both as the upload expiry and to compute the ExpiresAt returned to the caller, so the
    /// two stay in step.
    /// </summary>
    private static readonly TimeSpan DownloadLinkLifetime = TimeSpan.FromMinutes(20);

    /// <summary>
    /// Column order written to generated sheets; test and example rows are positional arrays that
    /// must follow this exact order.
    /// </summary>
    private static readonly string[] Headers =
    [
        "First Name", "Last Name", "Other Names", "Date of Birth", "Gender", "Religion",
        "Class",
        "Mother's Name", "Mother's Phone", "Father's Name", "Father's Phone", "Address",
        "Emergency Name", "Emergency Phone", "Emergency Relationship", "Emergency Address",
        "WhatsApp Phone", "Notes"
    ];

    /// <summary>
    /// Name pools for generated test rows, indexed by row number modulo the pool length.
    /// </summary>
    private static readonly string[] TestFemaleNames =
        ["Ama", "Esi", "Akosua", "Abena", "Adwoa", "Afua", "Yaa", "Akua", "Efua", "Adjoa"];
    private static readonly string[] TestMaleNames =
        ["Kwame", "Kofi", "Yaw", "Kwabena", "Kwaku", "Kojo", "Kwasi", "Fiifi", "Ekow", "Atsu"];
    private static readonly string[] TestLastNames =
        ["Owusu", "Mensah", "Boateng", "Asante", "Darko", "Annan", "Appiah", "Osei", "Adjei", "Frimpong"];

    /// <summary>
    /// Headers that must exist in an uploaded sheet and that get a trailing '*' in generated
    /// sheets; the import strips that '*' before matching.
    /// </summary>
    private static readonly string[] RequiredHeaders =
    [
        "First Name", "Last Name", "Date of Birth", "Gender", "Class", "Address",
        "Emergency Name", "Emergency Phone", "Emergency Relationship"
    ];

    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    private readonly IValidator<CreateStudentRequest> _validator;
    private readonly IBulkImportNotificationService _notifications;

    public BulkStudentImportService(
        IApplicationDbContext db,
        IFileProxyService files,
        IValidator<CreateStudentRequest> validator,
        IBulkImportNotificationService notifications)
    {
        _db = db;
        _files = files;
        _validator = validator;
        _notifications = notifications;
    }

    /// <summary>
    /// Builds a Students sheet with starred headers and example rows plus an Instructions sheet,
    /// then uploads the bytes and returns the storage key with its expiry time.
    /// </summary>
    public async Task<Result<FileDownloadDto>> GenerateTemplateAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<FileDownloadDto>.Failure("School not found.");

        // Class names come sorted so the examples and the instructions list are stable; they are
        // also what the import later matches the Class column against.
        var classNames = await _db.ClassRooms
            .Where(c => c.SchoolId == schoolId)
            .OrderBy(c => c.ClassName)
            .Select(c => c.ClassName)
            .ToListAsync(cancellationToken);

        // Defaults apply when the school has no colour set; the value must be a string
        // XLColor.FromHtml accepts.
        var primaryHex = school.PrimaryColor ?? "#EA580C";
        var secondaryHex = school.SecondaryColor ?? "#FFF7ED";

        // With no classes both examples show "Class 1"; with one class both use it, since the
        // second falls back to the first.
        var exampleClass1 = classNames.ElementAtOrDefault(0) ?? "Class 1";
        var exampleClass2 = classNames.ElementAtOrDefault(1) ?? exampleClass1;

        using var workbook = new XLWorkbook();
        var ws = workbook.Worksheets.Add("Students");

        // Header cells sit in row 1, columns 1..18, matching the order of Headers.
        for (var i = 0; i < Headers.Length; i++)
        {
            var cell = ws.Cell(1, i + 1);
            cell.Value = DisplayHeader(Headers[i]);
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = XLColor.FromHtml(primaryHex);
            cell.Style.Font.FontColor = XLColor.White;
        }

        // Three example rows showing the shape of the data.
        var examples = new[]
        {
            //  First   Last       Other Names  DOB             Gender    Religion       Class      Mother's Name  Mother's Phone  Father's Name  Father's Phone  Address                 Emergency Name   Emergency Phone  Relationship  Emergency Address  WhatsApp    Notes
            new[] { "Ama",   "Owusu",  "",  "15/03/2015", "Female", "Christian",  exampleClass1, "Efua Owusu",     "244000001", "Kwame Owusu",    "244000002", "Accra, Ghana",   "Efua Owusu",    "244000001", "Mother",     "",                "244000001", "" },
            new[] { "Kofi",  "Mensah", "Yaw", "22/07/2014", "Male",   "Muslim",       exampleClass1, "Abena Mensah",    "244000003", "",                "",          "Kumasi, Ghana", "Abena Mensah",  "244000003", "Mother",     "",                "",          "Allergic to peanuts." },
            new[] { "Akosua","Boateng","",  "05/11/2015", "Female", "",             exampleClass2, "",                 "",          "Kwabena Boateng", "244000004", "Tema, Ghana",    "Kwabena Boateng", "244000004", "Father",     "Tema, Ghana",     "",          "" }
        };

        // Data starts in row 2; only odd r (the second example, sheet row 3) is shaded across all
        // header columns.
        for (var r = 0; r < examples.Length; r++)
        {
            var rowNumber = r + 2;
            for (var c = 0; c < examples[r].Length; c++)
            {
                ws.Cell(rowNumber, c + 1).Value = examples[r][c];
            }
            if (r % 2 == 1)
                ws.Range(rowNumber, 1, rowNumber, Headers.Length).Style.Fill.BackgroundColor = XLColor.FromHtml(secondaryHex);
        }

        // Sizing runs after all values are written so the widths account for the example data; the
        // frozen first row keeps headers visible while scrolling.
        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);

        // Instructions sheet clarifying the expected format for each column.
        BuildInstructionsSheet(workbook, primaryHex, classNames);

        // After SaveAs the stream position is at its end, so a fresh MemoryStream over ToArray()
        // is passed to the upload, starting at position 0.
        using var ms = new MemoryStream();
        workbook.SaveAs(ms);

        var key = await _files.UploadAsync(
            schoolId,
            new MemoryStream(ms.ToArray()),
            category: "student-bulk-import-template",
            fileName: "Renvovex Bulk Student Add Template.xlsx",
            contentType: "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            expiry: DownloadLinkLifetime,
            cancellationToken: cancellationToken);

        // The key returned by the upload is passed out as the download URL; ExpiresAt is measured
        // from now, after the upload finished.
        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = key,
            ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime)
        });
    }

    /// <summary>
    /// Marks required columns, e.g. "Class" becomes "Class*" while "Notes" stays unchanged.
    /// </summary>
    private static string DisplayHeader(string header)
        => RequiredHeaders.Contains(header) ? $"{header}*" : header;

    /// <summary>
    /// Adds a two-column rule table whose Class rule lists this school's actual class names,
    /// followed by a merged italic note.
    /// </summary>
    private static void BuildInstructionsSheet(XLWorkbook workbook, string primaryHex, List<string> classNames)
    {
        var sheet = workbook.Worksheets.Add("Instructions");

        // An empty class list is replaced with a readable placeholder so the Class rule still
        // reads as a sentence.
        var classList = classNames.Count > 0 ? string.Join(", ", classNames) : "(no classes set up yet)";

        // Rule texts restate what ImportAsync and NormalizePhone enforce; keep them in step when
        // the parsing changes.
        var rows = new (string Column, string Rule)[]
        {
            ("First Name", "Required."),
            ("Last Name", "Required."),
            ("Other Names", "Optional."),
            ("Date of Birth", "Required. Format DD/MM/YYYY. Must be in the past."),
            ("Gender", "Required. Use \"Male\" or \"Female\"."),
            ("Religion", "Optional (e.g. Christian, Muslim, Traditionalist)."),
            ("Class", $"Required. Must exactly match one of this school's classes: {classList}."),
            ("Mother's Name", "Optional."),
            ("Mother's Phone", "Optional. If provided, must be exactly 9 digits, excluding the leading 0 (e.g. 244000001 for 0244000001)."),
            ("Father's Name", "Optional."),
            ("Father's Phone", "Optional. If provided, must be exactly 9 digits, excluding the leading 0 (e.g. 244000002 for 0244000002)."),
            ("Address", "Required."),
            ("Emergency Name", "Required."),
            ("Emergency Phone", "Required. Must be exactly 9 digits, excluding the leading 0 (e.g. 244000001 for 0244000001)."),
            ("Emergency Relationship", "Required (e.g. Mother, Father, Guardian)."),
            ("Emergency Address", "Optional."),
            ("WhatsApp Phone", "Optional - only if the guardian has WhatsApp. If provided, must be exactly 9 digits, excluding the leading 0 (e.g. 244000001 for 0244000001)."),
            ("Notes", "Optional."),
        };

        sheet.Cell(1, 1).Value = "Column";
        sheet.Cell(1, 2).Value = "Rule";
        sheet.Range(1, 1, 1, 2).Style.Font.Bold = true;
        sheet.Range(1, 1, 1, 2).Style.Fill.BackgroundColor = XLColor.FromHtml(primaryHex);
        sheet.Range(1, 1, 1, 2).Style.Font.FontColor = XLColor.White;

        for (var i = 0; i < rows.Length; i++)
        {
            sheet.Cell(i + 2, 1).Value = rows[i].Column;
            sheet.Cell(i + 2, 2).Value = rows[i].Rule;
        }

        // The 18 rules fill rows 2 to 19, so the note lands on row 21 with row 20 left blank as a
        // spacer.
        var noteRow = rows.Length + 3;
        sheet.Cell(noteRow, 1).Value = "Columns marked with * in the Students sheet's header row are required. Admission numbers are generated automatically - do not add a column for them. Columns can be reordered, but don't rename, remove, or add columns to row 1 of the Students sheet.";
        sheet.Cell(noteRow, 1).Style.Font.Italic = true;
        sheet.Range(noteRow, 1, noteRow, 2).Merge();

        sheet.Columns().AdjustToContents();
    }

    /// <summary>
    /// Validates the whole file first and returns a result that counts rows and errors; students
    /// are written only when no row error and no file error exists.
    /// </summary>
    public async Task<Result<BulkImportResultDto>> ImportAsync(
        Guid schoolId,
        Guid actorSchoolUserId,
        IFormFile file,
        CancellationToken cancellationToken = default)
    {
        // A null or zero-length upload fails before any database access.
        if (file is null || file.Length == 0)
            return Result<BulkImportResultDto>.Failure("No file uploaded.");
        // 10 * 1024 * 1024 = 10,485,760 bytes; a file one byte larger is rejected.
        if (file.Length > MaxFileSizeBytes)
            return Result<BulkImportResultDto>.Failure("File must be 10MB or smaller.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<BulkImportResultDto>.Failure("School not found.");

        // The upload is copied into memory first and the workbook is opened from the rewound
        // buffer; any exception while copying or parsing becomes a single readable-file failure.
        XLWorkbook workbook;
        try
        {
            using var fileStream = file.OpenReadStream();
            var buffer = new MemoryStream();
            await fileStream.CopyToAsync(buffer, cancellationToken);
            buffer.Position = 0;
            workbook = new XLWorkbook(buffer);
        }
        catch (Exception)
        {
            return Result<BulkImportResultDto>.Failure("Could not read the uploaded file. Make sure it's a valid .xlsx workbook.");
        }

        // Disposes the workbook on every return path below, including the error-file path that
        // still writes into it.
        using (workbook)
        {
            // Only the first worksheet is read, so a Students sheet must stay first; the
            // Instructions sheet is ignored.
            var ws = workbook.Worksheets.First();

            // Column lookup is by header name (case-insensitive, trimmed), not position,
            // so users can reorder columns in the sheet.
            var headerRow = ws.Row(1);
            // Headers are scanned up to the last used cell of row 1; an empty header row gives 0,
            // which fails the required-header check.
            var lastCol = headerRow.LastCellUsed()?.Address.ColumnNumber ?? 0;
            var columnByHeader = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (var c = 1; c <= lastCol; c++)
            {
                // Stripping spaces and trailing '*' lets a starred template header match, e.g. "
                // Class* " becomes "Class"; with duplicates the leftmost column wins.
                var header = headerRow.Cell(c).GetString().Trim().TrimEnd('*').TrimEnd();
                if (!string.IsNullOrEmpty(header) && !columnByHeader.ContainsKey(header))
                    columnByHeader[header] = c;
            }

            // Every required header missing from row 1 is named in one message rather than
            // stopping at the first.
            var missingHeaders = RequiredHeaders.Where(h => !columnByHeader.ContainsKey(h)).ToList();
            if (missingHeaders.Count > 0)
            {
                return Result<BulkImportResultDto>.Failure(
                    $"The uploaded file is missing required column(s): {string.Join(", ", missingHeaders)}. " +
                    $"Download the template to see the expected format.");
            }

            // A sheet with only the header, or nothing used at all, yields 1 and is rejected here.
            var lastRow = ws.LastRowUsed()?.RowNumber() ?? 1;
            if (lastRow <= 1)
                return Result<BulkImportResultDto>.Failure("No data rows found in the uploaded file.");

            // Blank rows inside the range still count toward the MaxRows limit.
            var dataRowCount = lastRow - 1;
            if (dataRowCount > MaxRows)
                return Result<BulkImportResultDto>.Failure($"The file has too many rows (max {MaxRows}). Split it into multiple files.");

            // Class names are trimmed and compared case-insensitively, so a cell "class 1" matches
            // a class stored as "Class 1 ".
            var classesForSchool = await _db.ClassRooms.Where(c => c.SchoolId == schoolId).ToListAsync(cancellationToken);
            var classIdByName = classesForSchool.ToDictionary(c => c.ClassName.Trim(), c => c.Id, StringComparer.OrdinalIgnoreCase);

            var candidates = new List<(int RowNumber, CreateStudentRequest Request, Guid ClassId)>();
            var rowErrors = new List<BulkImportRowError>();

            // Returns the trimmed text of a column or an empty string when that optional header is
            // absent, so missing optional columns read as blank.
            string Cell(string header, int row)
            {
                if (!columnByHeader.TryGetValue(header, out var col)) return string.Empty;
                return ws.Cell(row, col).GetString().Trim();
            }

            // Row numbers are sheet row numbers, which are what error reports and the annotated
            // file use.
            for (var row = 2; row <= lastRow; row++)
            {
                var firstName = Cell("First Name", row);
                var lastName = Cell("Last Name", row);
                var otherNames = Cell("Other Names", row);
                var gender = Cell("Gender", row);
                var religion = Cell("Religion", row);
                var className = Cell("Class", row);
                var motherName = Cell("Mother's Name", row);
                var motherRaw = Cell("Mother's Phone", row);
                var fatherName = Cell("Father's Name", row);
                var fatherRaw = Cell("Father's Phone", row);
                var address = Cell("Address", row);
                var emergencyName = Cell("Emergency Name", row);
                var emergencyRaw = Cell("Emergency Phone", row);
                var emergencyRelationship = Cell("Emergency Relationship", row);
                var emergencyAddress = Cell("Emergency Address", row);
                var whatsAppRaw = Cell("WhatsApp Phone", row);
                var notes = Cell("Notes", row);

                // Fully blank rows (common trailing artifact) are skipped silently.
                if (new[] { firstName, lastName, otherNames, gender, className, address, emergencyName, emergencyRaw, emergencyRelationship }
                    .All(string.IsNullOrEmpty))
                    continue;

                // Collects every error for this row, not only phone errors: date, class and
                // validator messages are added to the same list.
                var phoneErrors = new List<string>();
                var (motherNumber, motherError) = NormalizePhone("Mother's Phone", motherRaw, required: false);
                if (motherError is not null) phoneErrors.Add(motherError);
                var (fatherNumber, fatherError) = NormalizePhone("Father's Phone", fatherRaw, required: false);
                if (fatherError is not null) phoneErrors.Add(fatherError);
                var (emergencyNumber, emergencyError) = NormalizePhone("Emergency Phone", emergencyRaw, required: true);
                if (emergencyError is not null) phoneErrors.Add(emergencyError);
                var (whatsAppNumber, whatsAppError) = NormalizePhone("WhatsApp Phone", whatsAppRaw, required: false);
                if (whatsAppError is not null) phoneErrors.Add(whatsAppError);

                // Indexing columnByHeader directly cannot throw here because the required-header
                // check above guarantees "Date of Birth" exists.
                var dateOk = TryParseDate(ws.Cell(row, columnByHeader["Date of Birth"]), out var dob);
                if (!dateOk) phoneErrors.Add("'Date of Birth' is missing or not a valid date (use DD/MM/YYYY).");

                // An unknown class is reported by value so the user can see the mismatch, e.g.
                // "'Class' value 'Clas 1' does not match any class at this school."
                if (string.IsNullOrEmpty(className))
                    phoneErrors.Add("'Class' is required.");
                else if (!classIdByName.TryGetValue(className, out var _))
                    phoneErrors.Add($"'Class' value '{className}' does not match any class at this school.");

                // When the date failed, DateOfBirth gets a placeholder ten years back so the
                // request can still be built and validated; the row already carries the date error
                // and cannot be imported.
                var request = new CreateStudentRequest
                {
                    FirstName = firstName,
                    LastName = lastName,
                    OtherNames = string.IsNullOrEmpty(otherNames) ? null : otherNames,
                    DateOfBirth = dateOk ? dob : DateTime.UtcNow.AddYears(-10),
                    Gender = gender,
                    Religion = string.IsNullOrEmpty(religion) ? null : religion,
                    MotherName = string.IsNullOrEmpty(motherName) ? null : motherName,
                    MotherNumber = motherNumber,
                    FatherName = string.IsNullOrEmpty(fatherName) ? null : fatherName,
                    FatherNumber = fatherNumber,
                    Address = address,
                    EmergencyName = emergencyName,
                    EmergencyNumber = emergencyNumber ?? string.Empty,
                    EmergencyRelationship = emergencyRelationship,
                    EmergencyAddress = string.IsNullOrEmpty(emergencyAddress) ? null : emergencyAddress,
                    WhatsAppNumber = whatsAppNumber,
                    Notes = string.IsNullOrEmpty(notes) ? null : notes,
                    CurrentClassId = classIdByName.TryGetValue(className, out var cid) ? cid : Guid.Empty
                };

                // Run the shared validator for whatever structural errors remain.
                var validation = _validator.Validate(request);
                // Validator messages for the class and phone properties are dropped because those
                // fields were already checked above with their own messages; the rest are kept.
                phoneErrors.AddRange(validation.Errors
                    .Where(e => e.PropertyName is not (nameof(CreateStudentRequest.CurrentClassId)
                        or nameof(CreateStudentRequest.MotherNumber) or nameof(CreateStudentRequest.FatherNumber)
                        or nameof(CreateStudentRequest.EmergencyNumber) or nameof(CreateStudentRequest.WhatsAppNumber)))
                    .Select(e => e.ErrorMessage));

                // A failing row is recorded under its names, or "Row N" when both are blank, and
                // is not added as a candidate.
                if (phoneErrors.Count > 0)
                {
                    var identifier = $"{firstName} {lastName}".Trim();
                    rowErrors.Add(new BulkImportRowError
                    {
                        RowNumber = row,
                        Identifier = string.IsNullOrEmpty(identifier) ? $"Row {row}" : identifier,
                        Errors = phoneErrors
                    });
                    continue;
                }

                // The class lookup here cannot fail, since an unknown or empty class would have
                // produced a row error.
                candidates.Add((row, request, classIdByName[className]));
            }

            // Skipped blank rows are in neither list, so TotalRows counts only non-blank rows.
            var totalRows = candidates.Count + rowErrors.Count;
            var fileErrors = new List<string>();

            // The plan limit is checked only when every row is valid, so a file never carries both
            // row errors and the limit error.
            if (rowErrors.Count == 0)
            {
                var plan = school.GetEffectiveLimits();
                var activeCount = await StudentLimits.CountOnRollAsync(_db, schoolId, cancellationToken);
                // Suspended students are included in the on-roll count, e.g. 190 on roll plus 15
                // candidates gives 205, which fails against a limit of 200.
                if (activeCount + candidates.Count > plan.MaxActiveStudents)
                {
                    fileErrors.Add(
                        $"This import would bring your student count to {activeCount + candidates.Count}, " +
                        $"exceeding your plan's limit of {plan.MaxActiveStudents} (suspended students count). " +
                        $"Upgrade your plan or reduce the file.");
                }
            }

            // On any error nothing is saved; the counts, the annotated workbook and a failure
            // notification go out together.
            if (rowErrors.Count > 0 || fileErrors.Count > 0)
            {
                var result = new BulkImportResultDto
                {
                    TotalRows = totalRows,
                    SuccessCount = 0,
                    FailureCount = rowErrors.Count > 0 ? rowErrors.Count : totalRows,
                    FileErrors = fileErrors,
                    RowErrors = rowErrors
                };

                // Writes into the workbook that was uploaded, so the user gets their own sheet
                // back with an extra Error column.
                var errorFile = BuildAnnotatedErrorFile(workbook, ws, lastCol, rowErrors, fileErrors);

                await _notifications.SendImportFailedAsync(
                    schoolId,
                    actorSchoolUserId,
                    importKind: "Student",
                    fileName: file.FileName,
                    result: result,
                    annotatedFile: errorFile,
                    annotatedFileName: $"{Path.GetFileNameWithoutExtension(file.FileName)}-errors.xlsx",
                    cancellationToken: cancellationToken);

                // A rejected import still returns Success; callers read SuccessCount and the error
                // lists to learn the outcome.
                return Result<BulkImportResultDto>.Success(result);
            }

            // Enrollments are created only when the school has a current academic year; without
            // one, students are added with no enrollment.
            var currentAcademicYear = await _db.AcademicYears
                .FirstOrDefaultAsync(a => a.SchoolId == schoolId && a.IsCurrent, cancellationToken);

            // Reserve admission numbers across the whole batch so two imported students never
            // draw the same number before SaveChanges flushes them.
            var reservedAdmissionNumbers = new HashSet<string>();

            // All batches run in one transaction, so an exception in any batch leaves none of the
            // imported students saved.
            await _db.ExecuteInTransactionAsync(async ct =>
            {
                // Clearing at the start means each run of this delegate draws numbers from an
                // empty reservation set.
                reservedAdmissionNumbers.Clear();
                // Each chunk of up to BatchSize students is flushed before the next, so later
                // admission-number queries see earlier batches in the database.
                foreach (var batch in candidates.Chunk(BatchSize))
                {
                    foreach (var (_, request, classId) in batch)
                    {
                        // Fields are trimmed again and blank optional text is stored as null,
                        // matching how single students are created from the same request type.
                        var student = new Student
                        {
                            SchoolId = schoolId,
                            AdmissionNumber = await GenerateAdmissionNumberAsync(schoolId, reservedAdmissionNumbers, cancellationToken),
                            FirstName = request.FirstName.Trim(),
                            LastName = request.LastName.Trim(),
                            OtherNames = string.IsNullOrWhiteSpace(request.OtherNames) ? null : request.OtherNames.Trim(),
                            DateOfBirth = request.DateOfBirth,
                            Gender = request.Gender.Trim(),
                            Religion = string.IsNullOrWhiteSpace(request.Religion) ? null : request.Religion.Trim(),
                            MotherName = request.MotherName?.Trim(),
                            MotherNumber = request.MotherNumber?.Trim(),
                            FatherName = request.FatherName?.Trim(),
                            FatherNumber = request.FatherNumber?.Trim(),
                            Address = request.Address.Trim(),
                            EmergencyName = request.EmergencyName.Trim(),
                            EmergencyNumber = request.EmergencyNumber.Trim(),
                            EmergencyRelationship = request.EmergencyRelationship.Trim(),
                            EmergencyAddress = request.EmergencyAddress?.Trim(),
                            WhatsAppNumber = request.WhatsAppNumber?.Trim(),
                            Notes = request.Notes?.Trim(),
                            CurrentClassId = classId
                        };
                        // The enrollment below links to student.Id right after Add, before
                        // SaveChanges for this batch.
                        _db.Students.Add(student);

                        if (currentAcademicYear is not null)
                        {
                            _db.Enrollments.Add(new Enrollment
                            {
                                SchoolId = schoolId,
                                StudentId = student.Id,
                                ClassRoomId = classId,
                                AcademicYearId = currentAcademicYear.Id,
                                EnrollmentDate = DateOnly.FromDateTime(DateTime.UtcNow),
                                Status = EnrollmentStatus.Active
                            });
                        }
                    }
                    // Uses the transaction's token, while the admission-number queries above use
                    // the method's token.
                    await _db.SaveChangesAsync(ct);
                }
            }, cancellationToken);

            // Success here means every non-blank row was saved.
            return Result<BulkImportResultDto>.Success(new BulkImportResultDto
            {
                TotalRows = totalRows,
                SuccessCount = candidates.Count,
                FailureCount = 0
            });
        }
    }

    /// <summary>
    /// Builds a Students sheet of generated rows, either rows meant to pass or rows meant to fail,
    /// and uploads it like the template.
    /// </summary>
    public async Task<Result<FileDownloadDto>> GenerateTestFileAsync(Guid schoolId, bool valid, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<FileDownloadDto>.Failure("School not found.");

        var classNames = await _db.ClassRooms
            .Where(c => c.SchoolId == schoolId)
            .OrderBy(c => c.ClassName)
            .Select(c => c.ClassName)
            .ToListAsync(cancellationToken);
        // Test rows need a real class name, so a school with no classes gets a failure rather than
        // a file.
        if (classNames.Count == 0)
            return Result<FileDownloadDto>.Failure("This school has no classes set up yet - seed or create classes first.");

        var primaryHex = school.PrimaryColor ?? "#EA580C";

        using var workbook = new XLWorkbook();
        var ws = workbook.Worksheets.Add("Students");

        for (var i = 0; i < Headers.Length; i++)
        {
            var cell = ws.Cell(1, i + 1);
            cell.Value = DisplayHeader(Headers[i]);
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = XLColor.FromHtml(primaryHex);
            cell.Style.Font.FontColor = XLColor.White;
        }

        // Passing rows cycle through all class names; failing rows use the first class wherever
        // they need a valid one.
        var rows = valid ? BuildValidTestRows(classNames) : BuildInvalidTestRows(classNames[0]);

        for (var r = 0; r < rows.Count; r++)
        {
            for (var c = 0; c < rows[r].Length; c++)
                ws.Cell(r + 2, c + 1).Value = rows[r][c];
        }

        ws.Columns().AdjustToContents();
        ws.SheetView.FreezeRows(1);

        using var ms = new MemoryStream();
        workbook.SaveAs(ms);

        // The variant only changes the uploaded file name.
        var variant = valid ? "Passing" : "Failing";
        var key = await _files.UploadAsync(
            schoolId,
            new MemoryStream(ms.ToArray()),
            category: "student-bulk-import-test",
            fileName: $"Renvovex Bulk Student Test - {variant}.xlsx",
            contentType: "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            expiry: DownloadLinkLifetime,
            cancellationToken: cancellationToken);

        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = key,
            ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime)
        });
    }

    /// <summary>
    /// Builds 90 rows in Headers order with a mother as emergency contact and unique 9-digit phone
    /// numbers.
    /// </summary>
    private static List<string[]> BuildValidTestRows(List<string> classNames)
    {
        var rows = new List<string[]>(90);
        for (var i = 0; i < 90; i++)
        {
            var gender = i % 2 == 0 ? "Female" : "Male";
            // Even rows are Female and odd rows Male; names repeat every 10 rows, e.g. i=13 gives
            // a male name from index 3 and a last name from index 3.
            var firstName = gender == "Female" ? TestFemaleNames[i % TestFemaleNames.Length] : TestMaleNames[i % TestMaleNames.Length];
            var lastName = TestLastNames[i % TestLastNames.Length];
            var motherName = TestFemaleNames[(i + 3) % TestFemaleNames.Length];
            var className = classNames[i % classNames.Count];
            // Birth dates start on 1 January 2012 and advance 3 days per row, e.g. i=2 gives
            // "07/01/2012", the DD/MM/YYYY form the import accepts.
            var dob = new DateTime(2012, 1, 1).AddDays(i * 3).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

            // Phones are "24" or "20" followed by i padded to 7 digits, e.g. i=5 gives
            // "240000005", which NormalizePhone turns into "0240000005".
            rows.Add(new[]
            {
                firstName, lastName, "", dob, gender, "", className,
                $"{motherName} {lastName}", $"24{i:D7}", "", "", "Accra, Ghana",
                $"{motherName} {lastName}", $"20{i:D7}", "Mother", "", "", ""
            });
        }
        return rows;
    }

    /// <summary>
    /// Most of the ten rows leave out or garble one field, such as an empty name, a text birth
    /// date, an unknown class, a missing address or a 5-digit phone.
    /// </summary>
    private static List<string[]> BuildInvalidTestRows(string goodClassName)
    {
        const int RowCount = 10;
        var rows = new List<string[]>(RowCount);
        // SetCount grows the list to 10 null entries so the span can be filled by index; every
        // slot is assigned before the list is returned.
        CollectionsMarshal.SetCount(rows, RowCount);
        Span<string[]> span = CollectionsMarshal.AsSpan(rows);
        span[0] = new[] { "", "Owusu", "", "12/03/2014", "Female", "", goodClassName, "", "", "", "", "Accra, Ghana", "Ama Owusu", "244000001", "Mother", "", "", "" };
        span[1] = new[] { "Kofi", "", "", "18/07/2013", "Male", "", goodClassName, "", "", "", "", "Kumasi, Ghana", "Yaw Mensah", "244000002", "Father", "", "", "" };
        span[2] = new[] { "Akosua", "Boateng", "", "not-a-date", "Female", "", goodClassName, "", "", "", "", "Tema, Ghana", "Kwabena Boateng", "244000003", "Father", "", "", "" };
        span[3] = new[] { "Yaw", "Darko", "", "05/09/2012", "Unknown", "", goodClassName, "", "", "", "", "Accra, Ghana", "Adjoa Darko", "244000004", "Mother", "", "", "" };
        span[4] = new[] { "Efua", "Annan", "", "22/01/2015", "Female", "", "NoSuchClass", "", "", "", "", "Accra, Ghana", "Kwesi Annan", "244000005", "Father", "", "", "" };
        span[5] = new[] { "Kwabena", "Appiah", "", "14/06/2013", "Male", "", goodClassName, "", "", "", "", "", "Abena Appiah", "244000006", "Mother", "", "", "" };
        span[6] = new[] { "Adjoa", "Osei", "", "30/11/2014", "Female", "", goodClassName, "", "", "", "", "Accra, Ghana", "Kojo Osei", "12345", "Father", "", "", "" };
        span[7] = new[] { "Kojo", "Adjei", "", "09/04/2013", "Male", "", goodClassName, "", "", "", "", "Accra, Ghana", "Esi Adjei", "244000007", "", "", "", "" };
        span[8] = new[] { "Yaa", "Frimpong", "", "17/08/2012", "Female", "", goodClassName, "", "12345", "", "", "Accra, Ghana", "Kwame Frimpong", "244000008", "Mother", "", "", "" };
        span[9] = new[] { "Kwesi", "Amoah", "", "25/02/2014", "Male", "", goodClassName, "", "", "", "", "Accra, Ghana", "Esi Amoah", "244000009", "Guardian", "", "", "" };
        return rows;
    }

    // Normalizes to the 10-digit format ("0" + 9 digits),
    // or reports a per-row error when the value isn't usable.
    private static (string? Number, string? Error) NormalizePhone(string label, string raw, bool required)
    {
        // Spaces, dashes, brackets and other non-digits are removed first, e.g. "123-456-789"
        // becomes "123456789".
        var digits = Regex.Replace(raw, @"[^0-9]", "");
        if (digits.Length == 0)
            return required ? (null, $"'{label}' is required.") : (null, null);
        // Nine digits get the leading zero added: "123456789" becomes "0123456789".
        if (digits.Length == 9)
            return ("0" + digits, null);
        // Ten digits are accepted only when they already start with 0; "1234567890" or any other
        // length falls through to the error.
        if (digits.Length == 10 && digits[0] == '0')
            return (digits, null);
        return (null, $"'{label}' must be exactly 9 digits, excluding the leading 0 (e.g. 244000001 for 0244000001).");
    }

    /// <summary>
    /// Accepts real Excel date cells or text dates, and marks the result as UTC without changing
    /// its clock value.
    /// </summary>
    private static bool TryParseDate(IXLCell cell, out DateTime date)
    {
        // A cell Excel stores as a date is taken as is, whatever display format it has.
        if (cell.DataType == XLDataType.DateTime)
        {
            date = DateTime.SpecifyKind(cell.GetDateTime(), DateTimeKind.Utc);
            return true;
        }

        var raw = cell.GetString().Trim();
        if (string.IsNullOrEmpty(raw))
        {
            date = default;
            return false;
        }

        // Exact formats are tried first, day before month, so "5/11/2015" is 5 November 2015;
        // "2015-11-05" also parses.
        string[] formats = ["d/M/yyyy", "dd/MM/yyyy", "d/M/yy", "yyyy-MM-dd"];
        if (DateTime.TryParseExact(raw, formats, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out date))
        {
            date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            return true;
        }

        // Text matching none of the exact formats gets one last try with invariant-culture
        // parsing.
        if (DateTime.TryParse(raw, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out date))
        {
            date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns an admission number of the form "S" plus four digits that is not used at this school
    /// and not already reserved in this batch, and adds it to the reservations.
    /// </summary>
    private async Task<string> GenerateAdmissionNumberAsync(Guid schoolId, HashSet<string> reserved, CancellationToken cancellationToken)
    {
        const int MaxAttempts = 20;
        for (var attempt = 0; attempt < MaxAttempts; attempt++)
        {
            // Draws 0..9999 and pads it to four digits, e.g. 42 becomes "S0042".
            var candidate = $"S{Random.Shared.Next(0, 10000):D4}";
            // A number already handed out in this import is skipped without a database query.
            if (reserved.Contains(candidate)) continue;
            // Checks the stored students of this school only; numbers may repeat across schools.
            var taken = await _db.Students.AnyAsync(
                s => s.SchoolId == schoolId && s.AdmissionNumber == candidate, cancellationToken);
            if (!taken)
            {
                reserved.Add(candidate);
                return candidate;
            }
        }

        // Random draws kept colliding - fall back to a sequential scan so we still
        // produce a unique number.
        var takenNumbers = new HashSet<string>(await _db.Students
            .Where(s => s.SchoolId == schoolId)
            .Select(s => s.AdmissionNumber)
            .ToListAsync(cancellationToken));

        // After 20 failed random draws the lowest free number is taken, e.g. with S0000 and S0001
        // taken it returns S0002.
        for (var n = 0; n < 10_000; n++)
        {
            var candidate = $"S{n:D4}";
            if (takenNumbers.Contains(candidate)) continue;
            // Add returns false for a number reserved earlier in this import, so that number is
            // skipped too.
            if (!reserved.Add(candidate)) continue;
            return candidate;
        }

        // Reached only when all 10,000 numbers are taken or reserved.
        throw new InvalidOperationException("This school has used all available admission numbers (S0000-S9999).");
    }

    /// <summary>
    /// Adds an Error column after the last header column, writes each failing row's messages there,
    /// then saves the whole workbook to a byte array.
    /// </summary>
    private static byte[] BuildAnnotatedErrorFile(
        XLWorkbook workbook,
        IXLWorksheet ws,
        int lastColumn,
        List<BulkImportRowError> rowErrors,
        List<string> fileErrors)
    {
        // lastColumn is the last used header cell, so the Error column never overwrites a data
        // column under a header.
        var errorColumn = lastColumn + 1;

        var errorHeader = ws.Cell(1, errorColumn);
        errorHeader.Value = "Error";
        errorHeader.Style.Font.Bold = true;
        errorHeader.Style.Fill.BackgroundColor = XLColor.FromHtml("#DC2626");
        errorHeader.Style.Font.FontColor = XLColor.White;

        // Row numbers are unique keys because each sheet row produces at most one row error;
        // messages are joined with " | ".
        var errorsByRow = rowErrors.ToDictionary(e => e.RowNumber, e => string.Join(" | ", e.Errors));
        var fileErrorsText = fileErrors.Count > 0 ? string.Join(" | ", fileErrors) : null;
        // A file-level error is written on every row from 2 to the last used row, blank rows
        // included.
        var lastRow = ws.LastRowUsed()?.RowNumber() ?? 1;
        for (var row = 2; row <= lastRow; row++)
        {
            // A row with its own errors gets them first and any file errors appended; a row with
            // neither stays unmarked.
            var message = errorsByRow.TryGetValue(row, out var rowMessage)
                ? (fileErrorsText is not null ? $"{rowMessage} | {fileErrorsText}" : rowMessage)
                : fileErrorsText;
            if (message is null) continue;

            var cell = ws.Cell(row, errorColumn);
            cell.Value = message;
            cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#FEE2E2");
            cell.Style.Font.FontColor = XLColor.FromHtml("#991B1B");
        }

        ws.Column(errorColumn).AdjustToContents();

        using var ms = new MemoryStream();
        // The bytes are taken after SaveAs so they include the styled Error column.
        workbook.SaveAs(ms);
        return ms.ToArray();
    }
}
