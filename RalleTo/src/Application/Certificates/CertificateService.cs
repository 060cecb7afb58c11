/*
 * Runs the certificate workflow for a school: creating certificates singly (straight into review)
 * or as a draft batch, then submitting, editing, approving or returning them, and serving history,
 * previews and downloads. Every write goes through _db and is followed by an activity log entry.
 * Approval also builds a PDF with CertificatePdfBuilder, uploads it via _files, stores the
 * returned URL and a verification token, and then pushes a notification to the student's parents.
 * Reads that return DTOs load certificates with Student, AcademicYear and Term, because MapToDto
 * and BuildModelAsync dereference them. Status moves from Draft or Returned to Submitted, then to
 * Approved or Returned, and Approved certificates can no longer be edited.
 */
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Push;
using EvvoRix.Reports;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using CertificatePaperSize = RalleTo.Domain.Enums.CertificatePaperSize;

namespace RalleTo.Application.Certificates;

/// <summary>
/// Most public methods scope their queries by schoolId and report expected problems as Result
/// failures carrying a user-facing message rather than throwing.
/// </summary>
public class CertificateService : ICertificateService
{
    /// <summary>
    /// Options offered for certificate types. Value holds the CertificateType enum name, which
    /// DefaultTitleFor compares against type.ToString() to pick a default title. The list is shared
    /// by all instances and GetTypeCatalog returns it as-is.
    /// </summary>
    private static readonly List<CertificateTypeOption> TypeCatalog =
    [
        new() { Value = nameof(CertificateType.Graduation), Label = "Graduation", DefaultTitle = "Certificate of Graduation" },
        new() { Value = nameof(CertificateType.AcademicExcellence), Label = "Academic Excellence", DefaultTitle = "Certificate of Academic Excellence" },
        new() { Value = nameof(CertificateType.Attendance), Label = "Attendance", DefaultTitle = "Certificate of Perfect Attendance" },
        new() { Value = nameof(CertificateType.Conduct), Label = "Conduct", DefaultTitle = "Certificate of Good Conduct" },
        new() { Value = nameof(CertificateType.Other), Label = "Other / Custom", DefaultTitle = "Certificate of Recognition" }
    ];

    /// <summary>
    /// _db is the unit of work whose SaveChangesAsync commits each operation's tracked changes.
    /// </summary>
    private readonly IApplicationDbContext _db;
    private readonly IActivityLogger _activityLogger;
    /// <summary>
    /// _files both uploads generated PDFs and downloads stored PDFs and logos by URL.
    /// </summary>
    private readonly IFileProxyService _files;
    /// <summary>
    /// _cache holds downloaded school logos for five minutes.
    /// </summary>
    private readonly IAppCache _cache;
    /// <summary>
    /// _pushDevices supplies parent device tokens and deactivates the ones the sender reports back;
    /// _pushSender delivers the messages.
    /// </summary>
    private readonly IPushDeviceService _pushDevices;
    private readonly IPushSender _pushSender;
    // Base URL for the public verification link embedded in certificate PDFs.
    private readonly string _assessBaseUrl;

    /// <summary>
    /// config is optional; without it, or without the App:AssessAppBaseUrl key, the built-in
    /// default base URL is used.
    /// </summary>
    public CertificateService(
        IApplicationDbContext db,
        IActivityLogger activityLogger,
        IFileProxyService files,
        IAppCache cache,
        IPushDeviceService pushDevices,
        IPushSender pushSender,
        IConfiguration? config = null)
    {
        _db = db;
        _activityLogger = activityLogger;
        _files = files;
        _cache = cache;
        _pushDevices = pushDevices;
        _pushSender = pushSender;
        // Trailing slashes are trimmed because verify links are built as base + "/verify/c/" +
        // token, so a configured value ending in '/' would otherwise produce a double slash.
        _assessBaseUrl = (config?["App:AssessAppBaseUrl"] ?? "https://assess.example").TrimEnd('/');
    }

    /// <summary>
    /// Sends a push notification to the parents of a student when one of their certificates is approved.
    /// </summary>
    private async Task PushCertificateApprovedAsync(Guid studentId, Guid? certificateId, CancellationToken cancellationToken)
    {
        // Tokens are looked up for this one student's parents, with the student id wrapped in a
        // single-element collection.
        var tokens = await _pushDevices.GetActiveTokensForParentsOfStudentsAsync([studentId], cancellationToken);
        // No registered devices means nothing to send and nothing to deactivate.
        if (tokens.Count == 0)
        {
            return;
        }

        // The payload always carries studentId. certificateId is added only when a single
        // certificate is known, which ApproveManyAsync withholds for students with several
        // approvals.
        var data = new Dictionary<string, string> { ["studentId"] = studentId.ToString() };
        if (certificateId is { } id)
        {
            data["certificateId"] = id.ToString();
        }

        // The collection SendAsync returns is handed straight to DeactivateTokensAsync, so the
        // tokens the sender reports are turned off for later sends.
        var invalid = await _pushSender.SendAsync(tokens, "certificate_issued", data, cancellationToken);
        await _pushDevices.DeactivateTokensAsync(invalid, cancellationToken);
    }

    /// <summary>
    /// Returns the static catalog list itself, not a copy.
    /// </summary>
    public List<CertificateTypeOption> GetTypeCatalog() => TypeCatalog;

