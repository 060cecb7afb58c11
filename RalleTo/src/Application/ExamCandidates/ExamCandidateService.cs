/*
 * Handles BECE exam candidate registration for a school: listing and paging candidates,
 * bulk-marking a class's active students, recording subjects and index numbers, confirming a
 * registration with a generated PDF slip stored as an approved certificate, and producing slip and
 * class-list PDFs. A candidate normally moves Draft → Submitted (subjects saved) → IndexAssigned
 * (index number set) → Confirmed (slip issued), and clearing the index number steps it back from
 * IndexAssigned to Submitted. The per-candidate update and remove methods check the current status
 * before acting: Confirmed records are locked and only Draft ones can be removed. Candidate
 * lookups are filtered by schoolId, writes go through the shared db context's SaveChangesAsync
 * before an activity-log entry is written, and DTOs come from MapAsync, which runs extra queries
 * for class and subject names.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Reports;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace RalleTo.Application.ExamCandidates;

/// <summary>
/// Implements IExamCandidateService over the shared db context. It uses the activity logger after
/// each successful write, the file proxy for slip uploads and logo downloads, and the cache for
/// school logos.
/// </summary>
public class ExamCandidateService : IExamCandidateService
{
    private readonly IApplicationDbContext _db;
    private readonly IActivityLogger _activityLogger;
    private readonly IFileProxyService _files;
    private readonly IAppCache _cache;

    public ExamCandidateService(IApplicationDbContext db, IActivityLogger activityLogger, IFileProxyService files, IAppCache cache)
    {
        _db = db;
        _activityLogger = activityLogger;
        _files = files;
        _cache = cache;
    }

    public async Task<PagedResult<ExamCandidateDto>> GetHistoryAsync(Guid schoolId, ExamCandidateQuery query, CancellationToken cancellationToken = default)
    {
        // Page is at least 1 and page size is held to 1..100, so Page 0 with PageSize 500 returns
        // page 1 with 100 rows. The returned PagedResult echoes these adjusted values, not the
        // requested ones.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        // Student and AcademicYear are included because Map reads student names and the year name.
        // The school filter comes first, so every optional filter below narrows within one school.
        var filtered = _db.ExamCandidates.Include(c => c.Student).Include(c => c.AcademicYear)
            .Where(c => c.SchoolId == schoolId);

        if (query.AcademicYearId is { } academicYearId) filtered = filtered.Where(c => c.AcademicYearId == academicYearId);
        if (query.Status is { } status) filtered = filtered.Where(c => c.RegistrationStatus == status);
        // The class filter goes by the student's current class, not by an enrollment for the
        // candidate's academic year.
        if (query.ClassRoomId is { } classRoomId) filtered = filtered.Where(c => c.Student.CurrentClassId == classRoomId);
        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            // Each ILike call names a backslash as the escape character for the pattern built by
            // SearchPattern.Contains. It matches case-insensitively against first name, last name,
            // admission number, and the index number when one is set.
            var pattern = SearchPattern.Contains(query.Search);
            filtered = filtered.Where(c =>
                EF.Functions.ILike(c.Student.FirstName, pattern, "\\") || EF.Functions.ILike(c.Student.LastName, pattern, "\\") ||
                EF.Functions.ILike(c.Student.AdmissionNumber, pattern, "\\") ||
                (c.IndexNumber != null && EF.Functions.ILike(c.IndexNumber, pattern, "\\")));
        }

        // The total is counted on the filtered query before paging. The page is sorted by first
        // then last name, and Skip uses (page - 1) * pageSize, so page 3 with size 20 skips 40
        // rows.
        var totalCount = await filtered.CountAsync(cancellationToken);
        var candidates = await filtered
            .OrderBy(c => c.Student.FirstName).ThenBy(c => c.Student.LastName)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .ToListAsync(cancellationToken);

        // MapManyAsync maps one candidate at a time, each through MapAsync's own lookups, so the
        // number of queries grows with page size.
        var dtos = await MapManyAsync(candidates, cancellationToken);
        return new PagedResult<ExamCandidateDto> { Items = dtos, Page = page, PageSize = pageSize, TotalCount = totalCount };
    }

    public async Task<Result<ExamCandidateDto>> GetByIdAsync(Guid schoolId, Guid candidateId, CancellationToken cancellationToken = default)
    {
        // LoadEntityAsync also filters by school, so an ID belonging to another school gives the
        // same not-found failure as a missing one.
        var candidate = await LoadEntityAsync(schoolId, candidateId, cancellationToken);
        if (candidate is null) return Result<ExamCandidateDto>.Failure("Candidate not found.");
        return Result<ExamCandidateDto>.Success(await MapAsync(candidate, cancellationToken));
    }

    public async Task<Result<BulkMarkCandidatesResult>> BulkMarkAsync(Guid schoolId, BulkMarkCandidatesRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // Both the class and the academic year must belong to this school before any candidates
        // are created; otherwise nothing is written.
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == request.ClassRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom is null) return Result<BulkMarkCandidatesResult>.Failure("Class not found.");

        var academicYearExists = await _db.AcademicYears.AnyAsync(a => a.Id == request.AcademicYearId && a.SchoolId == schoolId, cancellationToken);
        if (!academicYearExists) return Result<BulkMarkCandidatesResult>.Failure("Academic year not found.");

        // Only active students whose current class is the requested class are considered. An empty
        // list fails instead of returning zero counts.
        var studentIds = await _db.Students
            .Where(s => s.SchoolId == schoolId && s.CurrentClassId == request.ClassRoomId && s.Status == StudentStatus.Active)
            .Select(s => s.Id)
            .ToListAsync(cancellationToken);
        if (studentIds.Count == 0) return Result<BulkMarkCandidatesResult>.Failure("This class has no active students.");

        // Finds which of those students already have a BECE candidate row for the year, whatever
        // its status. The HashSet gives a constant-time membership check below.
        var alreadyMarked = (await _db.ExamCandidates
            .Where(c => c.SchoolId == schoolId && c.AcademicYearId == request.AcademicYearId
                        && c.ExamType == ExamType.Bece && studentIds.Contains(c.StudentId))
            .Select(c => c.StudentId)
            .ToListAsync(cancellationToken)).ToHashSet();

        // For example, 30 active students with 12 already marked creates 18 new Draft rows and
        // reports Created 18, AlreadyMarked 12. Running it again creates none and reports
        // AlreadyMarked 30.
        var toCreate = studentIds.Where(id => !alreadyMarked.Contains(id)).ToList();
        foreach (var studentId in toCreate)
        {
            _db.ExamCandidates.Add(new ExamCandidate
            {
                SchoolId = schoolId,
                StudentId = studentId,
                AcademicYearId = request.AcademicYearId,
                ExamType = ExamType.Bece,
                RegistrationStatus = ExamCandidateRegistrationStatus.Draft,
                CreatedBy = actor
            });
        }

        // When there is nothing to create, no save or log entry happens, but the call still
        // succeeds and returns the counts.
        if (toCreate.Count > 0)
        {
            await _db.SaveChangesAsync(cancellationToken);
            await _activityLogger.LogAsync(schoolId, actor, "exam_candidate.marked", $"marked {toCreate.Count} student(s) in {classRoom.ClassName} as BECE candidates", cancellationToken: cancellationToken);
        }

        return Result<BulkMarkCandidatesResult>.Success(new BulkMarkCandidatesResult { Created = toCreate.Count, AlreadyMarked = alreadyMarked.Count });
    }

    public async Task<Result<ExamCandidateDto>> UpdateSubjectsAsync(Guid schoolId, Guid candidateId, UpdateSubjectsRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var candidate = await LoadEntityAsync(schoolId, candidateId, cancellationToken);
        if (candidate is null) return Result<ExamCandidateDto>.Failure("Candidate not found.");
        // Confirmed registrations are locked; any other status can have its subjects replaced.
        if (candidate.RegistrationStatus == ExamCandidateRegistrationStatus.Confirmed)
            return Result<ExamCandidateDto>.Failure("This candidate's registration is already confirmed and locked.");

        // Offered subjects are looked up per class and year, so the candidate's class for their
        // academic year must be resolved first. Without one, the request fails.
        var classRoomId = await ResolveClassRoomIdAsync(candidate.StudentId, candidate.AcademicYearId, cancellationToken);
        if (classRoomId is null)
            return Result<ExamCandidateDto>.Failure("This student has no class enrollment on record for the candidate's academic year.");

        var offeredSubjectIds = await GetOfferedSubjectIdsAsync(schoolId, classRoomId.Value, candidate.AcademicYearId, cancellationToken);
        // Core and elective IDs are checked together against the offered list. A single unoffered
        // ID rejects the whole request and nothing is changed.
        var allRequested = request.CoreSubjectIds.Concat(request.ElectiveSubjectIds).Distinct().ToList();
        if (allRequested.Where(id => !offeredSubjectIds.Contains(id)).ToList().Count > 0)
            return Result<ExamCandidateDto>.Failure("One or more selected subjects aren't offered by this school's JHS 3 class.");

        // Each list is deduplicated and replaces the stored list entirely; nothing is merged.
        candidate.CoreSubjectIds = request.CoreSubjectIds.Distinct().ToList();
        candidate.ElectiveSubjectIds = request.ElectiveSubjectIds.Distinct().ToList();
        // Saving subjects moves a Draft to Submitted. A candidate already Submitted or
        // IndexAssigned keeps its status, so editing subjects does not clear an index number.
        if (candidate.RegistrationStatus == ExamCandidateRegistrationStatus.Draft)
            candidate.RegistrationStatus = ExamCandidateRegistrationStatus.Submitted;
        candidate.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        // The log message reads Student, which LoadEntityAsync included.
        await _activityLogger.LogAsync(schoolId, actor, "exam_candidate.subjects_updated", $"updated registered subjects for {candidate.Student.FirstName} {candidate.Student.LastName}'s BECE registration", cancellationToken: cancellationToken);
        return Result<ExamCandidateDto>.Success(await MapAsync(candidate, cancellationToken));
    }

    public async Task<Result<ExamCandidateDto>> SetIndexNumberAsync(Guid schoolId, Guid candidateId, SetIndexNumberRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var candidate = await LoadEntityAsync(schoolId, candidateId, cancellationToken);
        if (candidate is null) return Result<ExamCandidateDto>.Failure("Candidate not found.");
        // An index number can only be set after subjects are registered and before confirmation.
        if (candidate.RegistrationStatus == ExamCandidateRegistrationStatus.Confirmed)
            return Result<ExamCandidateDto>.Failure("This candidate's registration is already confirmed and locked.");
        if (candidate.RegistrationStatus == ExamCandidateRegistrationStatus.Draft)
            return Result<ExamCandidateDto>.Failure("Register subjects before entering an index number.");

        // A blank or whitespace index means clearing it. Otherwise the value is trimmed before the
        // uniqueness check, so " 123 " and "123" collide.
        var indexNumber = string.IsNullOrWhiteSpace(request.IndexNumber) ? null : request.IndexNumber.Trim();
        if (indexNumber is not null)
        {
            // Uniqueness is per school, academic year and exam type. The check excludes this
            // candidate, so re-saving its own number passes.
            var indexTaken = await _db.ExamCandidates.AnyAsync(c =>
                c.Id != candidateId && c.SchoolId == schoolId && c.AcademicYearId == candidate.AcademicYearId
                && c.ExamType == candidate.ExamType && c.IndexNumber == indexNumber, cancellationToken);
            if (indexTaken) return Result<ExamCandidateDto>.Failure("This index number is already assigned to another candidate for this academic year.");
        }

        candidate.IndexNumber = indexNumber;
        // Notes are overwritten on every call, and blank notes are stored as null.
        candidate.Notes = string.IsNullOrWhiteSpace(request.Notes) ? null : request.Notes.Trim();
        // Setting a number moves the candidate to IndexAssigned. Clearing it steps IndexAssigned
        // back to Submitted, which ConfirmAsync then rejects until a number is entered again.
        if (indexNumber is not null)
            candidate.RegistrationStatus = ExamCandidateRegistrationStatus.IndexAssigned;
        else if (candidate.RegistrationStatus == ExamCandidateRegistrationStatus.IndexAssigned)
            candidate.RegistrationStatus = ExamCandidateRegistrationStatus.Submitted;
        candidate.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        await _activityLogger.LogAsync(schoolId, actor, "exam_candidate.index_number_set", $"set the WAEC index number for {candidate.Student.FirstName} {candidate.Student.LastName}", cancellationToken: cancellationToken);
        return Result<ExamCandidateDto>.Success(await MapAsync(candidate, cancellationToken));
    }

    public async Task<Result<ExamCandidateDto>> ConfirmAsync(Guid schoolId, Guid candidateId, string actor, CancellationToken cancellationToken = default)
    {
        var candidate = await LoadEntityAsync(schoolId, candidateId, cancellationToken);
        if (candidate is null) return Result<ExamCandidateDto>.Failure("Candidate not found.");
        // Only IndexAssigned can be confirmed, meaning subjects and an index number are both in
        // place.
        if (candidate.RegistrationStatus != ExamCandidateRegistrationStatus.IndexAssigned)
            return Result<ExamCandidateDto>.Failure("Register subjects and enter an index number before confirming.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null) return Result<ExamCandidateDto>.Failure("School not found.");

        // The slip number is generated once and written into both the PDF and the certificate, so
        // the printed and stored numbers match.
        var certificateNumber = await GenerateSlipNumberAsync(candidate.Student.AdmissionNumber, cancellationToken);
        var model = await BuildSlipModelAsync(candidate, school, certificateNumber, cancellationToken);
        var pdf = BeceRegistrationSlipPdfBuilder.Build(model);

        var fileName = $"{candidate.Student.FirstName} {candidate.Student.LastName} - BECE Slip.pdf";
        // The PDF is uploaded before the database save so the value returned by the upload can go
        // into the certificate's FileUrl.
        var storedFile = await _files.UploadAsync(schoolId, new MemoryStream(pdf), "exam-candidates", fileName, "application/pdf", cancellationToken: cancellationToken);

        var now = DateTimeOffset.UtcNow;
        // The certificate is created already approved. The acting user is recorded as creator,
        // submitter and approver, with one timestamp for submission and approval.
        var certificate = new Certificate
        {
            SchoolId = schoolId,
            StudentId = candidate.StudentId,
            AcademicYearId = candidate.AcademicYearId,
            Type = CertificateType.Bece,
            Title = "BECE Registration Slip",
            AchievementText = "is registered as a candidate for the Basic Education Certificate Examination.",
            Status = ApprovalStatus.Approved,
            CreatedBy = actor,
            SubmittedAt = now,
            SubmittedBy = actor,
            ApprovedAt = now,
            ApprovedBy = actor,
            CertificateNumber = certificateNumber,
            FileUrl = storedFile
        };
        _db.Certificates.Add(certificate);

        candidate.RegistrationStatus = ExamCandidateRegistrationStatus.Confirmed;
        // The new certificate, the candidate's link to it and the Confirmed status are all
        // persisted by the single SaveChangesAsync below.
        candidate.CertificateId = certificate.Id;
        candidate.UpdatedAt = now;

        await _db.SaveChangesAsync(cancellationToken);
        await _activityLogger.LogAsync(schoolId, actor, "exam_candidate.confirmed", $"confirmed {candidate.Student.FirstName} {candidate.Student.LastName}'s BECE registration ({certificateNumber})", cancellationToken: cancellationToken);
        return Result<ExamCandidateDto>.Success(await MapAsync(candidate, cancellationToken));
    }

    public async Task<Result> RemoveAsync(Guid schoolId, Guid candidateId, string actor, CancellationToken cancellationToken = default)
    {
        var candidate = await LoadEntityAsync(schoolId, candidateId, cancellationToken);
        if (candidate is null) return Result.Failure("Candidate not found.");
        // Only Draft rows can be removed, so anything with subjects, an index number or a slip
        // stays on record.
        if (candidate.RegistrationStatus != ExamCandidateRegistrationStatus.Draft)
            return Result.Failure("Only a candidate still in Draft can be removed.");

        // The name is captured before removal because the log entry is written after the save.
        var studentName = $"{candidate.Student.FirstName} {candidate.Student.LastName}";
        _db.ExamCandidates.Remove(candidate);
        await _db.SaveChangesAsync(cancellationToken);
        await _activityLogger.LogAsync(schoolId, actor, "exam_candidate.removed", $"removed {studentName} from the BECE candidate list", cancellationToken: cancellationToken);
        return Result.Success();
    }

    public async Task<Result<FileDownloadDto>> GetDownloadUrlAsync(Guid schoolId, Guid candidateId, CancellationToken cancellationToken = default)
    {
        // This read-only lookup needs only the certificate. Its stored FileUrl is returned
        // unchanged, with an expiry set ten years ahead.
        var candidate = await _db.ExamCandidates.AsNoTracking()
            .Include(c => c.Certificate)
            .FirstOrDefaultAsync(c => c.Id == candidateId && c.SchoolId == schoolId, cancellationToken);
        if (candidate is null) return Result<FileDownloadDto>.Failure("Candidate not found.");
        // A slip is downloadable only when a certificate exists and has a non-blank file URL.
        if (candidate.Certificate is null || string.IsNullOrWhiteSpace(candidate.Certificate.FileUrl))
            return Result<FileDownloadDto>.Failure("This candidate's registration hasn't been confirmed yet.");

        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = candidate.Certificate.FileUrl,
            ExpiresAt = DateTimeOffset.UtcNow.AddYears(10)
        });
    }

    public async Task<Result<ExamCandidateListFileDto>> GetBulkDownloadAsync(Guid schoolId, List<Guid> candidateIds, CancellationToken cancellationToken = default)
    {
        // An empty selection fails at once, before any database query.
        if (candidateIds.Count == 0)
            return Result<ExamCandidateListFileDto>.Failure("Select at least one candidate.");

        // IDs that belong to another school or are not yet Confirmed are dropped silently. The
        // call fails only if none remain.
        var candidates = await _db.ExamCandidates.AsNoTracking()
            .Include(c => c.Student).Include(c => c.AcademicYear).Include(c => c.Certificate)
            .Where(c => c.SchoolId == schoolId && candidateIds.Contains(c.Id)
                        && c.RegistrationStatus == ExamCandidateRegistrationStatus.Confirmed)
            .ToListAsync(cancellationToken);

        if (candidates.Count == 0)
            return Result<ExamCandidateListFileDto>.Failure("None of the selected candidates have a confirmed registration yet.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null) return Result<ExamCandidateListFileDto>.Failure("School not found.");

        // Preserve the caller's selection order rather than the database's.
        var byId = candidates.ToDictionary(c => c.Id);
        // Walking candidateIds keeps the caller's order and skips dropped IDs, and an ID listed
        // twice yields its slip twice. For example, selection [C, A, B] with B unconfirmed gives
        // slips for C, then A.
        var ordered = candidateIds.Where(byId.ContainsKey).Select(id => byId[id]).ToList();

        var slipDocs = new List<IDocument>(ordered.Count);
        foreach (var candidate in ordered)
        {
            // Bulk slips reuse each candidate's stored certificate number instead of generating a
            // new one. They are rebuilt from current data, not read from the uploaded file.
            var model = await BuildSlipModelAsync(candidate, school, candidate.Certificate?.CertificateNumber, cancellationToken);
            slipDocs.Add(BeceRegistrationSlipPdfBuilder.BuildDocument(model));
        }

        // All slip documents are merged into one PDF. A single slip is named after the student;
        // several get a name with the count.
        var pdf = Document.Merge(slipDocs).GeneratePdf();
        return Result<ExamCandidateListFileDto>.Success(new ExamCandidateListFileDto
        {
            Content = pdf,
            FileName = ordered.Count == 1
                ? $"{ordered[0].Student.FirstName} {ordered[0].Student.LastName} - BECE Slip.pdf"
                : $"BECE Registration Slips ({ordered.Count} students).pdf"
        });
    }

    public async Task<Result<ExamCandidateListFileDto>> GetClassListAsync(Guid schoolId, Guid classRoomId, Guid academicYearId, CancellationToken cancellationToken = default)
    {
        // The class, the academic year and the school must all exist under this school before the
        // list is built.
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom is null) return Result<ExamCandidateListFileDto>.Failure("Class not found.");

        var academicYear = await _db.AcademicYears.FirstOrDefaultAsync(a => a.Id == academicYearId && a.SchoolId == schoolId, cancellationToken);
        if (academicYear is null) return Result<ExamCandidateListFileDto>.Failure("Academic year not found.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null) return Result<ExamCandidateListFileDto>.Failure("School not found.");

        // Rows are chosen by academic year and the student's current class, in any registration
        // status, and sorted by first then last name. An empty result still goes to the PDF
        // builder.
        var candidates = await _db.ExamCandidates.AsNoTracking()
            .Include(c => c.Student)
            .Where(c => c.SchoolId == schoolId && c.AcademicYearId == academicYearId && c.Student.CurrentClassId == classRoomId)
            .OrderBy(c => c.Student.FirstName).ThenBy(c => c.Student.LastName)
            .ToListAsync(cancellationToken);

        // The logo comes from the per-school cache when possible, the same way the slip builder
        // gets it.
        var logoBytes = await GetSchoolLogoAsync(school, cancellationToken);
        var model = new BeceClassListModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolAddress = school.Address,
            SchoolPhone = school.Phone,
            SchoolEmail = school.Email,
            SchoolLogo = logoBytes,
            ClassName = classRoom.ClassName,
            AcademicYearName = academicYear.Name,
            Candidates = candidates.Select(c => new BeceClassListRow
            {
                AdmissionNumber = c.Student.AdmissionNumber,
                StudentName = $"{c.Student.FirstName} {c.Student.LastName}",
                IndexNumber = c.IndexNumber,
                RegistrationStatus = c.RegistrationStatus.ToString()
            }).ToList(),
            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor
        };

        var pdf = BeceClassListPdfBuilder.Build(model);
        return Result<ExamCandidateListFileDto>.Success(new ExamCandidateListFileDto { Content = pdf, FileName = $"BECE Candidates - {classRoom.ClassName}.pdf" });
    }

    public async Task<ExamCandidateDto?> GetForParentAsync(Guid schoolId, Guid studentId, CancellationToken cancellationToken = default)
    {
        // Returns the most recently created BECE candidate row for the student in this school, or
        // null when there is none.
        var candidate = await _db.ExamCandidates.AsNoTracking()
            .Include(c => c.Student).Include(c => c.AcademicYear)
            .Where(c => c.SchoolId == schoolId && c.StudentId == studentId && c.ExamType == ExamType.Bece)
            .OrderByDescending(c => c.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        return candidate is null ? null : await MapAsync(candidate, cancellationToken);
    }

    private async Task<ExamCandidate?> LoadEntityAsync(Guid schoolId, Guid candidateId, CancellationToken cancellationToken)
    {
        // The entity is tracked, so callers can change it and save it. Student and AcademicYear
        // are included so Map and the log messages can read names.
        return await _db.ExamCandidates
            .Include(c => c.Student).Include(c => c.AcademicYear)
            .FirstOrDefaultAsync(c => c.Id == candidateId && c.SchoolId == schoolId, cancellationToken);
    }

    /// <summary>Resolves the candidate's class — preferring their enrollment for that academic year,
    /// falling back to the student's current class.</summary>
    private async Task<Guid?> ResolveClassRoomIdAsync(Guid studentId, Guid academicYearId, CancellationToken cancellationToken)
    {
        // Takes the first enrollment row found for the student and year; no ordering is applied if
        // there are several.
        var fromEnrollment = await _db.Enrollments
            .Where(e => e.StudentId == studentId && e.AcademicYearId == academicYearId)
            .Select(e => (Guid?)e.ClassRoomId)
            .FirstOrDefaultAsync(cancellationToken);
        if (fromEnrollment is not null) return fromEnrollment;

        // The cast to Guid? makes a missing student come back as null, and Guid.Empty is read as
        // having no current class.
        var currentClassId = await _db.Students.Where(s => s.Id == studentId).Select(s => (Guid?)s.CurrentClassId).FirstOrDefaultAsync(cancellationToken);
        return currentClassId == Guid.Empty ? null : currentClassId;
    }

    private async Task<List<Guid>> GetOfferedSubjectIdsAsync(Guid schoolId, Guid classRoomId, Guid academicYearId, CancellationToken cancellationToken)
    {
        // Several ClassSubjects rows for the same subject collapse to one ID.
        return await _db.ClassSubjects
            .Where(cs => cs.SchoolId == schoolId && cs.AcademicYearId == academicYearId && cs.ClassRoomId == classRoomId)
            .Select(cs => cs.SubjectId)
            .Distinct()
            .ToListAsync(cancellationToken);
    }

    private async Task<List<string>> SubjectNamesAsync(List<Guid> subjectIds, CancellationToken cancellationToken)
    {
        // Names come back in the order of the given IDs, and IDs with no Subject row are dropped:
        // [A, B, C] with B missing gives [name A, name C]. An empty list skips the query.
        if (subjectIds.Count == 0) return [];
        var lookup = await _db.Subjects.Where(s => subjectIds.Contains(s.Id)).Select(s => new { s.Id, s.SubjectName }).ToListAsync(cancellationToken);
        var byId = lookup.ToDictionary(s => s.Id, s => s.SubjectName);
        return subjectIds.Where(byId.ContainsKey).Select(id => byId[id]).ToList();
    }

    private async Task<byte[]?> GetSchoolLogoAsync(School school, CancellationToken cancellationToken)
    {
        // With no logo URL, this returns null without touching the cache.
        if (string.IsNullOrWhiteSpace(school.LogoUrl)) return null;
        var cacheKey = $"exam-candidate-logo:{school.Id}";
        var cachedLogo = await _cache.GetAsync<byte[]>(cacheKey, cancellationToken);
        if (cachedLogo is not null) return cachedLogo;

        var logo = await _files.DownloadAsync(school.LogoUrl, cancellationToken);
        // Only a successful download is cached, for five minutes under a per-school key. A null
        // download is tried again on the next call.
        if (logo is not null) await _cache.SetAsync(cacheKey, logo, TimeSpan.FromMinutes(5), cancellationToken);
        return logo;
    }

    private async Task<string> GenerateSlipNumberAsync(string admissionNumber, CancellationToken cancellationToken)
    {
        // The number is BECE + current UTC year + admission number + a random draw from 0 to
        // 999999 padded to six digits, so admission A17 with draw 4213 gives BECE{year}A17004213.
        // Up to five draws are checked against every certificate number in the table, not just
        // this school's.
        var year = DateTimeOffset.UtcNow.Year;
        for (var attempt = 0; attempt < 5; attempt++)
        {
            var candidate = $"BECE{year}{admissionNumber}{Random.Shared.Next(0, 1_000_000):D6}";
            var exists = await _db.Certificates.AnyAsync(c => c.CertificateNumber == candidate, cancellationToken);
            if (!exists) return candidate;
        }
        // After five collisions it uses the first six hex characters of a new GUID, with no
        // further existence check.
        return $"BECE{year}{admissionNumber}{Guid.NewGuid().ToString("N")[..6]}";
    }

    private async Task<BeceRegistrationSlipModel> BuildSlipModelAsync(ExamCandidate candidate, School school, string? certificateNumber, CancellationToken cancellationToken)
    {
        // Subject names keep the order of the stored IDs.
        var coreNames = await SubjectNamesAsync(candidate.CoreSubjectIds, cancellationToken);
        var electiveNames = await SubjectNamesAsync(candidate.ElectiveSubjectIds, cancellationToken);
        // The class name comes from the student's current class when the slip is built, not from
        // the enrollment used for subject validation, and may be null.
        var className = await _db.Students.Where(s => s.Id == candidate.StudentId).Select(s => s.CurrentClass!.ClassName).FirstOrDefaultAsync(cancellationToken);
        var logoBytes = await GetSchoolLogoAsync(school, cancellationToken);

        return new BeceRegistrationSlipModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolAddress = school.Address,
            SchoolPhone = school.Phone,
            SchoolEmail = school.Email,
            SchoolLogo = logoBytes,
            StudentName = $"{candidate.Student.FirstName} {candidate.Student.LastName}",
            AdmissionNumber = candidate.Student.AdmissionNumber,
            ClassName = className,
            AcademicYearName = candidate.AcademicYear.Name,
            IndexNumber = candidate.IndexNumber,
            CoreSubjects = coreNames,
            ElectiveSubjects = electiveNames,
            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor,
            CertificateNumber = certificateNumber
        };
    }

    private async Task<ExamCandidateDto> MapAsync(ExamCandidate candidate, CancellationToken cancellationToken)
    {
        // The class shown is the student's current class. When the student row is missing, the
        // cast gives null and the class-name lookup is skipped.
        var classRoomId = await _db.Students.Where(s => s.Id == candidate.StudentId).Select(s => (Guid?)s.CurrentClassId).FirstOrDefaultAsync(cancellationToken);
        var className = classRoomId is null
            ? null
            : await _db.ClassRooms.Where(c => c.Id == classRoomId).Select(c => c.ClassName).FirstOrDefaultAsync(cancellationToken);
        var coreNames = await SubjectNamesAsync(candidate.CoreSubjectIds, cancellationToken);
        var electiveNames = await SubjectNamesAsync(candidate.ElectiveSubjectIds, cancellationToken);
        // SlipAvailable depends only on CertificateId being set.
        return Map(candidate, classRoomId, className, coreNames, electiveNames, candidate.CertificateId.HasValue);
    }

    private async Task<List<ExamCandidateDto>> MapManyAsync(List<ExamCandidate> candidates, CancellationToken cancellationToken)
    {
        // Candidates are mapped one after another, so the shared db context runs one query at a
        // time.
        var dtos = new List<ExamCandidateDto>(candidates.Count);
        foreach (var candidate in candidates)
            dtos.Add(await MapAsync(candidate, cancellationToken));
        return dtos;
    }

    /// <summary>
    /// Map only copies fields and runs no queries; Student and AcademicYear must already be loaded.
    /// Each subject ID is paired with the name at the same position in the name list.
    /// </summary>
    private static ExamCandidateDto Map(ExamCandidate candidate, Guid? classRoomId, string? className, List<string> coreNames, List<string> electiveNames, bool slipAvailable)
    {
        return new ExamCandidateDto
        {
            Id = candidate.Id,
            StudentId = candidate.StudentId,
            StudentName = $"{candidate.Student.FirstName} {candidate.Student.LastName}",
            AdmissionNumber = candidate.Student.AdmissionNumber,
            ClassRoomId = classRoomId,
            ClassName = className,
            AcademicYearId = candidate.AcademicYearId,
            AcademicYearName = candidate.AcademicYear.Name,
            ExamType = candidate.ExamType,
            IndexNumber = candidate.IndexNumber,
            Notes = candidate.Notes,
            RegistrationStatus = candidate.RegistrationStatus,
            CoreSubjects = candidate.CoreSubjectIds.Zip(coreNames, (id, name) => new ExamCandidateSubjectDto { Id = id, SubjectName = name }).ToList(),
            ElectiveSubjects = candidate.ElectiveSubjectIds.Zip(electiveNames, (id, name) => new ExamCandidateSubjectDto { Id = id, SubjectName = name }).ToList(),
            CertificateId = candidate.CertificateId,
            SlipAvailable = slipAvailable,
            CreatedBy = candidate.CreatedBy,
            CreatedAt = candidate.CreatedAt
        };
    }
}
