/*
 * Builds an Excel workbook of a school's records for a queued export request, uploads it and
 * emails the requester the outcome. GenerateAsync moves the request from Queued to Processing and
 * saves, loads the school, then adds one worksheet per selected category. WriteSheetAsync hands
 * each sheet to a category writer, and most writers page through the database in batches with a
 * fixed sort order. The workbook goes to a uniquely named temp file, which is uploaded with a
 * seven-day link lifetime; the request is then saved as Ready with that link before the email is
 * sent. A failure other than cancellation saves the request as Failed with the exception message
 * and sends a failure email, and the temp file is deleted in either case.
 */
using System.IO;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.SchoolDataExports;

/// <summary>
/// Generates the XLSX workbook for a queued <see cref="SchoolDataExportRequest"/>.
/// </summary>
public class SchoolDataExportGenerationService : ISchoolDataExportGenerationService
{
    /// <summary>
    /// Row count per paged query. For example, 2,500 students are read as pages of 1000, 1000 and
    /// 500, and a fourth query at skip 3000 returns nothing, which ends the loop.
    /// </summary>
    private const int BatchSize = 1000;
    /// <summary>
    /// Passed to the upload call as the lifetime of the download link.
    /// </summary>
    private static readonly TimeSpan DownloadLinkLifetime = TimeSpan.FromDays(7);

    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    private readonly IEmailSender _email;
    private readonly ILogger<SchoolDataExportGenerationService> _logger;

    public SchoolDataExportGenerationService(
        IApplicationDbContext db,
        IFileProxyService files,
        IEmailSender email,
        ILogger<SchoolDataExportGenerationService> logger)
    {
        _db = db;
        _files = files;
        _email = email;
        _logger = logger;
    }

    public async Task GenerateAsync(Guid requestId, CancellationToken cancellationToken = default)
    {
        var export = await _db.SchoolDataExportRequests
            .FirstOrDefaultAsync(e => e.Id == requestId, cancellationToken);
        // An unknown id, or a request in any status other than Queued, returns without changes, so
        // calling again for a request that has already moved on does nothing.
        if (export == null || export.Status != ExportRequestStatus.Queued) return;

        // Processing is saved before the slow work starts, so a later call for the same id stops
        // at the status check above.
        export.Status = ExportRequestStatus.Processing;
        await _db.SaveChangesAsync(cancellationToken);

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == export.SchoolId, cancellationToken);
        // This check sits outside the try because both emails below use school.Name. A missing
        // school is recorded as Failed with no email.
        if (school == null)
        {
            export.Status = ExportRequestStatus.Failed;
            export.FailureReason = "School not found.";
            await _db.SaveChangesAsync(cancellationToken);
            return;
        }

        // A GUID file name keeps exports that run at the same time from sharing a file in the temp
        // directory.
        var tempPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.xlsx");
        try
        {
            // The workbook is disposed once it is saved, before the file is reopened below for
            // upload.
            using (var workbook = new XLWorkbook())
            {
                // Sheets are added in the order ExportCategoryNames.Selected yields them, and each
                // sheet is fully written before the next is added.
                foreach (var (category, sheetName) in ExportCategoryNames.Selected(export.Categories))
                {
                    var ws = workbook.Worksheets.Add(sheetName);
                    await WriteSheetAsync(ws, category, export.SchoolId, cancellationToken);
                }
                workbook.SaveAs(tempPath);
            }

            var slug = school.Slug;
            // The file name is the school slug plus the current UTC date in yyyyMMdd form.
            var fileName = $"{slug}-data-export-{DateTimeOffset.UtcNow:yyyyMMdd}.xlsx";
            // The upload returns the download URL, which is stored on the request. The stream is
            // disposed after the upload finishes.
            await using (FileStream stream = File.OpenRead(tempPath))
                export.FileProxyUrl = await _files.UploadAsync(
                    export.SchoolId,
                    stream,
                    "data-exports",
                    fileName,
                    "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                    DownloadLinkLifetime,
                    cancellationToken);

            // The URL and Ready status are saved before the email call, and the email body
            // includes that saved URL. An exception from the email call is handled by the catch
            // below like any other failure.
            export.Status = ExportRequestStatus.Ready;
            export.CompletedAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);

