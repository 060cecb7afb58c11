using Hangfire;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;
using RalleTo.Application.Parents;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Parents;

public partial class ParentService : IParentService
{
    /// <summary>
    /// Phone number that CanExposeDevelopmentCode checks before an OTP code may be returned in a
    /// response instead of only being sent.
    /// </summary>
    private const string DevelopmentTestPhoneNumber = "0200000000";
    /// <summary>
    /// How long a link OTP stays valid, which is five minutes from creation.
    /// </summary>
    private static readonly TimeSpan LinkOtpLifetime = TimeSpan.FromMinutes(5);
    private readonly IApplicationDbContext _db;
    private readonly IBackgroundJobClient _backgroundJobs;
    private readonly IHostEnvironment _environment;
    private readonly IConfiguration _config;
    private readonly IPasswordHasher<Parent> _passwordHasher;
    private readonly IEmailSender _email;
    private readonly IAppInformationService _appInfo;
    private readonly IAuthEpochService _epochs;
    public ParentService(
        IApplicationDbContext db,
        IBackgroundJobClient backgroundJobs,
        IHostEnvironment environment,
        IConfiguration config,
        IPasswordHasher<Parent> passwordHasher,
        IEmailSender email,
        IAppInformationService appInfo,
        IAuthEpochService epochs)
    {
        _db = db;
        _backgroundJobs = backgroundJobs;
        _environment = environment;
        _config = config;
        _passwordHasher = passwordHasher;
        _email = email;
        _appInfo = appInfo;
        _epochs = epochs;
    }

    /// <summary>
    /// Sends a link OTP to any 10-digit number, whether or not a parent already holds it.
    /// ParentExists is always false here even when a matching parent is found, so callers cannot
    /// use this endpoint to learn whether a number is registered.
    /// </summary>
    public async Task<ParentLinkOtpResultDto> RequestLinkOtpAsync(Guid schoolId, string phoneNumber, CancellationToken cancellationToken = default)
    {
        var phone = NormalizePhone(phoneNumber);
        // Same as Length != 10. An invalid number throws here, unlike the other methods, which
        // return a BadRequest result.
        if (phone.Length < 10 || phone.Length > 10)
            throw new InvalidOperationException("Provide a 10-digit Ghana phone number.");

        var parent = await _db.Parents.FirstOrDefaultAsync(
            p => p.SchoolId == schoolId && p.DataStatus != DataStatus.Deleted && p.PhoneNumber == phone,
            cancellationToken);

        // A null parent (no match) passes a null email hint, so CreateOtpAsync gets no email to
        // fall back to for this request.
        var (recipient, code) = await CreateOtpAsync(schoolId, ParentOtpPurpose.ParentLink, parent?.EmailHint, phone, cancellationToken);
        return new ParentLinkOtpResultDto
        {
            DeliveryStatus = recipient.Fallback
                ? ParentLinkOtpResultDto.FallbackStatus
                : ParentLinkOtpResultDto.DeliveredStatus,
            MaskedRecipient = recipient.Masked,
            OtpCode = CanExposeDevelopmentCode(phone) ? code : null,
            ParentExists = false
        };
    }

    /// <summary>
    /// Starts a phone-number change for an existing parent. The OTP goes to the new number and is
    /// tied to this parent through targetGuardianId, so the code only applies to this parent's
    /// change.
    /// </summary>
    public async Task<Result<ParentLinkOtpResultDto>> RequestPhoneChangeOtpAsync(
        Guid schoolId, Guid parentId, string newPhoneNumber, CancellationToken cancellationToken = default)
    {
        var newPhone = NormalizePhone(newPhoneNumber);
        if (newPhone.Length != 10) return Result<ParentLinkOtpResultDto>.BadRequest("Phone number must be a 10-digit Ghana number.");

        var parent = await _db.Parents.FirstOrDefaultAsync(
            p => p.Id == parentId && p.SchoolId == schoolId && p.DataStatus != DataStatus.Deleted,
            cancellationToken);
        if (parent is null) return Result<ParentLinkOtpResultDto>.NotFound("Parent not found.");
        // The comparison is on the normalized form, so "+233..." and "0..." versions of the
        // parent's current number are both rejected here.
        if (parent.PhoneNumber == newPhone)
            return Result<ParentLinkOtpResultDto>.Conflict("That's already the parent's phone number.");

        // Ensure the new number isn't already taken by another parent.
        var conflictKey = PhoneIdentity.PhoneMatchKey(schoolId, newPhone);

        // Fetch potential matches (not yet deleted)
        var candidateParents = await _db.Parents
            .Where(e => e.SchoolId == schoolId && e.DataStatus != DataStatus.Deleted && e.PhoneNumber != null)
            .ToListAsync(cancellationToken);

        // Local filter precisely to avoid cross-school matches
        var conflict = candidateParents
            .FirstOrDefault(e => e.Id != parentId && PhoneIdentity.PhoneMatchKey(schoolId, e.PhoneNumber!) == conflictKey);

        // The parent being edited is excluded from the search above, so only a different parent
        // holding the number blocks the change.
        if (conflict is not null)
            return Result<ParentLinkOtpResultDto>.Conflict("That phone number is already registered.");

        var (recipient, code) = await CreateOtpAsync(
            schoolId, ParentOtpPurpose.PhoneChange, parent.EmailHint, newPhone, cancellationToken,
            targetGuardianId: parentId);
        return Result<ParentLinkOtpResultDto>.Ok(new ParentLinkOtpResultDto
        {
            DeliveryStatus = recipient.Fallback
                ? ParentLinkOtpResultDto.FallbackStatus
                : ParentLinkOtpResultDto.DeliveredStatus,
            MaskedRecipient = recipient.Masked,
            OtpCode = CanExposeDevelopmentCode(newPhone) ? code : null,
            ParentExists = true
        });
    }