    /// <summary>
    /// Validates that the student, year and term belong to the school, inserts the certificate
    /// already in Submitted state, logs it, then reloads it with navigations for the DTO.
    /// </summary>
    public async Task<Result<CertificateDto>> CreateAsync(Guid schoolId, CreateCertificateRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // On the first failed check, the message is returned as a failure and nothing is written.
        var contextError = await ValidateContextAsync(schoolId, request.StudentId, request.AcademicYearId, request.TermId, cancellationToken);
        if (contextError is not null)
        {
            return Result<CertificateDto>.Failure(contextError);
        }

        var now = DateTimeOffset.UtcNow;
        // Title and achievement text are trimmed. Colours and signatories are stored as given;
        // null colours are resolved to the school's colours only when a PDF is built.
        var certificate = new Certificate
        {
            SchoolId = schoolId,
            StudentId = request.StudentId,
            AcademicYearId = request.AcademicYearId,
            TermId = request.TermId,
            Type = request.Type,
            Title = request.Title.Trim(),
            AchievementText = request.AchievementText.Trim(),
            PaperSize = request.PaperSize,
            PrimaryColor = request.PrimaryColor,
            SecondaryColor = request.SecondaryColor,
            Signatory1Name = request.Signatory1Name,
            Signatory1Title = request.Signatory1Title,
            Signatory1UseElectronicSignature = request.Signatory1UseElectronicSignature,
            Signatory2Name = request.Signatory2Name,
            Signatory2Title = request.Signatory2Title,
            Signatory2UseElectronicSignature = request.Signatory2UseElectronicSignature,
            // A single certificate goes straight into review on create.
            Status = ApprovalStatus.Submitted,
            CreatedBy = actor,
            SubmittedAt = now,
            SubmittedBy = actor
        };

        // Saved before logging and reloading, so the reload below finds the row.
        _db.Certificates.Add(certificate);
        await _db.SaveChangesAsync(cancellationToken);

        // The name is looked up separately because the new entity has no Student loaded; if no
        // student row matched, the log would read "the student".
        var studentName = await GetStudentNameAsync(certificate.StudentId, cancellationToken);
        await _activityLogger.LogAsync(schoolId, actor, "certificate.created",
            $"issued a {Describe(certificate.Type)} certificate for {studentName}, pending approval", cancellationToken: cancellationToken);

        // Reloaded through LoadEntityAsync because MapToDto dereferences Student and AcademicYear,
        // which the freshly added entity does not carry. The null-forgiving operator relies on the
        // row just saved.
        var created = await LoadEntityAsync(schoolId, certificate.Id, cancellationToken);
        return Result<CertificateDto>.Success(MapToDto(created!));
    }

    /// <summary>
    /// Creates one Draft certificate per distinct student, all sharing a new BatchId, and rejects
    /// the whole request if any check fails. The drafts then go to review together through
    /// SubmitBatchAsync.
    /// </summary>
    public async Task<Result<BulkCreateResult>> CreateBulkAsync(Guid schoolId, BulkCreateCertificateRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // An empty selection is rejected before any query runs.
        if (request.StudentIds.Count == 0)
        {
            return Result<BulkCreateResult>.Failure("Select at least one student.");
        }

        // The year and term checks mirror ValidateContextAsync but are done inline, because the
        // student check here covers many students at once.
        if (!await _db.AcademicYears.AnyAsync(a => a.Id == request.AcademicYearId && a.SchoolId == schoolId, cancellationToken))
        {
            return Result<BulkCreateResult>.Failure("Academic year not found.");
        }

        if (request.TermId is { } tid && !await _db.Terms.AnyAsync(t => t.Id == tid && t.SchoolId == schoolId && t.AcademicYearId == request.AcademicYearId, cancellationToken))
        {
            return Result<BulkCreateResult>.Failure("Term not found for the selected academic year.");
        }

        // Duplicates are removed first, so a student selected twice gets one certificate and the
        // missing count is not inflated.
        var studentIds = request.StudentIds.Distinct().ToList();
        // One query fetches the ids that exist in this school. For example, five selected ids with
        // four found gives missingCount 1 and the failure "1 selected student(s) were not found."
        var validStudentIds = (await _db.Students.Where(s => s.SchoolId == schoolId && studentIds.Contains(s.Id)).Select(s => s.Id).ToListAsync(cancellationToken)).ToHashSet();
        var missingCount = studentIds.Count(id => !validStudentIds.Contains(id));
        if (missingCount > 0)
        {
            return Result<BulkCreateResult>.Failure($"{missingCount} selected student(s) were not found.");
        }

        // A single fresh batch id ties the drafts together for submission, history filtering and
        // the reload below.
        var batchId = Guid.NewGuid();
        // Unlike CreateAsync, these start as Draft with no submission fields set.
        var certificates = studentIds.Select(studentId => new Certificate
        {
            SchoolId = schoolId,
            StudentId = studentId,
            AcademicYearId = request.AcademicYearId,
            TermId = request.TermId,
            Type = request.Type,
            Title = request.Title.Trim(),
            AchievementText = request.AchievementText.Trim(),
            PaperSize = request.PaperSize,
            PrimaryColor = request.PrimaryColor,
            SecondaryColor = request.SecondaryColor,
            Signatory1Name = request.Signatory1Name,
            Signatory1Title = request.Signatory1Title,
            Signatory1UseElectronicSignature = request.Signatory1UseElectronicSignature,
            Signatory2Name = request.Signatory2Name,
            Signatory2Title = request.Signatory2Title,
            Signatory2UseElectronicSignature = request.Signatory2UseElectronicSignature,
            Status = ApprovalStatus.Draft,
            CreatedBy = actor,
            BatchId = batchId
        }).ToList();

        // All drafts are inserted in one SaveChangesAsync call.
        _db.Certificates.AddRange(certificates);
        await _db.SaveChangesAsync(cancellationToken);

        await _activityLogger.LogAsync(schoolId, actor, "certificate.created",
            $"created a batch of {certificates.Count} {Describe(request.Type)} certificate draft(s)", cancellationToken: cancellationToken);

        // Reloaded by BatchId with navigations so that MapToDto can read the student, year and
        // term names.
        var saved = await _db.Certificates
            .Include(c => c.Student)
            .Include(c => c.AcademicYear)
            .Include(c => c.Term)
            .Where(c => c.BatchId == batchId)
            .ToListAsync(cancellationToken);

        return Result<BulkCreateResult>.Success(new BulkCreateResult
        {
            BatchId = batchId,
            Certificates = saved.Select(MapToDto).ToList()
        });
    }