            await _email.SendAsync(
                export.RequestedByEmail,
                export.RequestedByName,
                $"Your {school.Name} data export is ready",
                SchoolEmails.DataExportReadyHtml(
                    school.Name,
                    ExportCategoryNames.Describe(export.Categories),
                    export.FileProxyUrl),
                cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter lets OperationCanceledException propagate, so a cancelled run is neither
            // marked Failed nor emailed. The request keeps the status it last saved.
            _logger.LogError(ex, "Data export generation failed for request {RequestId}.", requestId);
            export.Status = ExportRequestStatus.Failed;
            // The raw exception message is stored as the failure reason shown on the request.
            export.FailureReason = ex.Message;
            await _db.SaveChangesAsync(cancellationToken);

            await _email.SendAsync(
                export.RequestedByEmail,
                export.RequestedByName,
                $"Your {school.Name} data export failed",
                SchoolEmails.DataExportFailedHtml(school.Name),
                cancellationToken);
        }
        finally
        {
            // Runs even when the workbook was never written, because File.Delete does not throw
            // for a missing file. The empty catch keeps a cleanup error from replacing the
            // exception or result of the work above.
            try { File.Delete(tempPath); } catch { /* best-effort temp cleanup */ }
        }
    }

    /// <summary>
    /// A category that matches no case leaves its sheet blank. The freeze and wrap settings after
    /// the switch still apply.
    /// </summary>
    private async Task WriteSheetAsync(IXLWorksheet ws, ExportCategory category, Guid schoolId, CancellationToken cancellationToken)
    {
        switch (category)
        {
            case ExportCategory.Students:
                await WriteStudentsAsync(ws, schoolId, archivedOnly: false, cancellationToken);
                break;
            case ExportCategory.ArchivedStudents:
                await WriteStudentsAsync(ws, schoolId, archivedOnly: true, cancellationToken);
                break;
            case ExportCategory.Staff:
                await WriteStaffAsync(ws, schoolId, cancellationToken);
                break;
            case ExportCategory.Remarks:
                await WriteRemarksAsync(ws, schoolId, cancellationToken);
                break;
            case ExportCategory.Assessments:
                await WriteAssessmentsAsync(ws, schoolId, cancellationToken);
                break;
            case ExportCategory.Subjects:
                await WriteSubjectsAsync(ws, schoolId, cancellationToken);
                break;
            case ExportCategory.Classes:
                await WriteClassesAsync(ws, schoolId, cancellationToken);
                break;
            case ExportCategory.Billing:
                await WriteBillingAsync(ws, schoolId, cancellationToken);
                break;
            case ExportCategory.Census:
                await WriteCensusAsync(ws, schoolId, cancellationToken);
                break;
        }

        // Keeps row 1 visible while scrolling. That row is the column header on tabular sheets and
        // the title on the census sheet.
        ws.SheetView.FreezeRows(1);
        // RangeUsed returns null for a sheet with no cells, so the null check covers empty sheets.
        var used = ws.RangeUsed();
        if (used != null) used.Style.Alignment.WrapText = false;
    }

    private static void WriteHeader(IXLWorksheet ws, params string[] headers) => WriteHeaderRow(ws, 1, headers);

    /// <summary>
    /// Writes the labels from column 1 onward, then styles just that span. For example, three
    /// headers on row 6 fill and style A6:C6.
    /// </summary>
    private static void WriteHeaderRow(IXLWorksheet ws, int row, params string[] headers)
    {
        for (int c = 0; c < headers.Length; c++)
            ws.Cell(row, c + 1).Value = headers[c];
        var r = ws.Range(row, 1, row, headers.Length);
        r.Style.Font.Bold = true;
        r.Style.Fill.BackgroundColor = XLColor.FromHtml("#EA580C");
        r.Style.Font.FontColor = XLColor.White;
    }

    /// <summary>
    /// Returns the row after the title, so callers can chain sections by assigning the result back
    /// to their row counter.
    /// </summary>
    private static int WriteSectionTitle(IXLWorksheet ws, int row, string title)
    {
        ws.Cell(row, 1).Value = title;
        ws.Cell(row, 1).Style.Font.Bold = true;
        ws.Cell(row, 1).Style.Font.FontSize = 13;
        return row + 1;
    }

    /// <summary>
    /// Serves two categories. With archivedOnly true it selects only archived students, and with
    /// false only students that are not archived, so no student appears on both sheets.
    /// </summary>
    private async Task WriteStudentsAsync(IXLWorksheet ws, Guid schoolId, bool archivedOnly, CancellationToken cancellationToken)
    {
        WriteHeader(ws, "Admission No.", "First Name", "Last Name", "Other Names", "Date of Birth", "Gender", "Status", "Class",
            "Mother's Name", "Mother's Phone", "Father's Name", "Father's Phone");

        int row = 2;
        // The final ThenBy on Id makes the order total. If it were removed, students sharing a
        // name could shift between Skip/Take pages and be repeated or dropped. AsNoTracking keeps
        // the pages from piling up in the context.
        var query = _db.Students.AsNoTracking()
            .Include(s => s.CurrentClass)
            .Where(s => s.SchoolId == schoolId && s.IsArchived == archivedOnly)
            .OrderBy(s => s.LastName)
            .ThenBy(s => s.FirstName)
            .ThenBy(s => s.Id);

        for (int skip = 0; ; skip += BatchSize)
        {
            var batch = await query.Skip(skip).Take(BatchSize).ToListAsync(cancellationToken);
            if (batch.Count == 0) break;
            foreach (var s in batch)
            {
                ws.Cell(row, 1).Value = s.AdmissionNumber;
                ws.Cell(row, 2).Value = s.FirstName;
                ws.Cell(row, 3).Value = s.LastName;
                // Optional text fields are written as empty strings instead of leaving the cell
                // unset.
                ws.Cell(row, 4).Value = s.OtherNames ?? "";
                // The birth date is written as ISO text, so Excel shows it as a string, not a date
                // cell.
                ws.Cell(row, 5).Value = s.DateOfBirth.ToString("yyyy-MM-dd");
                ws.Cell(row, 6).Value = s.Gender;
                ws.Cell(row, 7).Value = s.Status.ToString();
                ws.Cell(row, 8).Value = s.CurrentClass?.ClassName ?? "";
                ws.Cell(row, 9).Value = s.MotherName ?? "";
                ws.Cell(row, 10).Value = s.MotherNumber ?? "";
                ws.Cell(row, 11).Value = s.FatherName ?? "";
                ws.Cell(row, 12).Value = s.FatherNumber ?? "";
                row++;
            }
        }
    }

    private async Task WriteStaffAsync(IXLWorksheet ws, Guid schoolId, CancellationToken cancellationToken)
    {
        WriteHeader(ws, "Employee No.", "First Name", "Last Name", "Email", "Phone", "Gender", "Status", "Is Teacher");

        int row = 2;
        // Staff of every status are included; only the census section filters to active staff.
        var query = _db.Staff.AsNoTracking()
            .Where(s => s.SchoolId == schoolId)
            .OrderBy(s => s.LastName)
            .ThenBy(s => s.Id);

        for (int skip = 0; ; skip += BatchSize)
        {
            var batch = await query.Skip(skip).Take(BatchSize).ToListAsync(cancellationToken);
            if (batch.Count == 0) break;
            foreach (var s in batch)
            {
                ws.Cell(row, 1).Value = s.EmployeeNumber;
                ws.Cell(row, 2).Value = s.FirstName;
                ws.Cell(row, 3).Value = s.LastName;
                ws.Cell(row, 4).Value = s.Email;
                ws.Cell(row, 5).Value = s.PhoneNumber ?? "";
                ws.Cell(row, 6).Value = s.Gender;
                ws.Cell(row, 7).Value = s.Status.ToString();
                ws.Cell(row, 8).Value = s.IsTeacher ? "Yes" : "No";
                row++;
            }
        }
    }

    private async Task WriteRemarksAsync(IXLWorksheet ws, Guid schoolId, CancellationToken cancellationToken)
    {
        WriteHeader(ws, "Student", "Term", "Conduct", "Interest", "Attitude", "Teacher's Remarks", "Status");

        int row = 2;
        // Enrollment.Student and Term are eager-loaded because each row reads the student's name
        // and the term name through them.
        var query = _db.StudentRemarks.AsNoTracking()
            .Include(r => r.Enrollment).ThenInclude(e => e.Student)
            .Include(r => r.Term)
            .Where(r => r.SchoolId == schoolId)
            .OrderBy(r => r.CreatedAt)
            .ThenBy(r => r.Id);

        for (int skip = 0; ; skip += BatchSize)
        {
            var batch = await query.Skip(skip).Take(BatchSize).ToListAsync(cancellationToken);
            if (batch.Count == 0) break;
            foreach (var r in batch)
            {
                ws.Cell(row, 1).Value = $"{r.Enrollment.Student.FirstName} {r.Enrollment.Student.LastName}";
                ws.Cell(row, 2).Value = r.Term.Name;
                ws.Cell(row, 3).Value = r.Conduct ?? "";
                ws.Cell(row, 4).Value = r.Interest ?? "";
                ws.Cell(row, 5).Value = r.Attitude ?? "";
                ws.Cell(row, 6).Value = r.TeachersRemarks ?? "";
                ws.Cell(row, 7).Value = r.Status.ToString();
                row++;
            }
        }
    }

    private async Task WriteAssessmentsAsync(IXLWorksheet ws, Guid schoolId, CancellationToken cancellationToken)
    {
        WriteHeader(ws, "Student", "Subject", "Term", "Class Work", "Exam", "Total", "Status");

        int row = 2;
        // Subject is loaded as well, because a missing name snapshot falls back to the subject's
        // current name.
        var query = _db.StudentAssessments.AsNoTracking()
            .Include(a => a.Enrollment).ThenInclude(e => e.Student)
            .Include(a => a.Subject)
            .Include(a => a.Term)
            .Where(a => a.SchoolId == schoolId)
            .OrderBy(a => a.CreatedAt)
            .ThenBy(a => a.Id);

        for (int skip = 0; ; skip += BatchSize)
        {
            var batch = await query.Skip(skip).Take(BatchSize).ToListAsync(cancellationToken);
            if (batch.Count == 0) break;
            foreach (var a in batch)
            {
                ws.Cell(row, 1).Value = $"{a.Enrollment.Student.FirstName} {a.Enrollment.Student.LastName}";
                // The name saved with the assessment takes precedence, so renaming a subject later
                // does not change older rows.
                ws.Cell(row, 2).Value = a.SubjectNameSnapshot ?? a.Subject.SubjectName;
                ws.Cell(row, 3).Value = a.Term.Name;
                // A missing score gives an empty cell. A present score is written as text from
                // ToString, not as a number.
                ws.Cell(row, 4).Value = a.ClassWork is { } cw ? cw.ToString() : "";
                ws.Cell(row, 5).Value = a.Exam is { } ex ? ex.ToString() : "";
                ws.Cell(row, 6).Value = a.TotalScore is { } t ? t.ToString() : "";
                ws.Cell(row, 7).Value = a.Status.ToString();
                row++;
            }
        }
    }

    private async Task WriteSubjectsAsync(IXLWorksheet ws, Guid schoolId, CancellationToken cancellationToken)
    {
        WriteHeader(ws, "Subject Name", "Subject Code", "Is Core", "Is Active");

        // Subjects and classes are read in one query with no paging.
        var subjects = await _db.Subjects.AsNoTracking()
            .Where(s => s.SchoolId == schoolId)
            .OrderBy(s => s.SubjectName)
            .ToListAsync(cancellationToken);
        int row = 2;
        foreach (var s in subjects)
        {
            ws.Cell(row, 1).Value = s.SubjectName;
            ws.Cell(row, 2).Value = s.SubjectCode ?? "";
            ws.Cell(row, 3).Value = s.IsCore ? "Yes" : "No";
            ws.Cell(row, 4).Value = s.IsActive ? "Yes" : "No";
            row++;
        }
    }

    private async Task WriteClassesAsync(IXLWorksheet ws, Guid schoolId, CancellationToken cancellationToken)
    {
        WriteHeader(ws, "Class Name", "Class Code", "Is Active");

        var classes = await _db.ClassRooms.AsNoTracking()
            .Where(c => c.SchoolId == schoolId)
            .OrderBy(c => c.ClassName)
            .ToListAsync(cancellationToken);
        int row = 2;
        foreach (var c in classes)
        {
            ws.Cell(row, 1).Value = c.ClassName;
            ws.Cell(row, 2).Value = c.ClassCode ?? "";
            ws.Cell(row, 3).Value = c.IsActive ? "Yes" : "No";
            row++;
        }
    }

    private async Task WriteBillingAsync(IXLWorksheet ws, Guid schoolId, CancellationToken cancellationToken)
    {
        // Student is eager-loaded for the name column. Class and fee category names come from
        // fields stored on the bill itself.
        WriteHeader(ws, "Bill No.", "Student", "Class", "Fee Category", "Original Amount (GHS)", "Amount Due (GHS)", "Amount Paid (GHS)");

        int row = 2;
        var query = _db.StudentBills.AsNoTracking()
            .Include(b => b.Student)
            .Where(b => b.SchoolId == schoolId)
            .OrderBy(b => b.CreatedAt)
            .ThenBy(b => b.Id);

        for (int skip = 0; ; skip += BatchSize)
        {
            var batch = await query.Skip(skip).Take(BatchSize).ToListAsync(cancellationToken);
            if (batch.Count == 0) break;
            foreach (var b in batch)
            {
                ws.Cell(row, 1).Value = b.BillNumber;
                ws.Cell(row, 2).Value = $"{b.Student.FirstName} {b.Student.LastName}";
                ws.Cell(row, 3).Value = b.ClassName;
                ws.Cell(row, 4).Value = b.FeeCategoryName;
                // Stored amounts are divided by 100 to give the GHS figures named in the headers;
                // for example, 12550 is written as 125.50. Casting to decimal first keeps the
                // division exact.
                ws.Cell(row, 5).Value = (decimal)b.OriginalAmount / 100m;
                ws.Cell(row, 6).Value = (decimal)b.AmountDue / 100m;
                ws.Cell(row, 7).Value = (decimal)b.AmountPaid / 100m;
                row++;
            }
        }
    }

    private async Task WriteCensusAsync(IXLWorksheet ws, Guid schoolId, CancellationToken cancellationToken)
    {
        // Only the year flagged as current is used. Without one, the sheet holds only the title
        // and a notice.
        var academicYear = await _db.AcademicYears.FirstOrDefaultAsync(a => a.SchoolId == schoolId && a.IsCurrent, cancellationToken);

        // The title goes on row 1 and the subtitle on row 2. Adding 2 moves to row 4, so the first
        // section title lands on row 4, its header on row 6 and its data from row 7.
        int row = WriteSectionTitle(ws, 1, "GES Annual School Census");
        ws.Cell(row, 1).Value = academicYear == null
            ? "No current academic year set."
            : $"Academic Year: {academicYear.Name} — Generated {DateTimeOffset.UtcNow:dd MMM yyyy}";
        row += 2;

        if (academicYear == null) return;

        // Student enrollment by class + gender.
        row = WriteSectionTitle(ws, row, "Enrollment by Class & Gender");
        row++;
        WriteHeaderRow(ws, row, "Class", "Male", "Female", "Total", "Average Age");
        row++;

        // Only active enrollments in the current year are counted. Grouping is by class name in
        // memory, so two classrooms with the same name are merged into one row.
        var enrollments = await _db.Enrollments.AsNoTracking()
            .Include(e => e.Student)
            .Include(e => e.ClassRoom)
            .Where(e => e.SchoolId == schoolId && e.AcademicYearId == academicYear.Id && e.Status == EnrollmentStatus.Active)
            .ToListAsync(cancellationToken);

        var today = DateTime.UtcNow;
        foreach (var grp in enrollments.GroupBy(e => e.ClassRoom.ClassName).OrderBy(g => g.Key))
        {
            var students = grp.Select(e => e.Student).ToList();
            // Gender matches "Male" or "Female" ignoring case. Any other value counts only toward
            // Total, so Male plus Female can be less than Total.
            int male = students.Count(s => string.Equals(s.Gender, "Male", StringComparison.OrdinalIgnoreCase));
            int female = students.Count(s => string.Equals(s.Gender, "Female", StringComparison.OrdinalIgnoreCase));
            // Age in years is elapsed days divided by 365.25; for example, 3,652.5 days gives
            // 10.0. The per-class average is rounded to one decimal below.
            double avgAge = students.Count > 0 ? students.Average(s => (today - s.DateOfBirth).TotalDays / 365.25) : 0;

            ws.Cell(row, 1).Value = grp.Key;
            ws.Cell(row, 2).Value = male;
            ws.Cell(row, 3).Value = female;
            ws.Cell(row, 4).Value = students.Count;
            ws.Cell(row, 5).Value = Math.Round(avgAge, 1);
            row++;
        }
        row++;

        // Staff metrics.
        row = WriteSectionTitle(ws, row, "Staff");
        row++;
        WriteHeaderRow(ws, row, "Metric", "Count");
        row++;
        // Only active staff are loaded, and the three counts below come from that single list in
        // memory.
        var staff = await _db.Staff.AsNoTracking()
            .Where(s => s.SchoolId == schoolId && s.Status == StaffStatus.Active)
            .ToListAsync(cancellationToken);
        ws.Cell(row, 1).Value = "Total Active Staff"; ws.Cell(row, 2).Value = staff.Count; row++;
        ws.Cell(row, 1).Value = "Teaching Staff"; ws.Cell(row, 2).Value = staff.Count(s => s.IsTeacher); row++;
        ws.Cell(row, 1).Value = "Non-Teaching Staff"; ws.Cell(row, 2).Value = staff.Count(s => !s.IsTeacher); row++;
        row++;

        WriteHeaderRow(ws, row, "Highest Qualification", "Count");
        row++;
        // Null or whitespace qualifications are grouped as "Not recorded". Groups are sorted by
        // descending size, and groups of equal size keep the order in which they first appear.
        foreach (var grp in staff.GroupBy(s => string.IsNullOrWhiteSpace(s.HighestQualification) ? "Not recorded" : s.HighestQualification).OrderByDescending(g => g.Count()))
        {
            ws.Cell(row, 1).Value = grp.Key;
            ws.Cell(row, 2).Value = grp.Count();
            row++;
        }
        row++;

        row = WriteSectionTitle(ws, row, "Infrastructure");
        row++;
        WriteHeaderRow(ws, row, "Metric", "Value");
        row++;
        // Infrastructure figures come from a supplement record for the current year. If none
        // exists, a prompt is written and the sheet ends there.
        var census = await _db.SchoolCensusSupplements.AsNoTracking()
            .FirstOrDefaultAsync(c => c.SchoolId == schoolId && c.AcademicYearId == academicYear.Id, cancellationToken);
        if (census == null)
        {
            ws.Cell(row, 1).Value = "Not yet recorded - fill in the census supplement form under School Settings before submitting.";
            return;
        }
        // A missing count leaves an empty cell, while each boolean flag is written as Yes or No.
        ws.Cell(row, 1).Value = "Classrooms"; ws.Cell(row, 2).Value = census.ClassroomCount?.ToString() ?? ""; row++;
        ws.Cell(row, 1).Value = "Toilets (Boys)"; ws.Cell(row, 2).Value = census.ToiletCountBoys?.ToString() ?? ""; row++;
        ws.Cell(row, 1).Value = "Toilets (Girls)"; ws.Cell(row, 2).Value = census.ToiletCountGirls?.ToString() ?? ""; row++;
        ws.Cell(row, 1).Value = "Has Library"; ws.Cell(row, 2).Value = census.HasLibrary ? "Yes" : "No"; row++;
        ws.Cell(row, 1).Value = "Has Computer Lab"; ws.Cell(row, 2).Value = census.HasComputerLab ? "Yes" : "No"; row++;
        ws.Cell(row, 1).Value = "Has Electricity"; ws.Cell(row, 2).Value = census.HasElectricity ? "Yes" : "No"; row++;
        ws.Cell(row, 1).Value = "Has Potable Water Source"; ws.Cell(row, 2).Value = census.HasPotableWaterSource ? "Yes" : "No";
    }
}
