/*
 * Builds PDF profile reports for a school's students, for one student or merged for a list, and
 * returns a download link that expires. Both paths scope every lookup by schoolId. They fetch the
 * school logo and student photos through the file proxy and turn approved certificates into rows
 * with readable type labels from the certificate catalogue. They then fill a StudentDataModel and
 * pass it to StudentDataPdfBuilder. The PDF bytes are uploaded through the same proxy with a fixed
 * lifetime, and ExpiresAt is computed from that same lifetime. A missing student or school, or an
 * empty id list, is returned as a failed Result.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Certificates;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Enums;
using EvvoRix.Reports;
using QuestPDF.Fluent;

namespace RalleTo.Application.Students;

public class StudentDataReportService : IStudentDataReportService
{
    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    private readonly ICertificateService _certificates;

    /// <summary>
    /// Used for both the upload expiry and the reported ExpiresAt, so the link lifetime given to
    /// the store and the time told to the caller come from one value.
    /// </summary>
    private static readonly TimeSpan DownloadLinkLifetime = TimeSpan.FromMinutes(20);

    public StudentDataReportService(IApplicationDbContext db, IFileProxyService files, ICertificateService certificates)
    {
        _db = db;
        _files = files;
        _certificates = certificates;
    }

    /// <summary>
    /// The student must match both studentId and schoolId, so an id from another school gives
    /// "Student not found." The student is checked before the school is loaded.
    /// </summary>
    public async Task<Result<FileDownloadDto>> GenerateAsync(
        Guid schoolId, Guid studentId, string actorName, CancellationToken cancellationToken = default)
    {
        // CurrentClass is included because ClassName is read from it when the model is filled;
        // this query loads no other navigation.
        var student = await _db.Students
            .Include(s => s.CurrentClass)
            .FirstOrDefaultAsync(s => s.Id == studentId && s.SchoolId == schoolId, cancellationToken);

        if (student is null) return Result<FileDownloadDto>.Failure("Student not found.");

        var school = await _db.Schools
            .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);

        if (school is null) return Result<FileDownloadDto>.Failure("School not found.");

        var schoolLogo = await _files.DownloadAsync(school.LogoUrl, cancellationToken);
        var studentPhoto = await _files.DownloadAsync(student.ImageUrl, cancellationToken);

        // The catalogue is keyed by the enum name string. ToDictionary throws if the catalogue
        // holds a Value twice.
        var typeLabels = _certificates.GetTypeCatalog()
            .ToDictionary(t => t.Value, t => t.Label);

        // Filtering, ordering by ApprovedAt (oldest first) and the column projection run in the
        // database, with AcademicYear.Name pulled through the navigation. The label lookup runs
        // only after ToListAsync, in memory, because the dictionary cannot be translated into the
        // query. A type with no catalogue entry falls back to its enum name.
        var certificates = (await _db.Certificates
                .Where(c => c.StudentId == studentId && c.SchoolId == schoolId && c.Status == ApprovalStatus.Approved)
                .OrderBy(c => c.ApprovedAt)
                .Select(c => new
                {
                    c.Title,
                    c.Type,
                    c.CertificateNumber,
                    AcademicYearName = c.AcademicYear.Name
                })
                .ToListAsync(cancellationToken))
            .Select(c => new StudentDataCertificateRow
            {
                Title = c.Title,
                TypeLabel = typeLabels.GetValueOrDefault(c.Type.ToString(), c.Type.ToString()),
                AcademicYearName = c.AcademicYearName,
                CertificateNumber = c.CertificateNumber,
            })
            .ToList();

        var data = new StudentDataModel
        {
            SchoolName            = school.Name,
            SchoolMotto           = school.Motto,
            SchoolAddress         = school.Address,
            SchoolPhone           = school.Phone,
            SchoolEmail           = school.Email,
            SchoolLogo            = schoolLogo,

            StudentName           = $"{student.FirstName} {student.LastName}",
            AdmissionNumber       = student.AdmissionNumber,
            Status                = student.Status.ToString(),
            DateOfBirth           = student.DateOfBirth,
            Gender                = student.Gender,
            ClassName             = student.CurrentClass.ClassName,
            StudentPhoto          = studentPhoto,

            MotherName            = student.MotherName,
            MotherNumber          = student.MotherNumber,
            FatherName            = student.FatherName,
            FatherNumber          = student.FatherNumber,
            Address               = student.Address,

            EmergencyName         = student.EmergencyName,
            EmergencyNumber       = student.EmergencyNumber,
            EmergencyRelationship = student.EmergencyRelationship,
            EmergencyAddress      = student.EmergencyAddress,

            WhatsAppNumber        = student.WhatsAppNumber,
            Notes                 = student.Notes,
            Certificates          = certificates,

            PrimaryColor          = school.PrimaryColor,
            SecondaryColor        = school.SecondaryColor,

            RequestedByLabel      = $"Generated by {actorName} (Admin) - {DateTimeOffset.UtcNow:dd MMM yyyy}",
        };

        // Build renders the single-student document straight to bytes, unlike the bulk path, which
        // collects unrendered documents first.
        var studentPdfBytes = StudentDataPdfBuilder.Build(data);

        // The file name is made from the student's first and last name and admission number,
        // followed by " Profile.pdf".
        var fileName = $"{student.FirstName} {student.LastName} - {student.AdmissionNumber} Profile.pdf";
        var downloadUrl = await _files.UploadAsync(
            schoolId,
            new MemoryStream(studentPdfBytes),
            "student-data",
            fileName,
            "application/pdf",
            expiry: DownloadLinkLifetime,
            cancellationToken: cancellationToken);

        // ExpiresAt is taken from the clock after the upload finishes, plus the same 20-minute
        // lifetime passed as expiry.
        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = downloadUrl,
            ExpiresAt   = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime)
        });
    }

    /// <summary>
    /// Produces one merged PDF for many students. An empty id list fails before any database or
    /// file work.
    /// </summary>
    public async Task<Result<FileDownloadDto>> GenerateBulkAsync(
        Guid schoolId, IReadOnlyList<Guid> studentIds, string actorName,
        CancellationToken cancellationToken = default)
    {
        if (studentIds.Count == 0) return Result<FileDownloadDto>.Failure("No student IDs provided.");

        var school = await _db.Schools
            .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);

        if (school is null) return Result<FileDownloadDto>.Failure("School not found.");

        var schoolLogo = await _files.DownloadAsync(school.LogoUrl, cancellationToken);

        // Ids that do not exist or belong to another school are dropped without error; the method
        // fails only if none match. Sorting by last name, then first name, sets the page order of
        // the merged PDF.
        var students = await _db.Students
            .Include(s => s.CurrentClass)
            .Where(s => studentIds.Contains(s.Id) && s.SchoolId == schoolId)
            .OrderBy(s => s.LastName)
            .ThenBy(s => s.FirstName)
            .ToListAsync(cancellationToken);

        if (students.Count == 0) return Result<FileDownloadDto>.Failure("No matching students found.");

        // Built once so every student's page carries the same generator text and date.
        var requestedByLabel = $"Generated by {actorName} (Admin) - {DateTimeOffset.UtcNow:dd MMM yyyy}";

        var typeLabels = _certificates.GetTypeCatalog()
            .ToDictionary(t => t.Value, t => t.Label);

        // Loads all certificates for the whole batch in one query instead of one query per
        // student. The ApprovedAt order set here carries into each group, because GroupBy keeps
        // the source order within a group.
        var approvedCertificates = await _db.Certificates
            .Where(c => studentIds.Contains(c.StudentId) && c.SchoolId == schoolId
                        && c.Status == ApprovalStatus.Approved)
            .OrderBy(c => c.ApprovedAt)
            .Select(c => new { c.StudentId, c.Title, c.Type, c.CertificateNumber, AcademicYearName = c.AcademicYear.Name })
            .ToListAsync(cancellationToken);

        // Only students with at least one approved certificate get a key here. Each row's type
        // label resolves the same way as in the single-student path.
        var certsByStudent = approvedCertificates
            .GroupBy(c => c.StudentId)
            .ToDictionary(g => g.Key, g => g.Select(c => new StudentDataCertificateRow
            {
                Title             = c.Title,
                TypeLabel         = typeLabels.GetValueOrDefault(c.Type.ToString(), c.Type.ToString()),
                AcademicYearName  = c.AcademicYearName,
                CertificateNumber = c.CertificateNumber,
            }).ToList());

        // Photos download in parallel (at most 8 at a time); the per-student documents are
        // then built one after another.

        var photos = await BoundedConcurrency.MapAsync(
            students,
            maxConcurrency: 8,
            selector: (student, ct) => _files.DownloadAsync(student.ImageUrl, ct),
            cancellationToken);

        // Collects unrendered documents so they can be merged and rendered as one PDF at the end.
        var documents = new List<QuestPDF.Infrastructure.IDocument>();

        // students[i] is paired with photos[i] by index, so this relies on the photo results
        // coming back in the same order as the students list.
        for (var i = 0; i < students.Count; i++)
        {
            var student = students[i];
            var studentPhoto = photos[i];

            // BuildDocument returns a document description rather than bytes; the rendering cost
            // is paid once, in the merge below.
            documents.Add(StudentDataPdfBuilder.BuildDocument(new StudentDataModel
            {
                SchoolName            = school.Name,
                SchoolMotto           = school.Motto,
                SchoolAddress         = school.Address,
                SchoolPhone           = school.Phone,
                SchoolEmail           = school.Email,
                SchoolLogo            = schoolLogo,

                StudentName           = $"{student.FirstName} {student.LastName}",
                AdmissionNumber       = student.AdmissionNumber,
                Status                = student.Status.ToString(),
                DateOfBirth           = student.DateOfBirth,
                Gender                = student.Gender,
                ClassName             = student.CurrentClass.ClassName,
                StudentPhoto          = studentPhoto,

                MotherName            = student.MotherName,
                MotherNumber          = student.MotherNumber,
                FatherName            = student.FatherName,
                FatherNumber          = student.FatherNumber,
                Address               = student.Address,

                EmergencyName         = student.EmergencyName,
                EmergencyNumber       = student.EmergencyNumber,
                EmergencyRelationship = student.EmergencyRelationship,
                EmergencyAddress      = student.EmergencyAddress,

                WhatsAppNumber        = student.WhatsAppNumber,
                Notes                 = student.Notes,
                Certificates          = certsByStudent.GetValueOrDefault(student.Id),

                PrimaryColor          = school.PrimaryColor,
                SecondaryColor        = school.SecondaryColor,

                RequestedByLabel      = requestedByLabel,
            }));
        }

        // Merge joins the documents in list order, so the pages follow the name sort applied when
        // the students were loaded.
        var pdfBytes = QuestPDF.Fluent.Document.Merge(documents).GeneratePdf();

        // The bulk upload uses a fixed file name and folder label, whatever students it holds,
        // with the same expiry as the single report.
        var downloadUrl = await _files.UploadAsync(
            schoolId,
            new MemoryStream(pdfBytes),
            "student-data-bulk",
            "student-data-bulk.pdf",
            "application/pdf",
            expiry: DownloadLinkLifetime,
            cancellationToken: cancellationToken);

        // As in the single path, ExpiresAt is computed after the upload from the shared lifetime.
        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = downloadUrl,
            ExpiresAt   = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime)
        });
    }
}
