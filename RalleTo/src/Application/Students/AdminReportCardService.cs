/*
 * Builds a student's end-of-term report card as a PDF, stores it and returns a time-limited
 * download link. GenerateAsync loads the student, term, academic year, enrollment and school, all
 * scoped to the given school, and stops with a failure result at the first missing piece. It then
 * gathers assessment scores, attendance and an optional class position, and maps them into a
 * report model. The PDF is built from that model and uploaded through the file proxy. The same
 * link lifetime sets both the upload expiry and the ExpiresAt value returned to the caller.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Attendance;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.ParentApp;
using RalleTo.Domain.Entities;
using EvvoRix.Reports;

namespace RalleTo.Application.Students;


public class AdminReportCardService : IAdminReportCardService
{
    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    private readonly IAttendanceService _attendance;

    public AdminReportCardService(IApplicationDbContext db, IFileProxyService files, IAttendanceService attendance)
    {
        _db = db;
        _files = files;
        _attendance = attendance;
    }

    public async Task<Result<FileDownloadDto>> GenerateAsync(Guid schoolId, Guid studentId, Guid termId, string actorName, CancellationToken cancellationToken = default
    )
    {
        // Both the student and the term are matched on schoolId as well as their id, so an id from
        // another school is treated as not found.
        var student = await _db.Students.FirstOrDefaultAsync(s => s.Id == studentId && s.SchoolId == schoolId, cancellationToken);
        if (student == null) return Result<FileDownloadDto>.Failure("Student not found.");

        var term = await _db.Terms.FirstOrDefaultAsync(t => t.Id == termId && t.SchoolId == schoolId, cancellationToken);
        if (term == null) return Result<FileDownloadDto>.Failure("Term not found.");

        var year = await _db.AcademicYears.FirstOrDefaultAsync(y => y.Id == term.AcademicYearId, cancellationToken);
        // The enrollment is found through the term's academic year rather than the term itself.
        // Its ClassRoom is included because the class name is read later.
        var enrollment = await _db.Enrollments.Include(e => e.ClassRoom).FirstOrDefaultAsync(e => e.StudentId == studentId && e.AcademicYearId == term.AcademicYearId, cancellationToken);

        // A missing academic year is reported with the same enrollment message as a missing
        // enrollment.
        if (enrollment == null || year == null) return Result<FileDownloadDto>.Failure("No enrollment found for this term.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null) return Result<FileDownloadDto>.Failure("School not found.");

        var scores = await AssessmentTermQuery.GetAsync(_db, schoolId, studentId, termId, cancellationToken);
        // Errors from the score query are passed through unchanged. A successful query with no
        // assessments still fails, so an empty report card is never produced.
        if (!scores.Succeeded) return Result<FileDownloadDto>.Failure(scores.Errors);
        if (scores.Data.Assessments.Count == 0) return Result<FileDownloadDto>.Failure("No approved assessment records found for this student in this term.");

        var schoolLogo = await _files.DownloadAsync(school.LogoUrl, cancellationToken);
        var studentPhoto = await _files.DownloadAsync(student.ImageUrl, cancellationToken);

        var studentAge = CalculateAge(student.DateOfBirth);

        int? daysPresent;

        // Days present come either from the term remark or from the attendance service, depending
        // on the term's setting.
        if (term.UseRemarksForAttendance)
        {
            daysPresent = scores.Data.Remark?.DaysPresent;
        }
        else
        {
            var studentAttendanceSummary = await _attendance.GetStudentSummaryAsync(schoolId, enrollment.Id, termId, cancellationToken);
            // A failed attendance lookup leaves days present null instead of failing the whole
            // report card.
            daysPresent = studentAttendanceSummary.Succeeded ? studentAttendanceSummary.Data?.DaysPresent : null;
        }

        (int Position, int OutOf)? position = null;
        // Position is only computed when the school enables it; otherwise both position fields on
        // the model stay null.
        if (school.ShowPositionOnReportCard)
        {
            position = await ClassPositionQuery.GetAsync(_db, schoolId, enrollment.ClassRoomId, term.AcademicYearId, termId, enrollment.Id, cancellationToken);
        }

        var model = new ReportCardModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolAddress = school.Address,
            SchoolPhone = school.Phone,
            SchoolEmail = school.Email,
            SchoolLogo = schoolLogo,

            StudentName = BuildFullName(student.FirstName, student.OtherNames, student.LastName),
            StudentAge = studentAge,
            StudentDateOfBirth = student.DateOfBirth,
            StudentGender = student.Gender,
            AdmissionNumber = student.AdmissionNumber,
            ClassName = enrollment.ClassRoom.ClassName,
            AcademicYearName = year.Name,
            TermName = term.Name,
            StudentPhoto = studentPhoto,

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


            RequestedByLabel = $"Generated by {actorName} (Admin) - {DateTimeOffset.UtcNow:dd MMM yyyy}"
        };

        var pdf = ReportCardPdfBuilder.Build(model);

        var fileName = $"{student.FirstName} {student.LastName} - {student.AdmissionNumber} Academic Report.pdf";

        var url = await _files.UploadAsync(
            schoolId,
            new MemoryStream(pdf),
            "report-cards",
            fileName,
            "application/pdf",
            DownloadLinkLifetime,
            cancellationToken);

        // ExpiresAt is measured from the time after the upload, using the same lifetime that was
        // passed to UploadAsync.
        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = url,
            ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime)
        });      
    }

    /// <summary>
    /// Subtracts birth year from the current UTC year, then takes one off if the birthday has not
    /// yet come this year. For example, someone born in September gets 14 and then 13 when the
    /// calculation runs in March fourteen calendar years later. On the birthday itself, the
    /// midnight birth date is not later than the shifted current time, so that birthday counts as
    /// reached.
    /// </summary>
    static int CalculateAge(DateTime dateOfBirth)
    {
        var today = DateTime.UtcNow;
        var age = today.Year - dateOfBirth.Year;

        // If birthday hasn't occurred yet this year, subtract 1
        if (dateOfBirth.Date > today.AddYears(-age))
            age--;

        return age;
    }

    static string BuildFullName(string firstName, string otherNames, string lastName)
    {
        // Parts that are null or whitespace are skipped, so a student without other names gets
        // "First Last" with a single space between.
        return string.Join(" ", new[] { firstName, otherNames, lastName }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    /// <summary>
    /// Twenty minutes, used for both the upload link lifetime and the reported expiry.
    /// </summary>
    static readonly TimeSpan DownloadLinkLifetime = TimeSpan.FromMinutes(20);
}
