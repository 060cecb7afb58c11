/*
 * Builds a report card PDF for one student and term at a parent's request and returns a link that
 * expires. GenerateAsync first gets the school id from the parent access check. It then loads the
 * term, academic year, enrollment, student, school and parent, and returns a failure Result when a
 * required record is missing. Scores and remarks come from the parent academics service.
 * Attendance comes from those remarks or from the attendance service, and class position is
 * computed only when the school turns it on. The data is copied into a ReportCardModel, rendered
 * to bytes and uploaded, and the URL is returned with its expiry.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Attendance;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using EvvoRix.Reports;

namespace RalleTo.Application.ParentApp;

public class ReportCardService : IReportCardService
{
    private readonly IApplicationDbContext _db;
    private readonly IParentAcademicsService _academics;
    private readonly IFileProxyService _files;
    private readonly IAttendanceService _attendance;

    public ReportCardService(
        IApplicationDbContext db,
        IParentAcademicsService academics,
        IFileProxyService files,
        IAttendanceService attendance)
    {
        _db = db;
        _academics = academics;
        _files = files;
        _attendance = attendance;
    }

    /// <summary>
    /// The same span is passed to the upload and used for ExpiresAt, so the reported expiry follows
    /// the link's lifetime.
    /// </summary>
    private static readonly TimeSpan DownloadLinkLifetime = TimeSpan.FromMinutes(20);

    public async Task<Result<FileDownloadDto>> GenerateAsync(
        Guid parentId, Guid studentId, Guid termId, CancellationToken cancellationToken = default)
    {
        // A null school id gives "Student not found.", the same message used below when the
        // student or school row is missing.
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<FileDownloadDto>.Failure("Student not found.");

        // Matching on the resolved school id means a term belonging to another school is not
        // found.
        var term = await _db.Terms.FirstOrDefaultAsync(t => t.Id == termId && t.SchoolId == schoolId, cancellationToken);
        if (term is null)
            return Result<FileDownloadDto>.Failure("Term not found.");

        // The year is loaded here but checked together with the enrollment, so a missing year also
        // gives the enrollment failure message.
        var year = await _db.AcademicYears.FirstOrDefaultAsync(y => y.Id == term.AcademicYearId, cancellationToken);

        // The enrollment is matched by academic year, not by term. ClassRoom is included because
        // the model reads its ClassName.
        var enrollment = await _db.Enrollments
            .Include(e => e.ClassRoom)
            .FirstOrDefaultAsync(e => e.StudentId == studentId && e.AcademicYearId == term.AcademicYearId, cancellationToken);
        if (enrollment is null || year is null)
            return Result<FileDownloadDto>.Failure("No enrollment found for this term.");

        var student = await _db.Students.FirstOrDefaultAsync(s => s.Id == studentId, cancellationToken);
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (student is null || school is null)
            return Result<FileDownloadDto>.Failure("Student not found.");

        // Parent may be null, and the download label then falls back to "Parent".
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == parentId, cancellationToken);

        // Assessments are fetched with the same parent id, and their errors are passed through
        // unchanged.
        var assessmentsResult = await _academics.GetAssessmentsAsync(parentId, studentId, termId, cancellationToken);
        if (!assessmentsResult.Succeeded)
            return Result<FileDownloadDto>.Failure(assessmentsResult.Errors);

        var logoBytes = await _files.DownloadAsync(school.LogoUrl, cancellationToken);
        var studentBytes = await _files.DownloadAsync(student.ImageUrl, cancellationToken);

        var age = CalculateAge(student.DateOfBirth);

        int? daysPresent;
        // The term chooses where days present comes from: the remark record, or the attendance
        // summary for this enrollment. A missing remark or a failed summary leaves the value null
        // and does not fail the report.
        if (term.UseRemarksForAttendance)
        {
            daysPresent = assessmentsResult.Data!.Remark?.DaysPresent;
        }
        else
        {
            var summaryResult = await _attendance.GetStudentSummaryAsync(schoolId.Value, enrollment.Id, termId, cancellationToken);
            daysPresent = summaryResult.Succeeded ? summaryResult.Data?.DaysPresent : null;
        }

        (int Rank, int OutOf)? position = null;
        // When the school turns this off, position stays null, so Position and PositionOutOf are
        // both null.
        if (school.ShowPositionOnReportCard)
        {
            position = await ClassPositionQuery.GetAsync(
                _db, schoolId.Value, enrollment.ClassRoomId, term.AcademicYearId, termId, enrollment.Id, cancellationToken);
        }

        var model = new ReportCardModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolAddress = school.Address,
            SchoolPhone = school.Phone,
            SchoolEmail = school.Email,
            SchoolLogo = logoBytes,
            StudentName = BuildFullName(student.FirstName, student.OtherNames, student.LastName),
            StudentAge = age,
            StudentDateOfBirth = student.DateOfBirth,
            StudentGender = student.Gender,
            AdmissionNumber = student.AdmissionNumber,
            ClassName = enrollment.ClassRoom.ClassName,
            AcademicYearName = year.Name,
            TermName = term.Name,
            StudentPhoto = studentBytes,
            Subjects = assessmentsResult.Data!.Assessments.Select(a => new ReportCardSubjectRow
            {
                SubjectName = a.SubjectName,
                ClassWork = a.ClassWork,
                Exam = a.Exam,
                TotalScore = a.TotalScore,
                Grade = a.Grade,
                Remark = a.Remark,
                Interpretation = a.Interpretation
            }).ToList(),
            Conduct = assessmentsResult.Data!.Remark?.Conduct,
            Interest = assessmentsResult.Data!.Remark?.Interest,
            Attitude = assessmentsResult.Data!.Remark?.Attitude,
            TeachersRemarks = assessmentsResult.Data!.Remark?.TeachersRemarks,
            AttendanceDaysPresent = daysPresent,
            AttendanceTotalSchoolDays = term.TotalSchoolDays,
            Position = position?.Rank,
            PositionOutOf = position?.OutOf,
            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor,
            RequestedByLabel = $"Downloaded by {parent?.Name ?? "Parent"} (Parent) - {DateTimeOffset.UtcNow:dd MMM yyyy}"
        };

        var zip = ReportCardPdfBuilder.Build(model);
        // The PDF bytes are wrapped in a memory stream and stored under the school id. The
        // returned URL becomes DownloadUrl.
        var url = await _files.UploadAsync(schoolId.Value, new MemoryStream(zip), "report-cards", "report-card.pdf", "application/pdf", DownloadLinkLifetime, cancellationToken);
        return Result<FileDownloadDto>.Success(new FileDownloadDto { DownloadUrl = url, ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime) });
    }

    /// <summary>
    /// Counts whole years in UTC by subtracting the birth year, then taking one off if the birthday
    /// has not yet come this year.
    /// </summary>
    private static int CalculateAge(DateTime dateOfBirth)
    {
        var today = DateTime.UtcNow;
        var age = today.Year - dateOfBirth.Year;
        // Example: born in September, and today is March fourteen years later. Age starts at 14,
        // the birth date falls after today shifted back 14 years, so the result is 13. A birthday
        // falling today counts as passed.
        if (dateOfBirth.Date > today.AddYears(-age)) age--;
        return age;
    }

    /// <summary>
    /// Null or blank parts are dropped, so "First", null, "Last" gives "First Last" with no double
    /// space.
    /// </summary>
    private static string BuildFullName(string firstName, string? otherNames, string lastName) =>
        string.Join(" ", new[] { firstName, otherNames, lastName }.Where(s => !string.IsNullOrWhiteSpace(s)));
}