    /// <summary>
    /// Creates a parent, or adopts a matching legacy account, then links the requested students and
    /// queues a welcome login. Checks run in order: phone, phone conflict, email conflict,
    /// credentials, adoption. Nothing is written until all of them pass.
    /// </summary>
    public async Task<Result<ParentDto>> CreateAsync(
        Guid schoolId, CreateParentRequest request, string? actorName,
        CancellationToken cancellationToken = default)
    {
        var phone = NormalizePhone(request.PhoneNumber);
        var email = NormalizeEmail(request.Email);

        // Whitespace-only input normalizes to empty and is reported as missing, not as the wrong
        // length.
        if (string.IsNullOrWhiteSpace(phone))
            return Result<ParentDto>.BadRequest("Phone number is required.");
        if (phone.Length != 10)
            return Result<ParentDto>.BadRequest("Phone number must be a 10-digit Ghana number.");

        // Phone comparison uses the backfilled PhoneMatchKey to ignore
        // +233/0 format noise.
        // Load all school parents to perform normalized phone comparison precisely in process
        var allParents = await _db.Parents
            .Where(e => e.SchoolId == schoolId && e.DataStatus != DataStatus.Deleted && e.PhoneNumber != null)
            .ToListAsync(cancellationToken);

        var phoneKey = PhoneIdentity.PhoneMatchKey(schoolId, phone);
        // Matches on either the stored PhoneMatchKey or a key freshly computed from PhoneNumber,
        // so rows whose stored key is stale or empty are still caught.
        var conflict = allParents
            .FirstOrDefault(p => p.PhoneMatchKey == phoneKey || PhoneIdentity.PhoneMatchKey(schoolId, p.PhoneNumber!) == phoneKey);

        if (conflict is not null)
        {
            // DescribePhoneConflictAsync compares raw search digits and can miss a row that the
            // key comparison matched. In that case it returns null and the generic message is
            // used.
            var detail = await DescribePhoneConflictAsync(schoolId, conflict.Id, phone, cancellationToken);
            return Result<ParentDto>.Conflict(detail ?? "Phone number is already in use in this school.");
        }

        // This key is built but only its null-ness is used. A null email skips the whole
        // email-uniqueness check.
        var emailKey = email is null ? null : $"{schoolId}:{email.ToLowerInvariant()}";
        if (emailKey is not null)
        {
            // Email comparison means: account email, legacy User email, or StaffEmail.
            // EmailHint is intentionally excluded — we stash the original User's email
            // there during adopt and must not use it to block a retry.
            var emailInUse = await _db.Parents.AnyAsync(
                    p => p.SchoolId == schoolId
                        && p.DataStatus != DataStatus.Deleted
                        && (p.Email == email || p.StaffEmail == email),
                    cancellationToken)
                || await _db.Users.AnyAsync(
                    u => u.SchoolId == schoolId
                        && (u.Email == email || u.StaffEmail == email),
                    cancellationToken);
            if (emailInUse)
                return Result<ParentDto>.Conflict("Email is already in use in this school.");
        }

        try
        {
            await ValidateCredentialsForCreateAsync(request, schoolId, cancellationToken);
        }
        catch (InvalidOperationException ex)
        {
            return Result<ParentDto>.BadRequest(ex.Message);
        }

        var school = await _db.Schools.AsNoTracking().FirstAsync(s => s.Id == schoolId, cancellationToken);
        Parent? parent;
        try
        {
            // May return an existing legacy parent instead of null. Problems with the legacy
            // account arrive as InvalidOperationException and are turned into a BadRequest.
            parent = await AdoptLegacyAccountIfPresentAsync(schoolId, school.Code, phone, email, request.Password, cancellationToken);
        }
        catch (InvalidOperationException ex)
        {
            return Result<ParentDto>.BadRequest(ex.Message);
        }

        // Only an adopted parent can already hold credentials. A brand-new parent always has
        // hasLoginBefore false.
        var hasLoginBefore = parent is not null
                           && (parent.Email is not null || parent.StaffEmail is not null || parent.Password is not null);

        if (parent is null)
        {
            parent = new Parent { SchoolId = schoolId, DataStatus = DataStatus.Active };
            _db.Parents.Add(parent);
        }

        // These fields are written on both new and adopted parents, so an adopted record takes the
        // request's profile data. Adoption also sets DataStatus back to Active.
        parent.PhoneNumber = phone;
        parent.FullName = request.FullName.Trim();
        parent.FirstName = request.FirstName?.Trim();
        parent.Surname = request.Surname?.Trim();
        parent.Occupation = request.Occupation?.Trim();
        parent.ResidentialAddress = request.ResidentialAddress?.Trim();
        parent.DataStatus = DataStatus.Active;

        // When parent already has credentials (either from the user they just
        // adopted or from an earlier ops run), don't let this request stamp a
        // new email/password on top of them.
        if (!hasLoginBefore)
        {
            if (email is not null)
            {
                // Log in by the school-specific address the admin chose.
                // Keep the original personal email from usr_users on EmailHint
                // as a fallback login and for notifications.
                parent.Email = $"{email}@{school.Code}.edu.gh";
                parent.EmailHint = email;
            }

            if (!string.IsNullOrWhiteSpace(request.Password))
            {
                // Hashing uses the parent instance, so it must happen after the entity exists. The
                // plain password is attached only for the welcome message.
                parent.Password = _passwordHasher.HashPassword(parent, request.Password!);
                PendingWelcomeCredentials.Attach(parent, email, request.Password);
            }
        }

        // The first save gives a new parent its Id before ParentStudent rows reference it. If the
        // student check below fails, the parent is already saved but has no links.
        await _db.SaveChangesAsync(cancellationToken);

        var ids = request.StudentIds.Distinct().ToList();
        var students = await _db.Students.Where(s => s.SchoolId == schoolId && ids.Contains(s.Id))
            .ToListAsync(cancellationToken);
        // Duplicate student IDs are removed first, so repeating an ID in the request does not
        // count as a missing student.
        if (students.Count != ids.Count)
            return Result<ParentDto>.BadRequest("One or more students were not found in this school.");

        foreach (var student in students)
        {
            // IgnoreQueryFilters finds soft-deleted links too, so relinking revives the old row
            // instead of inserting a duplicate pair. A revived row keeps its old Relationship.
            var link = await _db.ParentStudents.IgnoreQueryFilters()
                .FirstOrDefaultAsync(s => s.ParentId == parent.Id && s.StudentId == student.Id, cancellationToken);
            if (link is null)
                _db.ParentStudents.Add(new ParentStudent
                {
                    SchoolId = schoolId,
                    ParentId = parent.Id,
                    StudentId = student.Id,
                    Role = ParentRole.Parent,
                    Relationship = request.Relationship?.Trim(),
                    DataStatus = DataStatus.Active
                });
            else
            {
                link.DataStatus = DataStatus.Active;
                link.UpdatedAt = DateTime.UtcNow;
            }
        }

        PendingWelcomeDispatch? welcome = null;
        // A welcome is queued only when a login exists (password plus email). This covers adopted
        // parents whose credentials came from the legacy account.
        if (parent.Password is not null && !string.IsNullOrWhiteSpace(parent.Email))
        {
            welcome = WelcomeQueuer.Enqueue(_db, parent, school, isCreated: true);
        }

        await _db.SaveChangesAsync(cancellationToken);
        // The job is dispatched only after the save, so the background job never runs against rows
        // that are not yet written.
        WelcomeQueuer.Dispatch(_backgroundJobs, welcome);
        return Result<ParentDto>.Created(await MapAsync(parent, schoolId, cancellationToken));
    }