    /// <summary>
    /// Moves every certificate in the batch to Submitted in one save and returns how many moved.
    /// </summary>
    public async Task<Result<int>> SubmitBatchAsync(Guid schoolId, Guid batchId, string actor, CancellationToken cancellationToken = default)
    {
        var certificates = await _db.Certificates.Where(c => c.SchoolId == schoolId && c.BatchId == batchId).ToListAsync(cancellationToken);
        // An unknown batch, or one belonging to another school, yields no rows and the not-found
        // failure.
        if (certificates.Count == 0)
        {
            return Result<int>.Failure("Batch not found.");
        }

        // All-or-nothing: a single certificate that is Submitted or Approved blocks the whole
        // batch, and nothing is changed.
        if (certificates.Any(c => c.Status is not (ApprovalStatus.Draft or ApprovalStatus.Returned)))
        {
            return Result<int>.Failure("Only draft or returned certificates in this batch can be submitted.");
        }

        // All certificates in the batch share one timestamp.
        var now = DateTimeOffset.UtcNow;
        foreach (var certificate in certificates)
        {
            certificate.Status = ApprovalStatus.Submitted;
            certificate.SubmittedAt = now;
            certificate.SubmittedBy = actor;
            // Any earlier return reason is cleared, since the certificate is back in review.
            certificate.ReturnedReason = null;
            certificate.UpdatedAt = now;
        }

        await _db.SaveChangesAsync(cancellationToken);

        await _activityLogger.LogAsync(schoolId, actor, "certificate.submitted",
            $"submitted {certificates.Count} certificate(s) for review", cancellationToken: cancellationToken);

        return Result<int>.Success(certificates.Count);
    }

    /// <summary>
    /// Overwrites all editable fields of a non-approved certificate after the same context checks
    /// as creation.
    /// </summary>
    public async Task<Result<CertificateDto>> UpdateAsync(Guid schoolId, Guid certificateId, UpdateCertificateRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var certificate = await _db.Certificates.FirstOrDefaultAsync(c => c.Id == certificateId && c.SchoolId == schoolId, cancellationToken);
        if (certificate is null)
        {
            return Result<CertificateDto>.Failure("Certificate not found.");
        }

        // Approved is the only locked state. Draft, Submitted and Returned certificates can all be
        // edited, and a Submitted one stays Submitted.
        if (certificate.Status == ApprovalStatus.Approved)
        {
            return Result<CertificateDto>.Failure("Approved certificates can no longer be edited.");
        }

        // Validation runs against the requested student, year and term, so a certificate can be
        // moved to another student within the same school.
        var contextError = await ValidateContextAsync(schoolId, request.StudentId, request.AcademicYearId, request.TermId, cancellationToken);
        if (contextError is not null)
        {
            return Result<CertificateDto>.Failure(contextError);
        }

        // Status is captured before the fields change, so both the resubmit step and the log
        // suffix know the earlier state.
        var wasReturned = certificate.Status == ApprovalStatus.Returned;
        var now = DateTimeOffset.UtcNow;

        certificate.StudentId = request.StudentId;
        certificate.AcademicYearId = request.AcademicYearId;
        certificate.TermId = request.TermId;
        certificate.Type = request.Type;
        certificate.Title = request.Title.Trim();
        certificate.AchievementText = request.AchievementText.Trim();
        certificate.PaperSize = request.PaperSize;
        certificate.PrimaryColor = request.PrimaryColor;
        certificate.SecondaryColor = request.SecondaryColor;
        certificate.Signatory1Name = request.Signatory1Name;
        certificate.Signatory1Title = request.Signatory1Title;
        certificate.Signatory1UseElectronicSignature = request.Signatory1UseElectronicSignature;
        certificate.Signatory2Name = request.Signatory2Name;
        certificate.Signatory2Title = request.Signatory2Title;
        certificate.Signatory2UseElectronicSignature = request.Signatory2UseElectronicSignature;
        certificate.UpdatedAt = now;

        // A returned certificate goes back into review automatically once corrected, so teachers
        // don't have to remember an explicit "resubmit" step after every correction.
        if (wasReturned)
        {
            certificate.Status = ApprovalStatus.Submitted;
            certificate.SubmittedAt = now;
            certificate.SubmittedBy = actor;
            certificate.ReturnedReason = null;
        }

        await _db.SaveChangesAsync(cancellationToken);

        // The name is queried from the possibly changed StudentId, so the log names the student
        // the certificate now belongs to.
        var studentName = await GetStudentNameAsync(certificate.StudentId, cancellationToken);
        var suffix = wasReturned ? " and resubmitted it for review" : "";
        await _activityLogger.LogAsync(schoolId, actor, "certificate.edited",
            $"edited the {Describe(certificate.Type)} certificate for {studentName}{suffix}", cancellationToken: cancellationToken);

        // Reloaded so the returned DTO carries the student, year and term navigations for the new
        // ids.
        var updated = await LoadEntityAsync(schoolId, certificate.Id, cancellationToken);
        return Result<CertificateDto>.Success(MapToDto(updated!));
    }

    /// <summary>
    /// Approves one Submitted certificate: generates a certificate number, renders and uploads the
    /// PDF, saves, logs, then notifies parents.
    /// </summary>
    public async Task<Result<CertificateDto>> ApproveAsync(Guid schoolId, Guid certificateId, string actor, CancellationToken cancellationToken = default)
    {
        var certificate = await LoadEntityAsync(schoolId, certificateId, cancellationToken);
        if (certificate is null)
        {
            return Result<CertificateDto>.Failure("Certificate not found.");
        }

        // Draft, Returned and already Approved certificates are rejected, so approval cannot be
        // repeated here.
        if (certificate.Status != ApprovalStatus.Submitted)
        {
            return Result<CertificateDto>.Failure("Only submitted certificates can be approved.");
        }

        // The school supplies the name, motto, logo and colours used in the PDF.
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return Result<CertificateDto>.Failure("School not found.");
        }

        // A fresh empty set is passed because only one number is generated; uniqueness then rests
        // on the database check inside GenerateCertificateNumberAsync.
        var certificateNumber = await GenerateCertificateNumberAsync(certificate.Student.AdmissionNumber, new HashSet<string>(), cancellationToken);

        // ApproveEntityAsync changes the tracked entity but does not save; the next line commits
        // it.
        await ApproveEntityAsync(certificate, school, actor, certificateNumber, cancellationToken);
        await _db.SaveChangesAsync(cancellationToken);

        // SubmittedBy holds the actor string. It is matched as an email against SchoolUsers, and
        // the resulting id, or null, is passed to the logger with the entry.
        var submitterUserId = await ResolveUserIdByEmailAsync(schoolId, certificate.SubmittedBy, cancellationToken);
        await _activityLogger.LogAsync(schoolId, actor, "certificate.approved",
            $"approved the {Describe(certificate.Type)} certificate for {certificate.Student.FirstName} {certificate.Student.LastName} ({certificateNumber})",
            submitterUserId, cancellationToken);

