/*
 * Builds one merged PDF of report cards for every student enrolled in a bulk job's class and year,
 * uploads it, and records a time-limited link on the job. GenerateAsync loads the job and marks it
 * Processing, then loads the school, term, year and class. It walks the enrollments in surname
 * order and fetches each student's term scores, attendance and, if enabled, class position,
 * turning each into a ReportCardModel rendered by ReportCardPdfBuilder. Students without scores
 * are collected as not ready and stored on the job as JSON. After Processing, every outcome saves
 * the job before notifying the school, through FailAsync or the success branch.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using RalleTo.Application.Attendance;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.ParentApp;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Reports;

namespace RalleTo.Application.Students;

public class ClassReportCardGenerationService : IClassReportCardGenerationService
{
    /// <summary>
    /// Expiry for the download link handed out once the PDF is built.
    /// </summary>
    private static readonly TimeSpan DownloadLinkLifetime = TimeSpan.FromMinutes(20);

    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    private readonly IAttendanceService _attendance;
    private readonly INotificationBroadcaster _notifications;
    private readonly ILogger<ClassReportCardGenerationService> _logger;

    public ClassReportCardGenerationService(
        IApplicationDbContext db,
        IFileProxyService files,
        IAttendanceService attendance,
        INotificationBroadcaster notifications,
        ILogger<ClassReportCardGenerationService> logger)
    {
        _db = db;
        _files = files;
        _attendance = attendance;
        _notifications = notifications;
        _logger = logger;
    }

    /// <summary>
    /// Builds one report card per student enrolled in the job's class for its year and term, merged
    /// into a single PDF. Students without approved results are listed as not ready instead.
    /// </summary>
    public async Task GenerateAsync(Guid jobId, CancellationToken cancellationToken = default)
    {
        var job = await _db.ClassReportCardBulkJobs.FirstOrDefaultAsync(j => j.Id == jobId, cancellationToken);
        // Ready and Failed jobs are left untouched, so calling again for a finished job does
        // nothing. Any other status, Processing included, is rebuilt from scratch.
        if (job is null || job.Status is ClassReportCardJobStatus.Ready or ClassReportCardJobStatus.Failed) return;

        job.Status = ClassReportCardJobStatus.Processing;
        // Saved before the slow per-student loop so readers of the job can see it is in progress.
        await _db.SaveChangesAsync(cancellationToken);

        try
        {
            var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == job.SchoolId, cancellationToken);
            // The term must belong to the job's school, so a term of another school counts as
            // missing and fails the job.
            var term = await _db.Terms.FirstOrDefaultAsync(t => t.Id == job.TermId && t.SchoolId == job.SchoolId, cancellationToken);
            var year = await _db.AcademicYears.FirstOrDefaultAsync(y => y.Id == job.AcademicYearId, cancellationToken);
            var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == job.ClassRoomId, cancellationToken);
            if (school is null || term is null || year is null || classRoom is null)
            {
                await FailAsync(job, "The class, term or academic year no longer exists.", cancellationToken);
                return;
            }

            // Enrollments are matched by class and academic year only, not term; this ordering
            // fixes the page order of the merged PDF.
            var enrollments = await _db.Enrollments
                .Include(e => e.Student)
                .Where(e => e.ClassRoomId == job.ClassRoomId && e.AcademicYearId == job.AcademicYearId)
                .OrderBy(e => e.Student.LastName).ThenBy(e => e.Student.FirstName)
                .ToListAsync(cancellationToken);

            // The logo is downloaded once and shared by every student's model.
            var schoolLogo = await _files.DownloadAsync(school.LogoUrl, cancellationToken);
            var documents = new List<IDocument>();
            var notReady = new List<NotReadyStudentDto>();

            foreach (var enrollment in enrollments)
            {
                var student = enrollment.Student;
                var scores = await AssessmentTermQuery.GetAsync(_db, job.SchoolId, student.Id, job.TermId, cancellationToken);
                // A failed query and an empty assessment list both mark the student not ready;
                // only a failed query puts its errors, joined by spaces, into the reason.
                if (!scores.Succeeded || scores.Data!.Assessments.Count == 0)
                {
                    notReady.Add(new NotReadyStudentDto
                    {
                        StudentId = student.Id,
                        StudentName = BuildFullName(student.FirstName, student.OtherNames, student.LastName),
                        AdmissionNumber = student.AdmissionNumber,
                        Reason = scores.Succeeded ? "No approved assessment records for this term." : string.Join(" ", scores.Errors)
                    });
                    continue;
                }

                int? daysPresent;
                if (term.UseRemarksForAttendance)
                {
                    // When the term takes attendance from remarks, a missing remark leaves days
                    // present null.
                    daysPresent = scores.Data.Remark?.DaysPresent;
                }
                else
                {
                    // The summary is keyed by enrollment id, not student id; a failed lookup gives
                    // null rather than failing the whole job.
                    var attendance = await _attendance.GetStudentSummaryAsync(job.SchoolId, enrollment.Id, job.TermId, cancellationToken);
                    daysPresent = attendance.Succeeded ? attendance.Data?.DaysPresent : null;
                }

                (int Position, int OutOf)? position = null;
                if (school.ShowPositionOnReportCard)
                {
                    // Only queried when the school shows positions, so Position and PositionOutOf
                    // stay null otherwise.
                    position = await ClassPositionQuery.GetAsync(_db, job.SchoolId, job.ClassRoomId, job.AcademicYearId, job.TermId, enrollment.Id, cancellationToken);
                }

                // StudentPhoto is downloaded per student inside the initializer.
                var model = new ReportCardModel
                {
                    SchoolName = school.Name,
                    SchoolMotto = school.Motto,
                    SchoolAddress = school.Address,
                    SchoolPhone = school.Phone,
                    SchoolEmail = school.Email,
                    SchoolLogo = schoolLogo,

                    StudentName = BuildFullName(student.FirstName, student.OtherNames, student.LastName),
                    StudentAge = CalculateAge(student.DateOfBirth),
                    StudentDateOfBirth = student.DateOfBirth,
                    StudentGender = student.Gender,
                    AdmissionNumber = student.AdmissionNumber,
                    ClassName = classRoom.ClassName,
                    AcademicYearName = year.Name,
                    TermName = term.Name,
                    StudentPhoto = await _files.DownloadAsync(student.ImageUrl, cancellationToken),

                    Subjects = scores.Data.Assessments.Select(a => new ReportCardSubjectRow
                    {
                        SubjectName = a.SubjectName,
                        ClassWork = a.ClassWork,
                        Exam = a.Exam,
                        TotalScore = a.TotalScore,
                        Grade = a.Grade,
                        Remark = a.Remark,
                        Interpretation = a.Interpretation
                    }).ToList(),

                    Conduct = scores.Data.Remark?.Conduct,
                    Interest = scores.Data.Remark?.Interest,
                    Attitude = scores.Data.Remark?.Attitude,
                    TeachersRemarks = scores.Data.Remark?.TeachersRemarks,

                    AttendanceDaysPresent = daysPresent,
                    AttendanceTotalSchoolDays = term.TotalSchoolDays,

                    Position = position?.Position,
                    PositionOutOf = position?.OutOf,

                    PrimaryColor = school.PrimaryColor,
                    SecondaryColor = school.SecondaryColor,

                    RequestedByLabel = $"Generated by {job.RequestedByName} (Admin) - {DateTimeOffset.UtcNow:dd MMM yyyy}"
                };
                // The document is only described here; rendering to bytes happens once, at the
                // merge below.
                documents.Add(ReportCardPdfBuilder.BuildDocument(model));
            }

            // TotalStudents counts every enrollment and IncludedCount only rendered ones: 30
            // enrolled with 4 not ready gives 30 and 26.
            job.TotalStudents = enrollments.Count;
            job.IncludedCount = documents.Count;
            // Stored as null rather than an empty array when every student was ready.
            job.NotReadyJson = notReady.Count == 0 ? null : JsonSerializer.Serialize(notReady);

            // The counts and not-ready list are set before this check, so FailAsync saves them too
            // and the failed job still shows why each student was left out.
            if (documents.Count == 0)
            {
                await FailAsync(job, "No student in this class has approved results for this term.", cancellationToken);
                return;
            }

            // Merges the per-student documents in enrollment order and renders them into one byte
            // array.
            var pdf = Document.Merge(documents).GeneratePdf();
            // The upload gets the same lifetime that ExpiresAt records below.
            var url = await _files.UploadAsync(
                job.SchoolId,
                new MemoryStream(pdf),
                "report-cards",
                $"{classRoom.ClassName} - {term.Name} Academic Reports.pdf",
                "application/pdf",
                DownloadLinkLifetime,
                cancellationToken);

            job.FileProxyUrl = url;
            job.ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime);
            job.Status = ClassReportCardJobStatus.Ready;
            job.CompletedAt = DateTimeOffset.UtcNow;
            // The job is saved as Ready with its link before the school is notified.
            await _db.SaveChangesAsync(cancellationToken);
            await _notifications.NotifySchoolAsync(job.SchoolId, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Class report card job {JobId} failed.", jobId);
            // CancellationToken.None is used so the Failed status is still saved when the
            // exception came from cancellation of the original token.
            await FailAsync(job, "Generating the report cards failed. Please try again.", CancellationToken.None);
        }
    }

    /// <summary>
    /// Marks the job terminal and saves before notifying, so a status read prompted by the
    /// notification already sees Failed and the reason.
    /// </summary>
    private async Task FailAsync(ClassReportCardBulkJob job, string reason, CancellationToken cancellationToken)
    {
        // Setting Failed makes the guard at the top of GenerateAsync skip any later call for this
        // job.
        job.Status = ClassReportCardJobStatus.Failed;
        job.FailureReason = reason;
        job.CompletedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        await _notifications.NotifySchoolAsync(job.SchoolId, cancellationToken);
    }

    /// <summary>
    /// Whole years in UTC, less one if this year's birthday is still ahead; born 2010-09-01,
    /// checked 2025-06-01, gives 15 - 1 = 14.
    /// </summary>
    private static int CalculateAge(DateTime dateOfBirth)
    {
        var now = DateTime.UtcNow;
        var age = now.Year - dateOfBirth.Year;
        // The birth date at midnight is compared with the current time moved back age years, so
        // the birthday itself counts: born 2010-06-01, checked 2025-06-01 at 10:00, compares
        // 2010-06-01 00:00 with 2010-06-01 10:00, not later, so 15.
        if (dateOfBirth.Date > now.AddYears(-age)) age--;
        return age;
    }

    /// <summary>
    /// Null or blank parts are dropped, so a missing middle name leaves no double space: "Ann",
    /// null, "Lee" gives "Ann Lee".
    /// </summary>
    private static string BuildFullName(string firstName, string? otherNames, string lastName) =>
        string.Join(" ", new[] { firstName, otherNames, lastName }.Where(s => !string.IsNullOrWhiteSpace(s)));
}