    /// <summary>
    /// Explains a phone conflict as either another parent account or a phone field on a student
    /// record. Returns null when neither query finds a match. The phone passed in must already be
    /// normalized, because it is compared to SearchDigits output.
    /// </summary>
    private async Task<string?> DescribePhoneConflictAsync(Guid schoolId, Guid excludeParentId, string phone, CancellationToken cancellationToken)
    {
        // Includes rows hidden by query filters, but still skips Deleted ones.
        var withAccount = await _db.Parents.IgnoreQueryFilters()
            .AnyAsync(p => p.SchoolId == schoolId && p.Id != excludeParentId && p.DataStatus != DataStatus.Deleted
                        && PhoneNormalization.SearchDigits(p.PhoneNumber!) == phone,
                cancellationToken);
        if (withAccount) return $"Phone number {phone} is already added as a parent or another user.";

        var onStudents = await _db.Students.IgnoreQueryFilters()
            .AnyAsync(s => s.SchoolId == schoolId && s.DataStatus != DataStatus.Deleted
                        && (s.FatherPhoneNumber != null || s.MotherPhoneNumber != null || s.GuardianPhoneNumber != null)
                        && (s.FatherPhoneNumber != null && PhoneNormalization.SearchDigits(s.FatherPhoneNumber) == phone
                         || s.MotherPhoneNumber != null && PhoneNormalization.SearchDigits(s.MotherPhoneNumber) == phone
                         || s.GuardianPhoneNumber != null && PhoneNormalization.SearchDigits(s.GuardianPhoneNumber) == phone),
                cancellationToken);
        if (onStudents) return $"Phone number {phone} is added as a Guardian/Parent for another student.";

        return null;
    }