        // Parents are notified only after the save, with this certificate's id in the payload.
        await PushCertificateApprovedAsync(certificate.StudentId, certificate.Id, cancellationToken);

        return Result<CertificateDto>.Success(MapToDto(certificate));
    }

    /// <summary>
    /// Approves a set of certificates together. All of them must exist in the school and be
    /// Submitted, otherwise nothing changes.
    /// </summary>
    public async Task<Result<BulkApproveResult>> ApproveManyAsync(Guid schoolId, List<Guid> certificateIds, string actor, CancellationToken cancellationToken = default)
    {
        // Ids are de-duplicated so the count comparison below holds. For example, [a, a, b]
        // becomes [a, b]; if only a is found, the counts 1 and 2 differ and the request fails.
        var distinctIds = certificateIds.Distinct().ToList();
        var certificates = await _db.Certificates
            .Include(c => c.Student)
            .Include(c => c.AcademicYear)
            .Include(c => c.Term)
            .Where(c => c.SchoolId == schoolId && distinctIds.Contains(c.Id))
            .ToListAsync(cancellationToken);

        if (certificates.Count != distinctIds.Count)
        {
            return Result<BulkApproveResult>.Failure("One or more certificates were not found.");
        }

        // One non-submitted certificate fails the whole request before any PDF is built.
        if (certificates.Any(c => c.Status != ApprovalStatus.Submitted))
        {
            return Result<BulkApproveResult>.Failure("Only submitted certificates can be approved.");
        }

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return Result<BulkApproveResult>.Failure("School not found.");
        }

        // Numbers generated in this batch aren't saved yet, so the database check can't see them —
        // track them in memory to keep them unique within the batch.
        var reservedInBatch = new HashSet<string>();
        // Certificates are processed one at a time. Each one generates a number, builds and
        // uploads its PDF, and adds its number to reservedInBatch.
        foreach (var certificate in certificates)
        {
            var certificateNumber = await GenerateCertificateNumberAsync(certificate.Student.AdmissionNumber, reservedInBatch, cancellationToken);
            await ApproveEntityAsync(certificate, school, actor, certificateNumber, cancellationToken);
        }

        // A single save commits every approval at once.
        await _db.SaveChangesAsync(cancellationToken);

        await _activityLogger.LogAsync(schoolId, actor, "certificate.approved",
            $"approved {certificates.Count} certificate(s)", cancellationToken: cancellationToken);

        // One notification per student; the certificate id is only included when the student has a single certificate in the batch.
        foreach (var studentGroup in certificates.GroupBy(c => c.StudentId))
        {
            // A student with two certificates here gets one notification with no certificateId; a
            // student with one certificate gets that certificate's id.
            Guid? soleCertificateId = studentGroup.Count() == 1 ? studentGroup.First().Id : null;
            await PushCertificateApprovedAsync(studentGroup.Key, soleCertificateId, cancellationToken);
        }

        return Result<BulkApproveResult>.Success(new BulkApproveResult { Approved = certificates.Count });
    }

    /// <summary>Applies the approval state change and generates/uploads the PDF. Assumes the caller has checked the entity is in a valid state and will SaveChanges.</summary>
    private async Task ApproveEntityAsync(Certificate certificate, School school, string actor, string certificateNumber, CancellationToken cancellationToken)
    {
        // The logo is null when the school has no logo URL or the download returns nothing.
        var logo = await GetSchoolLogoAsync(school, cancellationToken);
        // The 20-character alphanumeric token is generated first because the PDF prints the verify
        // link that contains it.
        var verificationToken = SecureCodeGenerator.GenerateAlphanumericCode(20);
        // The PDF is built as final rather than a preview and carries the certificate number and
        // verify URL, so both must be settled beforehand.
        var pdfContent = CertificatePdfBuilder.Build(await BuildModelAsync(certificate, school, logo, certificateNumber, isPreview: false, cancellationToken, verifyUrl: $"{_assessBaseUrl}/verify/c/{verificationToken}"));
        // The stored file is named after the student and the certificate number.
        var fileName = $"{certificate.Student.FirstName} {certificate.Student.LastName} - {certificateNumber}.pdf";
        // The upload happens before any state change, so if building or uploading throws, the
        // entity's fields are left as they were.
        var fileUrl = await _files.UploadAsync(certificate.SchoolId, new MemoryStream(pdfContent), "certificates", fileName, "application/pdf", null, cancellationToken);

        var now = DateTimeOffset.UtcNow;
        // Status, number, token and file URL are set together; GetDownloadUrlAsync and the parent
        // download both require Approved status and a FileUrl.
        certificate.Status = ApprovalStatus.Approved;
        certificate.ApprovedAt = now;
        certificate.ApprovedBy = actor;
        certificate.CertificateNumber = certificateNumber;
        certificate.VerificationToken = verificationToken;
        certificate.FileUrl = fileUrl;
        certificate.UpdatedAt = now;
    }

    /// <summary>
    /// Sends a Submitted certificate back for correction with a required reason; UpdateAsync later
    /// resubmits it automatically.
    /// </summary>
    public async Task<Result<CertificateDto>> ReturnAsync(Guid schoolId, Guid certificateId, string reason, string actor, CancellationToken cancellationToken = default)
    {
        // A blank or whitespace-only reason fails before any query runs.
        if (string.IsNullOrWhiteSpace(reason))
        {
            return Result<CertificateDto>.Failure("A reason is required when returning a certificate.");
        }

        var certificate = await LoadEntityAsync(schoolId, certificateId, cancellationToken);
        if (certificate is null)
        {
            return Result<CertificateDto>.Failure("Certificate not found.");
        }

        if (certificate.Status != ApprovalStatus.Submitted)
        {
            return Result<CertificateDto>.Failure("Only submitted certificates can be returned.");
        }

        certificate.Status = ApprovalStatus.Returned;
        // Stored trimmed; SubmitBatchAsync and a resubmitting UpdateAsync clear it.
        certificate.ReturnedReason = reason.Trim();
        certificate.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        // The submitter is resolved the same way as in ApproveAsync.
        var submitterUserId = await ResolveUserIdByEmailAsync(schoolId, certificate.SubmittedBy, cancellationToken);
        await _activityLogger.LogAsync(schoolId, actor, "certificate.returned",
            $"returned the {Describe(certificate.Type)} certificate for {certificate.Student.FirstName} {certificate.Student.LastName} for correction",
            submitterUserId, cancellationToken);

        return Result<CertificateDto>.Success(MapToDto(certificate));
    }

    /// <summary>
    /// Lists a school's certificates with optional filters and search, newest created first, as one
    /// page plus a total count.
    /// </summary>
    public async Task<Result<PagedResult<CertificateDto>>> GetHistoryAsync(Guid schoolId, CertificateHistoryQuery query, CancellationToken cancellationToken = default)
    {
        // A page below 1 becomes 1, and the page size is clamped to 1–100. For example, page 0
        // with size 500 is read as page 1 of size 100.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        // Navigations are included because both the search and MapToDto read student, year and
        // term data.
        var filtered = _db.Certificates.Include(c => c.Student).Include(c => c.AcademicYear).Include(c => c.Term).Where(c => c.SchoolId == schoolId);

        // Each filter applies only when its query value is set, and the filters combine with AND.
        if (query.StudentId is { } studentId) filtered = filtered.Where(c => c.StudentId == studentId);
        if (query.Type is { } type) filtered = filtered.Where(c => c.Type == type);
        if (query.Status is { } status) filtered = filtered.Where(c => c.Status == status);
        if (query.AcademicYearId is { } academicYearId) filtered = filtered.Where(c => c.AcademicYearId == academicYearId);
        if (query.BatchId is { } batchId) filtered = filtered.Where(c => c.BatchId == batchId);
        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            // SearchPattern.Contains turns the term into a contains pattern. It is matched
            // case-insensitively with ILIKE, using backslash as the escape character, against
            // first name, last name, admission number and, when present, certificate number.
            var pattern = SearchPattern.Contains(query.Search);
            filtered = filtered.Where(c => EF.Functions.ILike(c.Student.FirstName, pattern, "\\") || EF.Functions.ILike(c.Student.LastName, pattern, "\\")
                                           || EF.Functions.ILike(c.Student.AdmissionNumber, pattern, "\\")
                                           || (c.CertificateNumber != null && EF.Functions.ILike(c.CertificateNumber, pattern, "\\")));
        }

        // Counted before paging, so TotalCount covers all matches and not just this page.
        var totalCount = await filtered.CountAsync(cancellationToken);
        // Skip is (page - 1) * pageSize; for example, page 3 with size 20 skips 40 rows and takes
        // the next 20.
        var rows = await filtered.OrderByDescending(c => c.CreatedAt).Skip((page - 1) * pageSize).Take(pageSize).ToListAsync(cancellationToken);

        return Result<PagedResult<CertificateDto>>.Success(new PagedResult<CertificateDto>
        {
            Items = rows.Select(MapToDto).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        });
    }

    /// <summary>
    /// Fails with the not-found message when the id is unknown or belongs to another school.
    /// </summary>
    public async Task<Result<CertificateDto>> GetByIdAsync(Guid schoolId, Guid certificateId, CancellationToken cancellationToken = default)
    {
        var certificate = await LoadEntityAsync(schoolId, certificateId, cancellationToken);
        return certificate is null ? Result<CertificateDto>.Failure("Certificate not found.") : Result<CertificateDto>.Success(MapToDto(certificate));
    }

    /// <summary>
    /// Returns the stored file URL of an approved certificate. Nothing is signed or generated here;
    /// ExpiresAt is simply set ten years ahead.
    /// </summary>
    public async Task<Result<FileDownloadDto>> GetDownloadUrlAsync(Guid schoolId, Guid certificateId, CancellationToken cancellationToken = default)
    {
        // AsNoTracking is used because the certificate is only read.
        var certificate = await _db.Certificates.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == certificateId && c.SchoolId == schoolId, cancellationToken);
        if (certificate is null)
        {
            return Result<FileDownloadDto>.Failure("Certificate not found.");
        }

        // Both Approved status and a non-blank FileUrl are required; if either is missing, the
        // not-approved message is returned.
        if (certificate.Status != ApprovalStatus.Approved || string.IsNullOrWhiteSpace(certificate.FileUrl))
        {
            return Result<FileDownloadDto>.Failure("This certificate hasn't been approved yet.");
        }

        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = certificate.FileUrl,
            ExpiresAt = DateTimeOffset.UtcNow.AddYears(10)
        });
    }

    /// <summary>
    /// Renders a preview PDF from an unsaved request, filling placeholders wherever the school,
    /// student, year or text fields are missing. It returns no Result failure and writes nothing.
    /// </summary>
    public async Task<byte[]> PreviewAsync(
        Guid schoolId,
        CertificatePreviewRequest request,
        CancellationToken cancellationToken = default)
    {
        // A missing school is tolerated: the logo is skipped and the name falls back to "School
        // Name".
        var school = await _db.Schools.AsNoTracking().FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        var logo = school is null ? null : await GetSchoolLogoAsync(school, cancellationToken);

        var studentName = "[Student Name]";
        string? className = null;
        // The student must belong to this school; otherwise "[Student Name]" stays and no class is
        // looked up.
        if (request.StudentId is { } studentId)
        {
            var student = await _db.Students.Where(s => s.Id == studentId && s.SchoolId == schoolId).Select(s => new { s.FirstName, s.LastName }).FirstOrDefaultAsync(cancellationToken);
            if (student is not null)
            {
                studentName = $"{student.FirstName} {student.LastName}";
                // The class comes from the enrollment in the requested year when there is one,
                // else from the student's current class.
                className = await ResolveClassNameAsync(studentId, request.AcademicYearId, cancellationToken);
            }
        }

        var academicYearName = "[Academic Year]";
        // A year outside the school leaves the "[Academic Year]" placeholder.
        if (request.AcademicYearId is { } yearId)
        {
            var year = await _db.AcademicYears.Where(a => a.Id == yearId && a.SchoolId == schoolId).Select(a => a.Name).FirstOrDefaultAsync(cancellationToken);
            if (year is not null) academicYearName = year;
        }

        string? termName = null;
        if (request.TermId is { } termId)
        {
            // The term stays null when it is absent or not in this school, so no term is shown.
            termName = await _db.Terms.Where(t => t.Id == termId && t.SchoolId == schoolId).Select(t => t.Name).FirstOrDefaultAsync(cancellationToken);
        }

        // Type and paper size arrive as strings and are parsed ignoring case, with unknown text
        // falling back to Other and A4. For example, "graduation" parses to Graduation, while
        // "diploma" becomes Other.
        var type = Enum.TryParse<CertificateType>(request.Type, true, out var parsedType) ? parsedType : CertificateType.Other;
        var paperSize = Enum.TryParse<CertificatePaperSize>(request.PaperSize, true, out var parsedSize) ? parsedSize : CertificatePaperSize.A4;

        // A blank title uses the catalog default for the parsed type, and request colours override
        // the school's when given.
        var model = new CertificateModel
        {
            SchoolName = school?.Name ?? "School Name",
            SchoolMotto = school?.Motto,
            SchoolLogo = logo,
            StudentName = studentName,
            Title = string.IsNullOrWhiteSpace(request.Title) ? DefaultTitleFor(type) : request.Title,
            AchievementText = string.IsNullOrWhiteSpace(request.AchievementText) ? "[Achievement text will appear here]" : request.AchievementText,
            ClassName = className,
            AcademicYearName = academicYearName,
            TermName = termName,
            Signatory1Name = request.Signatory1Name,
            Signatory1Title = request.Signatory1Title,
            Signatory1UseElectronicSignature = request.Signatory1UseElectronicSignature,
            Signatory2Name = request.Signatory2Name,
            Signatory2Title = request.Signatory2Title,
            Signatory2UseElectronicSignature = request.Signatory2UseElectronicSignature,
            PaperSize = paperSize == CertificatePaperSize.A5 ? EvvoRix.Reports.CertificatePaperSize.A5 : EvvoRix.Reports.CertificatePaperSize.A4,
            PrimaryColor = request.PrimaryColor ?? school?.PrimaryColor,
            SecondaryColor = request.SecondaryColor ?? school?.SecondaryColor,
            IsPreview = true
        };

        return CertificatePdfBuilder.Build(model);
    }

    /// <summary>
    /// Renders a stored certificate, marked as a preview unless it is Approved.
    /// </summary>
    public async Task<Result<byte[]>> PreviewByIdAsync(Guid schoolId, Guid certificateId, CancellationToken cancellationToken = default)
    {
        var certificate = await LoadEntityAsync(schoolId, certificateId, cancellationToken);
        if (certificate is null)
        {
            return Result<byte[]>.Failure("Certificate not found.");
        }

        var school = await _db.Schools.AsNoTracking().FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return Result<byte[]>.Failure("School not found.");
        }

        var logo = await GetSchoolLogoAsync(school, cancellationToken);
        // CertificateNumber may still be null before approval. The verify link is built only when
        // a verification token exists, which ApproveEntityAsync sets.
        var model = await BuildModelAsync(certificate, school, logo, certificate.CertificateNumber, isPreview: certificate.Status != ApprovalStatus.Approved, cancellationToken,
            verifyUrl: certificate.VerificationToken is null ? null : $"{_assessBaseUrl}/verify/c/{certificate.VerificationToken}");
        return Result<byte[]>.Success(CertificatePdfBuilder.Build(model));
    }

    /// <summary>
    /// Lists one student's approved certificates for a parent, newest approval first, after
    /// checking that the parent is linked to the student.
    /// </summary>
    public async Task<Result<PagedResult<CertificateDto>>> GetParentHistoryAsync(Guid parentId, Guid studentId, int page, int pageSize, CancellationToken cancellationToken = default)
    {
        // An unlinked parent gets the same "Student not found." message as a missing student.
        var ownsStudent = await _db.ParentStudents.AnyAsync(ps => ps.ParentId == parentId && ps.StudentId == studentId, cancellationToken);
        if (!ownsStudent)
        {
            return Result<PagedResult<CertificateDto>>.Failure("Student not found.");
        }

        // Uses the same paging bounds as GetHistoryAsync.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);
        // Only Approved certificates are visible to parents.
        var filtered = _db.Certificates.Include(c => c.Student).Include(c => c.AcademicYear).Include(c => c.Term)
            .Where(c => c.StudentId == studentId && c.Status == ApprovalStatus.Approved);
        var totalCount = await filtered.CountAsync(cancellationToken);
        var rows = await filtered.OrderByDescending(c => c.ApprovedAt).Skip((page - 1) * pageSize).Take(pageSize).ToListAsync(cancellationToken);

        return Result<PagedResult<CertificateDto>>.Success(new PagedResult<CertificateDto>
        {
            Items = rows.Select(MapToDto).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        });
    }

    /// <summary>
    /// Gives a parent the file URL of one approved certificate belonging to a linked student.
    /// </summary>
    public async Task<Result<FileDownloadDto>> GetParentDownloadUrlAsync(Guid parentId, Guid studentId, Guid certificateId, CancellationToken cancellationToken = default)
    {
        var ownsStudent = await _db.ParentStudents.AnyAsync(ps => ps.ParentId == parentId && ps.StudentId == studentId, cancellationToken);
        if (!ownsStudent)
        {
            return Result<FileDownloadDto>.Failure("Student not found.");
        }

        // The certificate must belong to this student and be Approved. Any other case, or a blank
        // FileUrl, gives the not-found message.
        var certificate = await _db.Certificates.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == certificateId && c.StudentId == studentId && c.Status == ApprovalStatus.Approved, cancellationToken);
        if (certificate is null || string.IsNullOrWhiteSpace(certificate.FileUrl))
        {
            return Result<FileDownloadDto>.Failure("Certificate not found.");
        }

        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = certificate.FileUrl,
            ExpiresAt = DateTimeOffset.UtcNow.AddYears(10)
        });
    }

    /// <summary>
    /// Bundles a student's approved certificate PDFs into one in-memory ZIP, ordered oldest
    /// approval first.
    /// </summary>
    public async Task<Result<CertificateZipDto>> DownloadStudentCertificatesZipAsync(Guid schoolId, Guid studentId, CancellationToken cancellationToken = default)
    {
        var student = await _db.Students.Where(s => s.Id == studentId && s.SchoolId == schoolId).Select(s => new { s.FirstName, s.LastName }).FirstOrDefaultAsync(cancellationToken);
        if (student is null)
        {
            return Result<CertificateZipDto>.Failure("Student not found.");
        }

        var certificates = await _db.Certificates
            .Where(c => c.StudentId == studentId && c.SchoolId == schoolId && c.Status == ApprovalStatus.Approved)
            .OrderBy(c => c.ApprovedAt)
            .ToListAsync(cancellationToken);

        // A student with no approved certificates gets a failure rather than an empty archive.
        if (certificates.Count == 0)
        {
            return Result<CertificateZipDto>.Failure("No certificates found for this student.");
        }

        // Fetch the stored PDFs with bounded concurrency rather than one at a time.
        var pdfs = await BoundedConcurrency.MapAsync(
            certificates,
            maxConcurrency: 8,
            (certificate, ct) => _files.DownloadAsync(certificate.FileUrl!, ct),
            cancellationToken);

        // leaveOpen keeps zipStream usable after the archive is disposed. The archive is disposed
        // at the end of the block, before ToArray, so the ZIP directory is written.
        using var zipStream = new MemoryStream();
        using (var archive = new System.IO.Compression.ZipArchive(zipStream, System.IO.Compression.ZipArchiveMode.Create, leaveOpen: true))
        {
            // pdfs is read by index alongside certificates, pairing each result with the
            // certificate at the same position.
            for (var i = 0; i < certificates.Count; i++)
            {
                var certificate = certificates[i];
                var content = pdfs[i];
                // A null download is skipped, so that certificate is left out of the archive
                // instead of failing the whole request.
                if (content is null)
                {
                    continue;
                }

                // Entries are named by title and certificate number.
                var entryName = $"{certificate.Title} - {certificate.CertificateNumber}.pdf";
                var entry = archive.CreateEntry(entryName, System.IO.Compression.CompressionLevel.Fastest);
                // The entry stream is disposed at the end of each iteration, before the next entry
                // is created, since Create mode allows only one open entry at a time.
                await using var entryStream = entry.Open();
                await entryStream.WriteAsync(content, cancellationToken);
            }
        }

        return Result<CertificateZipDto>.Success(new CertificateZipDto
        {
            Content = zipStream.ToArray(),
            FileName = $"{student.FirstName} {student.LastName} - Certificates.zip"
        });
    }

    /// <summary>
    /// Loads a tracked certificate scoped to the school, with Student, AcademicYear and Term, the
    /// navigations that MapToDto and BuildModelAsync read. Returns null when the id is unknown or
    /// belongs to another school.
    /// </summary>
    private async Task<Certificate?> LoadEntityAsync(Guid schoolId, Guid certificateId, CancellationToken cancellationToken) =>
        await _db.Certificates
            .Include(c => c.Student)
            .Include(c => c.AcademicYear)
            .Include(c => c.Term)
            .FirstOrDefaultAsync(c => c.Id == certificateId && c.SchoolId == schoolId, cancellationToken);

    /// <summary>
    /// Maps a stored certificate and its school into the report model. The caller supplies the
    /// number, preview flag and verify URL because these differ between approval and preview.
    /// </summary>
    private async Task<CertificateModel> BuildModelAsync(Certificate certificate, School school, byte[]? logo, string? certificateNumber, bool isPreview, CancellationToken cancellationToken, string? verifyUrl = null)
    {
        // The class is resolved against the certificate's academic year at render time rather than
        // stored on the certificate.
        var className = await ResolveClassNameAsync(certificate.StudentId, certificate.AcademicYearId, cancellationToken);

        // Null certificate colours fall back to the school's. Only A5 maps to the report library's
        // A5; every other paper size maps to A4.
        return new CertificateModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolLogo = logo,
            StudentName = $"{certificate.Student.FirstName} {certificate.Student.LastName}",
            Title = certificate.Title,
            AchievementText = certificate.AchievementText,
            ClassName = className,
            AcademicYearName = certificate.AcademicYear.Name,
            TermName = certificate.Term?.Name,
            Signatory1Name = certificate.Signatory1Name,
            Signatory1Title = certificate.Signatory1Title,
            Signatory1UseElectronicSignature = certificate.Signatory1UseElectronicSignature,
            Signatory2Name = certificate.Signatory2Name,
            Signatory2Title = certificate.Signatory2Title,
            Signatory2UseElectronicSignature = certificate.Signatory2UseElectronicSignature,
            PaperSize = certificate.PaperSize == CertificatePaperSize.A5 ? EvvoRix.Reports.CertificatePaperSize.A5 : EvvoRix.Reports.CertificatePaperSize.A4,
            PrimaryColor = certificate.PrimaryColor ?? school.PrimaryColor,
            SecondaryColor = certificate.SecondaryColor ?? school.SecondaryColor,
            CertificateNumber = certificateNumber,
            VerifyUrl = verifyUrl,
            IsPreview = isPreview
        };
    }

    /// <summary>
    /// Prefers the classroom of the student's enrollment in the given year. With no year, or no
    /// such enrollment, it falls back to the student's current class, which may be null.
    /// </summary>
    private async Task<string?> ResolveClassNameAsync(Guid studentId, Guid? academicYearId, CancellationToken cancellationToken)
    {
        if (academicYearId is { } yearId)
        {
            var enrolled = await _db.Enrollments.Where(e => e.StudentId == studentId && e.AcademicYearId == yearId).Select(e => e.ClassRoom.ClassName).FirstOrDefaultAsync(cancellationToken);
            if (enrolled is not null)
            {
                return enrolled;
            }
        }

        return await _db.Students.Where(s => s.Id == studentId).Select(s => s.CurrentClass.ClassName).FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Returns the school's logo bytes, or null when no LogoUrl is set.
    /// </summary>
    private async Task<byte[]?> GetSchoolLogoAsync(School school, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(school.LogoUrl))
        {
            return null;
        }

        // Keyed by school id, so all certificates of a school share one cached logo.
        var cacheKey = $"certificate-logo:{school.Id}";
        var cached = await _cache.GetAsync<byte[]>(cacheKey, cancellationToken);
        if (cached is not null)
        {
            return cached;
        }

        var logo = await _files.DownloadAsync(school.LogoUrl, cancellationToken);
        // Only a successful download is cached, for five minutes; a null result is retried on the
        // next call.
        if (logo is not null)
        {
            await _cache.SetAsync(cacheKey, logo, TimeSpan.FromMinutes(5), cancellationToken);
        }

        return logo;
    }

    /// <summary>
    /// Builds a number from the current UTC year, the admission number and a random six-digit
    /// suffix. For example, admission number A17 with a draw of 42 gives the year followed by
    /// A17000042.
    /// </summary>
    private async Task<string> GenerateCertificateNumberAsync(string admissionNumber, HashSet<string> reservedInBatch, CancellationToken cancellationToken)
    {
        var year = DateTimeOffset.UtcNow.Year;
        // Up to five random candidates are tried. Each must be absent both from reservedInBatch
        // and from every stored certificate number.
        for (var attempt = 0; attempt < 5; attempt++)
        {
            // :D6 zero-pads the draw, which ranges from 0 to 999999, to six digits.
            var candidate = $"{year}{admissionNumber}{Random.Shared.Next(0, 1_000_000):D6}";
            if (!reservedInBatch.Contains(candidate) &&
                !await _db.Certificates.AnyAsync(c => c.CertificateNumber == candidate, cancellationToken))
            {
                // Recording the accepted number lets ApproveManyAsync avoid reusing it before the
                // batch is saved.
                reservedInBatch.Add(candidate);
                return candidate;
            }
        }

        // After five collisions, the first six hex characters of a new GUID are used instead,
        // without a database check.
        var fallback = $"{year}{admissionNumber}{Guid.NewGuid().ToString("N")[..6]}";
        reservedInBatch.Add(fallback);
        return fallback;
    }

    /// <summary>
    /// Returns "first last" for log messages, or "the student" when no row matches.
    /// </summary>
    private async Task<string> GetStudentNameAsync(Guid studentId, CancellationToken cancellationToken)
    {
        var student = await _db.Students.Where(s => s.Id == studentId).Select(s => new { s.FirstName, s.LastName }).FirstOrDefaultAsync(cancellationToken);
        return student is null ? "the student" : $"{student.FirstName} {student.LastName}";
    }

    /// <summary>
    /// Matches the stored actor string as an email within the school; blank input or no match gives
    /// null.
    /// </summary>
    private async Task<Guid?> ResolveUserIdByEmailAsync(Guid schoolId, string? email, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return null;
        }

        return await _db.SchoolUsers.Where(u => u.SchoolId == schoolId && u.Email == email).Select(u => (Guid?)u.Id).FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Looks up the catalog entry whose Value equals the enum name; a type not in the catalog gets
    /// "Certificate of Recognition".
    /// </summary>
    private static string DefaultTitleFor(CertificateType type) => TypeCatalog.FirstOrDefault(t => t.Value == type.ToString())?.DefaultTitle ?? "Certificate of Recognition";

    /// <summary>
    /// Gives the word used in activity log sentences; types without their own case, including
    /// Other, yield "a".
    /// </summary>
    private static string Describe(CertificateType type) => type switch
    {
        CertificateType.Graduation => "Graduation",
        CertificateType.AcademicExcellence => "Academic Excellence",
        CertificateType.Attendance => "Attendance",
        CertificateType.Conduct => "Conduct",
        _ => "a"
    };

    /// <summary>
    /// Returns the first error message, checked in the order student, year, term, or null when all
    /// pass. A term must belong both to the school and to the given year.
    /// </summary>
    private async Task<string?> ValidateContextAsync(Guid schoolId, Guid studentId, Guid academicYearId, Guid? termId, CancellationToken cancellationToken)
    {
        if (!await _db.Students.AnyAsync(s => s.Id == studentId && s.SchoolId == schoolId, cancellationToken))
        {
            return "Student not found.";
        }

        if (!await _db.AcademicYears.AnyAsync(a => a.Id == academicYearId && a.SchoolId == schoolId, cancellationToken))
        {
            return "Academic year not found.";
        }

        if (termId is { } tid && !await _db.Terms.AnyAsync(t => t.Id == tid && t.SchoolId == schoolId && t.AcademicYearId == academicYearId, cancellationToken))
        {
            return "Term not found for the selected academic year.";
        }

        return null;
    }

    /// <summary>
    /// Requires Student and AcademicYear to be loaded; Term may be null. Enums become strings, and
    /// IsEditable mirrors UpdateAsync's rule that only Approved certificates are locked.
    /// </summary>
    private static CertificateDto MapToDto(Certificate c) => new()
    {
        Id = c.Id,
        StudentId = c.StudentId,
        StudentName = $"{c.Student.FirstName} {c.Student.LastName}",
        AdmissionNumber = c.Student.AdmissionNumber,
        StudentImageUrl = c.Student.ImageUrl,
        Type = c.Type.ToString(),
        Title = c.Title,
        AchievementText = c.AchievementText,
        AcademicYearId = c.AcademicYearId,
        AcademicYearName = c.AcademicYear.Name,
        TermId = c.TermId,
        TermName = c.Term?.Name,
        PaperSize = c.PaperSize.ToString(),
        PrimaryColor = c.PrimaryColor,
        SecondaryColor = c.SecondaryColor,
        Signatory1Name = c.Signatory1Name,
        Signatory1Title = c.Signatory1Title,
        Signatory1UseElectronicSignature = c.Signatory1UseElectronicSignature,
        Signatory2Name = c.Signatory2Name,
        Signatory2Title = c.Signatory2Title,
        Signatory2UseElectronicSignature = c.Signatory2UseElectronicSignature,
        Status = c.Status.ToString(),
        CertificateNumber = c.CertificateNumber,
        BatchId = c.BatchId,
        CreatedBy = c.CreatedBy,
        CreatedAt = c.CreatedAt,
        SubmittedAt = c.SubmittedAt,
        SubmittedBy = c.SubmittedBy,
        ApprovedAt = c.ApprovedAt,
        ApprovedBy = c.ApprovedBy,
        ReturnedReason = c.ReturnedReason,
        IsEditable = c.Status != ApprovalStatus.Approved
    };
}