    /// <summary>
    /// Reduce a search term to a canonical phone key when it looks like a phone number,
    /// so the local, "233"-prefixed and "+233"-prefixed forms all collapse to the same key.
    /// Other terms come back as their digits only.
    /// </summary>
    private static string NormalizePhoneSearchTerm(string term)
    {
        // Strip everything that isn't a digit; signs, parentheses and dashes don't matter.
        var digitsOnly = new string(term.Where(char.IsDigit).ToArray());

        // Terms written with "+233" map to the local 10-digit form.
        if (term.TrimStart().StartsWith("+233", StringComparison.Ordinal) && digitsOnly.Length >= 12)
            return "0" + digitsOnly[3..];

        // For plain numeric inputs starting with 233, strip and use the local 10-digit form.
        if (digitsOnly.Length >= 12 && digitsOnly.StartsWith("233", StringComparison.Ordinal))
            return "0" + digitsOnly[3..];

        // Terms with fewer than 12 digits are returned as bare digits. For example, "024-123"
        // becomes "024123" and still works as a partial match.
        return digitsOnly;
    }

    public async Task<PagedResult<ParentListItemDto>> GetAllAsync(
        Guid schoolId, int page = 1, int pageSize = 20, string? search = null,
        ParentSearchCategory? searchCategory = null, ParentSource? source = null,
        CancellationToken cancellationToken = default)
    {
        var query = _db.Parents.AsNoTracking().Where(p => p.SchoolId == schoolId && p.DataStatus != DataStatus.Deleted);
        // The null check on source only narrows the query when a source is given. A null source
        // lists every source.
        if (source is { } s) query = query.Where(p => p.Source == s);
        if (!string.IsNullOrWhiteSpace(search))
        {
            var term = search.Trim();

            // The term goes into the ILike pattern as-is, so any "%" or "_" the user types acts as
            // a wildcard.
            var pattern = $"%{term}%";

            // If the category is explicitly phone, normalize the term up-front so the local,
            // "233"-prefixed and "+233"-prefixed forms all match the same stored row.
            var phonePattern = searchCategory == ParentSearchCategory.Phone
                ? $"%{NormalizePhoneSearchTerm(term)}%"
                : null;

            // Restrict to the chosen category when supplied; fall back to the
            // historical "match anywhere" behaviour for backwards compatibility.
            query = searchCategory switch
            {
                ParentSearchCategory.Phone => query.Where(p =>
                    EF.Functions.ILike(p.PhoneNumber!, phonePattern!)),
                ParentSearchCategory.Email => query.Where(p =>
                    (p.Email != null && EF.Functions.ILike(p.Email, pattern)) ||
                    (p.StaffEmail != null && EF.Functions.ILike(p.StaffEmail, pattern))),
                ParentSearchCategory.Name => query.Where(p =>
                    EF.Functions.ILike(p.FullName, pattern) ||
                    EF.Functions.ILike((p.FirstName ?? "") + " " + (p.Surname ?? ""), pattern)),
                ParentSearchCategory.Username => query.Where(p =>
                    EF.Functions.ILike(p.Username!, pattern)),
                _ => query.Where(p =>
                    EF.Functions.ILike(p.FullName, pattern) ||
                    EF.Functions.ILike((p.FirstName ?? "") + " " + (p.Surname ?? ""), pattern) ||
                    (p.Email != null && EF.Functions.ILike(p.Email, pattern)) ||
                    EF.Functions.ILike(p.PhoneNumber!, pattern) ||
                    (p.StaffEmail != null && EF.Functions.ILike(p.StaffEmail, pattern)) ||
                    EF.Functions.ILike(p.Username!, pattern) ||
                    EF.Functions.ILike(p.Occupation!, pattern) ||
                    EF.Functions.ILike(p.ResidentialAddress!, pattern)),
            };
        }

        // The count runs on the filtered query before paging, so TotalCount covers every match and
        // not just the page.
        var total = await query.CountAsync(cancellationToken);
        // Page is 1-based. A page below 1 produces a negative Skip.
        var rows = await query.OrderByDescending(p => p.UpdatedAt)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .ToListAsync(cancellationToken);

        var parentIds = rows.Select(p => p.Id).ToList();
        var links = await _db.ParentStudents
            .Where(s => s.SchoolId == schoolId && parentIds.Contains(s.ParentId) && s.DataStatus != DataStatus.Deleted)
            .OrderBy(s => s.CreatedAt)
            .ToListAsync(cancellationToken);

        var studentIds = links.Select(s => s.StudentId).Distinct().ToList();
        // This lookup is not filtered by school or status, so names of deleted students still
        // show.
        var studentNames = await _db.Students.Where(s => studentIds.Contains(s.Id))
            .Select(s => new { s.Id, s.FullName })
            .ToDictionaryAsync(s => s.Id, s => s.FullName, cancellationToken);

        var items = rows.Select(p =>
        {
            var chain = links.Where(l => l.ParentId == p.Id).ToList();
            return new ParentListItemDto
            {
                Id = p.Id,
                FullName = p.FullName,
                FirstName = p.FirstName,
                Surname = p.Surname,
                Email = p.Email,
                PhoneNumber = p.PhoneNumber,
                EmailHint = p.EmailHint,
                StaffEmail = p.StaffEmail,
                Username = p.Username,
                IsActive = p.IsActive,
                Source = p.Source,
                HasAccount = p.PasswordChanged || p.Password is not null,
                CreatedAt = p.CreatedAt,
                UpdatedAt = p.UpdatedAt,
                LinkedStudentCount = chain.Count,
                LinkedStudents = chain.Select(l => new LinkedStudentListItem
                {
                    LinkId = l.Id,
                    StudentId = l.StudentId,
                    StudentName = studentNames.TryGetValue(l.StudentId, out var name) ? name : "Unknown",
                    Status = l.DataStatus,
                    Relationship = l.Relationship
                }).ToList(),
                ChainDataStatus = chain.Count == 0
                    ? DataStatus.Deleted
                    : chain.Any(l => l.DataStatus == DataStatus.Inactive)
                        ? DataStatus.Inactive
                        : DataStatus.Active,
                LinkedStudentName = chain.Count == 0
                    ? null
                    : string.Join(", ", chain.Select(l =>
                        studentNames.TryGetValue(l.StudentId, out var name) ? name : "Unknown"))
            };
        }).ToList();

        return new PagedResult<ParentListItemDto> { Items = items, Page = page, PageSize = pageSize, TotalCount = total };
    }

    public async Task<Result<ParentDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.SchoolId == schoolId && p.Id == id, cancellationToken);
        return parent is null ? Result<ParentDto>.NotFound("Parent not found.") : Result<ParentDto>.Ok(await MapAsync(parent, schoolId, cancellationToken));
    }

    /// <summary>
    /// Partial update: null fields are left unchanged. Credential and activity changes are saved in
    /// the first save. Links, the welcome message and the token epoch follow in a second save.
    /// </summary>
    public async Task<Result<ParentDto>> UpdateAsync(
        Guid schoolId, Guid id, UpdateParentRequest request,
        CancellationToken cancellationToken = default)
    {
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.SchoolId == schoolId && p.Id == id && p.DataStatus != DataStatus.Deleted, cancellationToken);
        if (parent is null) return Result<ParentDto>.NotFound("Parent not found.");

        if (!string.IsNullOrWhiteSpace(request.PhoneNumber))
        {
            var phone = NormalizePhone(request.PhoneNumber);
            if (phone.Length != 10) return Result<ParentDto>.BadRequest("Phone number must be a 10-digit Ghana number.");

            // Precision filter for portable duplicate check
            var allParents = await _db.Parents
                .Where(e => e.SchoolId == schoolId && e.DataStatus != DataStatus.Deleted && e.PhoneNumber != null && e.Id != id)
                .ToListAsync(cancellationToken);

            var phoneKey = PhoneIdentity.PhoneMatchKey(schoolId, phone);
            var conflict = allParents
                .FirstOrDefault(p => p.PhoneMatchKey == phoneKey || PhoneIdentity.PhoneMatchKey(schoolId, p.PhoneNumber!) == phoneKey);

            if (conflict is not null)
            {
                var detail = await DescribePhoneConflictAsync(schoolId, id, phone, cancellationToken);
                return Result<ParentDto>.Conflict(detail ?? "Phone number is already in use in this school.");
            }

            parent.PhoneNumber = phone;
        }
        if (request.FullName is not null) parent.FullName = request.FullName.Trim();
        if (request.FirstName is not null) parent.FirstName = request.FirstName.Trim();
        if (request.Surname is not null) parent.Surname = request.Surname.Trim();
        if (request.Occupation is not null) parent.Occupation = request.Occupation.Trim();
        if (request.ResidentialAddress is not null) parent.ResidentialAddress = request.ResidentialAddress.Trim();

        var school = await _db.Schools.AsNoTracking().FirstAsync(s => s.Id == schoolId, cancellationToken);
        string? email = null;
        string? welcomePasswordToStage = null;
        var welcomePasswordRequested = false;
        if (!string.IsNullOrWhiteSpace(request.Email) ||
            !string.IsNullOrWhiteSpace(request.Password))
        {
            welcomePasswordRequested = !string.IsNullOrWhiteSpace(request.Password);
            try
            {
                email = await ValidateCredentialsForUpdateAsync(
                    schoolId,
                    parent,
                    request.Email,
                    request.Password,
                    cancellationToken);
            }
            catch (InvalidOperationException ex)
            {
                return Result<ParentDto>.BadRequest(ex.Message);
            }
        }

        // Computed before IsActive is overwritten. Only a true-to-false change logs the parent
        // out.
        var epochMustBump = request.IsActive == false && parent.IsActive;
        if (request.IsActive is bool requestedActive) parent.IsActive = requestedActive;

        // Captured before ApplyCredentials clears the token, so the welcome kind below sees the
        // state the parent was in before this update.
        var welcomeWasPending = parent.PendingWelcomeToken is not null;
        var emailSourceChanged = email is not null
                                 && !string.Equals(parent.EmailHint, email, StringComparison.OrdinalIgnoreCase);
        var passwordSet = false;

        void ApplyCredentials()
        {
            if (email is not null)
            {
                parent.Email = $"{email}@{school.Code}.edu.gh";
                parent.EmailHint = email;

                // If the parent recently changed their password, don't reset PasswordChanged back to false
                // just because the admin is updating the email address
                if (!parent.PasswordChanged)
                {
                    // This assignment writes the value the field already holds. The real effect is
                    // clearing the pending welcome state for parents who have not changed their
                    // password.
                    parent.PasswordChanged = false;
                    parent.PendingWelcomeToken = null;
                    parent.PendingWelcomeTokenExpiry = null;
                    parent.PendingTempPassword = null;
                }

                passwordSet = true;
            }

            if (welcomePasswordRequested)
            {
                // passwordSet here means an email was supplied in this request, so the hash is
                // stored right away. Without a new email, the password is only staged when the
                // account already has an email, and no new hash is written.
                if (passwordSet)
                {
                    parent.Password = _passwordHasher.HashPassword(parent, request.Password!);
                    welcomePasswordToStage = request.Password!;
                }
                else
                {
                    // Only stage if we already have an email on the account.
                    if (parent.Email is not null)
                    {
                        welcomePasswordToStage = request.Password;
                        passwordSet = true;
                    }
                }
            }
        }

        ApplyCredentials();

        // Saves profile and credential changes before link processing. A later student-not-found
        // result leaves these changes saved.
        await _db.SaveChangesAsync(cancellationToken);

        if (request.StudentIds is not null)
        {
            var ids = request.StudentIds.Distinct().ToList();
            var students = await _db.Students.Where(s => s.SchoolId == schoolId && ids.Contains(s.Id)).ToListAsync(cancellationToken);
            if (students.Count != ids.Count) return Result<ParentDto>.BadRequest("One or more students were not found.");

            var links = await _db.ParentStudents.IgnoreQueryFilters()
                .Where(s => s.SchoolId == schoolId && s.ParentId == parent.Id)
                .ToListAsync(cancellationToken);
            var existingStudentIds = links.Select(s => s.StudentId).ToHashSet();
            // Only students with no link row at all, deleted ones included, count as new. The
            // branch below that handles an existing link therefore never runs for these students.
            var studentIds = ids.Where(studentId => !existingStudentIds.Contains(studentId)).ToList();
            // Links to students left out of the request are soft-deleted below. Sending an empty
            // StudentIds list detaches every student.
            var removedStudentIds = links.Where(l => !ids.Contains(l.StudentId)).Select(l => l.StudentId).ToList();
            var relationship = request.Relationship?.Trim();

            // Per-student overrides keyed by student ID.
            var overrides = request.Links?
                .GroupBy(s => s.StudentId)
                .ToDictionary(g => g.Key, g => g.Last())
                     ?? new Dictionary<Guid, UpdateParentStudentLinkRequest>();

            // Per-student link stays existing-student-based; new-student fields apply only to brand-new links.
            var newStudents = students
                .Where(s => studentIds.Contains(s.Id)).ToList();

            foreach (var student in newStudents)
            {
                var link = links.FirstOrDefault(l => l.StudentId == student.Id);

                void ApplyLinkFields(ParentStudent target)
                {
                    target.Relationship = relationship;
                    // This call blocks synchronously inside an async method for each new link.
                    MarkChildrenForWelcomeMessage(schoolId, parent.Id, target.StudentId, cancellationToken).GetAwaiter().GetResult();
                    if (overrides.TryGetValue(student.Id, out var ov))
                    {
                        target.IsPrimaryContact = ov.IsPrimaryContact ?? target.IsPrimaryContact;
                        if (ov.CanPickupStudent is bool pickup) target.CanPickupStudent = pickup;
                        if (ov.ReceiveSmsNotifications is bool sms) target.ReceiveSmsNotifications = sms;
                        if (ov.ReceiveEmailNotifications is bool mail) target.ReceiveEmailNotifications = mail;
                        if (ov.CreditToMomoEnabled is bool momo) target.CreditToMomoEnabled = momo;
                    }
                }

                if (link is null)
                {
                    var newLink = new ParentStudent
                    {
                        SchoolId = schoolId,
                        ParentId = parent.Id,
                        StudentId = student.Id,
                        Role = ParentRole.Parent,
                        DataStatus = DataStatus.Active
                    };
                    ApplyLinkFields(newLink);
                    _db.ParentStudents.Add(newLink);
                }
                else
                {
                    ApplyLinkFields(link);
                    if (link.DataStatus != DataStatus.Active)
                    {
                        link.DataStatus = DataStatus.Active;
                        link.UpdatedAt = DateTime.UtcNow;
                    }
                }
            }

            // Reactivate links that still match the request.
            foreach (var link in links.Where(l => !studentIds.Contains(l.StudentId)))
            {
                if (link.DataStatus != DataStatus.Active)
                {
                    link.DataStatus = DataStatus.Active;
                    link.UpdatedAt = DateTime.UtcNow;
                }
                link.Relationship = relationship;
            }

            // Soft-delete links that weren't included.
            foreach (var link in links.Where(l => removedStudentIds.Contains(l.StudentId)))
            {
                if (link.DataStatus == DataStatus.Deleted) continue;
                link.DataStatus = DataStatus.Deleted;
                link.UpdatedAt = DateTime.UtcNow;
            }
        }

        // Clears leftover pending credentials when an email exists with no password and none was
        // requested.
        if (!welcomePasswordRequested && parent.Email is not null && parent.Password is null)
        {
            PendingWelcomeCredentials.Clear(parent);
        }

        PendingWelcomeDispatch? welcome = null;

        if (parent.Email is not null && welcomePasswordToStage is not null)
        {
            PendingWelcomeCredentials.Attach(parent, email, welcomePasswordToStage);
            // New email → send on Create. Same email → resend.
            var kind = welcomeWasPending || emailSourceChanged
                           ? WelcomeDispatchKind.Created
                           : WelcomeDispatchKind.Resend;
            welcome = WelcomeQueuer.Enqueue(_db, parent, school, kind == WelcomeDispatchKind.Created, kind);
        }
        else if (email is not null && parent.Email is not null)
        {
            PendingWelcomeCredentials.ClearLogin(parent);
        }

        if (epochMustBump)
        {
            // The epoch is incremented in memory and then saved, so the new value is stored with
            // the parent row.
            parent.TokenEpoch++;
        }

        await _db.SaveChangesAsync(cancellationToken);

        if (epochMustBump)
        {
            // Runs after the save, so the external store receives the committed value.
            // Invalidation then drops cached sessions, which forces logout.
            await _epochs.UpdateTokenEpochAsync(_db.GetConnection(), parent.Id, parent.TokenEpoch, cancellationToken);
            await _epochs.InvalidateAsync(parent.Id);
        }

        // Dispatch after the saves, for the same reason as in CreateAsync.
        WelcomeQueuer.Dispatch(_backgroundJobs, welcome);
        return Result<ParentDto>.Ok(await MapAsync(parent, schoolId, cancellationToken));
    }

    public async Task<Result<ParentDto>> SetActiveAsync(
        Guid schoolId, Guid id, bool isActive,
        CancellationToken cancellationToken = default)
    {
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.SchoolId == schoolId && p.Id == id && p.DataStatus != DataStatus.Deleted, cancellationToken);
        if (parent is null) return Result<ParentDto>.NotFound("Parent not found.");
        var wasActive = parent.IsActive;
        parent.IsActive = isActive;

        // Only a true-to-false change bumps the epoch. Deactivating an already inactive parent
        // leaves existing tokens alone.
        if (!isActive && wasActive)
        {
            parent.TokenEpoch++;
        }

        await _db.SaveChangesAsync(cancellationToken);

        if (!isActive && wasActive)
        {
            await _epochs.UpdateTokenEpochAsync(_db.GetConnection(), parent.Id, parent.TokenEpoch, cancellationToken);
            await _epochs.InvalidateAsync(parent.Id);
        }

        return Result<ParentDto>.Ok(await MapAsync(parent, schoolId, cancellationToken));
    }

    /// <summary>
    /// Lists all non-deleted links in creation order. LinkedStudent is the earliest link whose row
    /// and student are both Active, or null when there is none.
    /// </summary>
    private async Task<ParentDto> MapAsync(Parent parent, Guid schoolId, CancellationToken cancellationToken)
    {
        var chain = await _db.ParentStudents.Where(l => l.SchoolId == schoolId && l.ParentId == parent.Id && l.DataStatus != DataStatus.Deleted).OrderBy(l => l.CreatedAt).ToListAsync(cancellationToken);
        var ids = chain.Select(l => l.StudentId).ToList();
        var students = await _db.Students.Where(s => ids.Contains(s.Id)).ToDictionaryAsync(s => s.Id, cancellationToken);
        // A link counts as active only if it's Active itself AND the child is still Active.
        var activeChildStudentIds = students.Values
            .Where(s => s.DataStatus == DataStatus.Active)
            .Select(s => s.Id)
            .ToHashSet();
        var effective = chain.Where(l => l.DataStatus == DataStatus.Active && activeChildStudentIds.Contains(l.StudentId)).ToList();
        return new ParentDto
        {
            Id = parent.Id, FullName = parent.FullName, Email = parent.Email, PhoneNumber = parent.PhoneNumber, IsActive = parent.IsActive,
            Source = parent.Source, HasAccount = parent.PasswordChanged || parent.Password is not null,
            CreatedAt = parent.CreatedAt,
            LinkedStudents = chain.Select(l => new ParentStudentDto
            {
                Id = l.Id, StudentId = l.StudentId,
                StudentName = students.TryGetValue(l.StudentId, out var st) ? st.FullName : null,
                StudentSource = students.TryGetValue(l.StudentId, out var src) ? src.Source : StudentSource.Manual,
                IsActive = l.DataStatus == DataStatus.Active,
                StudentStatus = students.TryGetValue(l.StudentId, out var std) ? std.DataStatus : DataStatus.Deleted,
                Grade = std?.Grade,
                Gender = std?.Gender,
                ProfilePicUrl = std?.ProfilePicUrl,
                Role = l.Role, Relationship = l.Relationship,
                IsPrimaryContact = l.IsPrimaryContact,
                CanPickupStudent = l.CanPickupStudent,
                ReceiveSmsNotifications = l.ReceiveSmsNotifications,
                ReceiveEmailNotifications = l.ReceiveEmailNotifications,
                CreditToMomoEnabled = l.CreditToMomoEnabled
            }).ToList(),
            LinkedStudent = effective.Count == 0 ? null : new ParentStudentDto
            {
                Id = effective[0].Id, StudentId = effective[0].StudentId,
                StudentName = students.TryGetValue(effective[0].StudentId, out var first) ? first.FullName : null,
                StudentSource = students.TryGetValue(effective[0].StudentId, out var source) ? source.Source : StudentSource.Manual,
                IsActive = true,
                Role = effective[0].Role, Relationship = effective[0].Relationship,
                StudentStatus = students.TryGetValue(effective[0].StudentId, out var fst) ? fst.DataStatus : DataStatus.Deleted,
                Grade = fst?.Grade,
                Gender = fst?.Gender,
                ProfilePicUrl = fst?.ProfilePicUrl,
                IsPrimaryContact = effective[0].IsPrimaryContact,
                CanPickupStudent = effective[0].CanPickupStudent,
                ReceiveSmsNotifications = effective[0].ReceiveSmsNotifications,
                ReceiveEmailNotifications = effective[0].ReceiveEmailNotifications,
                CreditToMomoEnabled = effective[0].CreditToMomoEnabled
            }
        };
    }
}
