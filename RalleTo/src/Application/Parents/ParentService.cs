/*
 * Manages parent records for one school at a time. Parents are stored platform-wide, but every
 * lookup, list and edit is scoped to a school through the parent-student links to that school's
 * students. Adding an existing parent to a new school, or changing a parent's phone number, is a
 * two-step flow. First a request method stores a hashed six-digit code and queues an SMS. Then
 * CreateAsync or UpdateAsync checks the newest stored code for that parent and removes it. Both
 * flows share one code table per parent, so requesting either kind of code deletes any code still
 * pending from the other.
 */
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
using RalleTo.Application.Notifications;

namespace RalleTo.Application.Parents;

public partial class ParentService : IParentService
{
    /// <summary>
    /// Every parent SMS is sent to this number instead of the real recipient when the host runs in
    /// the Development environment.
    /// </summary>
    private const string DevelopmentTestPhoneNumber = "0200000000";
    /// <summary>
    /// The SMS texts say the code expires in 5 minutes, so changing this lifetime means changing
    /// those messages too.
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
    /// <summary>
    /// The database context is used both through tracked entities saved with SaveChangesAsync and
    /// through immediate ExecuteDeleteAsync calls. The job client queues SMS sends, and the epoch
    /// service is bumped when a parent is activated or deactivated.
    /// </summary>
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

    /// <inheritdoc />
    public async Task<ParentLinkOtpResultDto> RequestLinkOtpAsync(
        Guid schoolId, string phoneNumber, CancellationToken cancellationToken)
    {
        var phone = phoneNumber.Trim();
        var parent = await _db.Parents
            .FirstOrDefaultAsync(p => p.PhoneNumber == phone, cancellationToken);

        // Quiet no-op for an unknown number or one already linked to the school — the same
        // response either way, so the endpoint can't answer "does this number have a linked
        // child at that school?". The parent simply never gets a code.
        if (parent is null)
        {
            return new ParentLinkOtpResultDto { RequiresConfirmation = false };
        }

        // The link is counted only through students whose SchoolId matches, so links at other
        // schools leave this false.
        var alreadyLinked = await _db.ParentStudents.AnyAsync(
            l => l.ParentId == parent.Id
                 && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId),
            cancellationToken);
        if (alreadyLinked)
        {
            return new ParentLinkOtpResultDto { RequiresConfirmation = false };
        }

        // The expiry is absolute UTC time. The same value is stored on the code row and returned
        // to the caller.
        var expiresAt = DateTimeOffset.UtcNow.Add(LinkOtpLifetime);
        // ExecuteDeleteAsync runs against the database at once, outside the change tracker. It
        // removes every pending code for this parent, including phone-change codes, so the row
        // added next is the only one left to verify.
        await _db.ParentOtpRequests
            .Where(o => o.ParentId == parent.Id)
            .ExecuteDeleteAsync(cancellationToken);

        // Only the hash is persisted. The plain code exists only in this method and in the queued
        // SMS text.
        var code = SecureCodeGenerator.GenerateNumericCode(6);
        _db.ParentOtpRequests.Add(new ParentOtpRequest
        {
            ParentId = parent.Id,
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = expiresAt,
        });
        // The code row is committed before the SMS job is queued, so a code that arrives by SMS is
        // already stored when CreateAsync checks it.
        await _db.SaveChangesAsync(cancellationToken);

        // In development every parent SMS goes to the sandbox number instead — nothing reaches a
        // real inbox while building. In production it goes to the parent on file, rerouted to the
        // owning school's test number if that school is flagged as a test account.
        var recipient = _environment.IsDevelopment()
            ? DevelopmentTestPhoneNumber
            : TestAccountRedirect.ResolvePhone(_config, schoolId, parent.PhoneNumber);
        // The send runs as a background job with CancellationToken.None, so cancelling the HTTP
        // request does not cancel the SMS.
        _backgroundJobs.Enqueue<IPlatformSmsService>(sms => sms.SendAsync(
            (Guid?)schoolId,
            new List<string> { recipient },
            "A school on Renvovex wants to link a student to your parent account. If this is you, " +
            string.Format("share this code with them: {0}. It expires in 5 minutes. If you don't recognise this, ignore it.", code),
            "Parent Link OTP",
            CancellationToken.None));

        // The caller learns a code was sent only in this branch. The two earlier returns look the
        // same as each other, so callers cannot tell an unknown number from an already linked one.
        return new ParentLinkOtpResultDto { RequiresConfirmation = true, ExpiresAt = expiresAt };
    }

    // Changing a parent's phone number needs a fresh OTP sent to the new number first.
    public async Task<Result<ParentLinkOtpResultDto>> RequestPhoneChangeOtpAsync(
        Guid schoolId,
        Guid parentId,
        string newPhoneNumber,
        CancellationToken cancellationToken)
    {
        var phone = newPhoneNumber.Trim();
        // This check runs after Trim, so an input of only spaces is rejected here.
        if (string.IsNullOrWhiteSpace(phone))
        {
            return Result<ParentLinkOtpResultDto>.Failure("Phone number is required.");
        }

        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == parentId, cancellationToken);
        // The parent must already be linked to a student at this school. A parent id from another
        // school gets the same "not found" answer as an unknown id.
        var belongsToSchool = parent != null &&
            await _db.ParentStudents.AnyAsync(
                l => l.ParentId == parent.Id && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId),
                cancellationToken);
        if (parent == null || !belongsToSchool)
        {
            return Result<ParentLinkOtpResultDto>.Failure("Parent not found.");
        }

        // Keeping the same number needs no code. The caller gets RequiresConfirmation false and
        // UpdateAsync skips verification for an unchanged phone.
        if (phone == parent.PhoneNumber)
        {
            return Result<ParentLinkOtpResultDto>.Success(new ParentLinkOtpResultDto { RequiresConfirmation = false });
        }
        // The conflict check runs before any code is created, so a number held by another parent
        // never receives a code.
        var phoneConflict = await DescribePhoneConflictAsync(schoolId, parent.Id, phone, cancellationToken);
        if (phoneConflict != null)
        {
            return Result<ParentLinkOtpResultDto>.Failure(phoneConflict);
        }

        var expiresAt = DateTimeOffset.UtcNow.Add(LinkOtpLifetime);
        // This deletes every pending code for the parent, including an unused link code, so the
        // newest row is always the one just added.
        await _db.ParentOtpRequests
            .Where(o => o.ParentId == parent.Id)
            .ExecuteDeleteAsync(cancellationToken);

        var code = SecureCodeGenerator.GenerateNumericCode(6);
        _db.ParentOtpRequests.Add(new ParentOtpRequest
        {
            ParentId = parent.Id,
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = expiresAt
        });
        await _db.SaveChangesAsync(cancellationToken);

        // Unlike the link flow, the recipient is the new number being requested, so only whoever
        // holds that number can confirm the change.
        var recipient = _environment.IsDevelopment()
            ? DevelopmentTestPhoneNumber
            : TestAccountRedirect.ResolvePhone(_config, schoolId, phone);
        // The parent's name is interpolated into the text when the job is queued.
        _backgroundJobs.Enqueue<IPlatformSmsService>(sms => sms.SendAsync(
            schoolId,
            new List<string> { recipient },
            $"A school on Renvovex wants to use this number for {parent.Name}'s parent account. " +
            $"If this is you, share this code with them: {code}. It expires in 5 minutes. " +
            "If you don't recognise this, ignore it.",
            "Parent Phone Change OTP",
            CancellationToken.None));

        return Result<ParentLinkOtpResultDto>.Success(new ParentLinkOtpResultDto
        {
            RequiresConfirmation = true,
            ExpiresAt = expiresAt
        });
    }

    public async Task<Result<ParentDto>> CreateAsync(Guid schoolId, CreateParentRequest request, string actorName, CancellationToken cancellationToken)
    {
        // The inputs are trimmed before validation. A blank email or relationship becomes null
        // rather than an empty string.
        var phone = request.PhoneNumber.Trim();
        var name = request.Name.Trim();
        var email = string.IsNullOrWhiteSpace(request.Email) ? null : request.Email.Trim();
        var relationship = string.IsNullOrWhiteSpace(request.Relationship) ? null : request.Relationship.Trim();

        if (string.IsNullOrWhiteSpace(phone))
            return Result<ParentDto>.Failure("Phone number is required.");
        if (string.IsNullOrWhiteSpace(name))
            return Result<ParentDto>.Failure("Name is required.");
        // This rejects an empty list only. Duplicate ids are handled by the Distinct count below.
        if (request.StudentIds.Count == 0)
            return Result<ParentDto>.Failure("At least one student must be linked.");
        if (request.EnablePasswordLogin && email is null)
            return Result<ParentDto>.Failure("Email is required to enable password login.");

        var students = await _db.Students.Where(s => s.SchoolId == schoolId && request.StudentIds.Contains(s.Id)).ToListAsync(cancellationToken);
        // Duplicates are ignored before comparing counts. For example, ids [A, A, B] give 2
        // distinct ids; if B belongs to another school only A is loaded, and 1 ≠ 2 fails the
        // request.
        if (students.Count != request.StudentIds.Distinct().Count())
            return Result<ParentDto>.Failure("One or more students were not found.");

        // The phone lookup is platform-wide, not per school, because a phone number identifies a
        // single parent login.
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.PhoneNumber == phone, cancellationToken);
        string? generatedPassword = null;

        if (parent is null)
        {
            // Email uniqueness is checked here only when creating a new parent record.
            if (email is not null && await _db.Parents.AnyAsync(p => p.Email == email, cancellationToken))
                return Result<ParentDto>.Failure("A parent with this email already exists.");

            parent = new Parent
            {
                Name = name,
                PhoneNumber = phone,
                Email = email,
                Source = ParentSource.Admin,
                Actor = actorName,
            };

            // A password is generated only for a brand-new parent. An existing parent's login
            // settings are untouched even if EnablePasswordLogin is set.
            if (request.EnablePasswordLogin)
            {
                generatedPassword = SecureCodeGenerator.GeneratePassword(10);
                parent.PasswordHash = _passwordHasher.HashPassword(parent, generatedPassword);
                parent.IsPasswordEnabled = true;
            }

            _db.Parents.Add(parent);
        }
        else
        {
            // An existing parent already linked at this school can receive more students without a
            // code. Only a first link to this school needs the parent's confirmation.
            var alreadyLinked = await _db.ParentStudents
                .AnyAsync(l => l.ParentId == parent.Id && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId), cancellationToken);

            if (!alreadyLinked)
            {
                // The expected code comes from RequestLinkOtpAsync.
                if (string.IsNullOrWhiteSpace(request.Code))
                    return Result<ParentDto>.Failure(
                        "This phone number already belongs to a parent registered elsewhere. Request a verification code first so they can confirm linking a student here.");

                // Only the newest code row is checked. The request methods delete older rows, so
                // normally there is just one.
                var otpRequest = await _db.ParentOtpRequests
                    .Where(o => o.ParentId == parent.Id)
                    .OrderByDescending(o => o.CreatedAt)
                    .FirstOrDefaultAsync(cancellationToken);

                // Expiry, absence and a hash mismatch all give the same message. A code is
                // accepted up to and including its ExpiresAt instant.
                if (otpRequest is null || otpRequest.ExpiresAt < DateTimeOffset.UtcNow || otpRequest.CodeHash != SecureCodeGenerator.Hash(request.Code))
                    return Result<ParentDto>.Failure("Invalid or expired verification code.");

                // The removal is only tracked here. It commits in the same SaveChangesAsync as the
                // new links, so the code is consumed only if the link succeeds.
                _db.ParentOtpRequests.Remove(otpRequest);
            }

            // The name is always overwritten. The email changes only when one was supplied, so a
            // blank email keeps the stored one.
            parent.Name = name;
            if (email is not null)
                parent.Email = email;
        }

        // This loads links at every school, so students already linked are skipped and repeating
        // the same request adds nothing twice.
        var linkedStudentIds = await _db.ParentStudents
            .Where(l => l.ParentId == parent.Id)
            .Select(l => l.StudentId)
            .ToListAsync(cancellationToken);

        foreach (var student in students)
        {
            // Every new link gets the same relationship value from the request.
            if (!linkedStudentIds.Contains(student.Id))
                _db.ParentStudents.Add(new ParentStudent { ParentId = parent.Id, StudentId = student.Id, Relationship = relationship });
        }

        // A single save commits the new parent or its edits, the new links and any consumed code
        // together.
        await _db.SaveChangesAsync(cancellationToken);

        // The login email is sent only after the save succeeds and only when a password was
        // generated here. If the school row is missing, no email is sent but the create still
        // succeeds.
        if (generatedPassword is not null && email is not null)
        {
            var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
            if (school is not null)
            {
                // The login link is the school's parent-portal origin with /auth/login appended.
                var parentOrigin = await SchoolUrlBuilder.BuildParentPortalOriginAsync(school, _config, _appInfo, cancellationToken);
                var loginUrl = $"{parentOrigin}/auth/login";
                var emailHtml = SchoolEmails.ParentPasswordLoginHtml(name, school.Name, phone, generatedPassword, loginUrl);
                await _email.SendAsync(email, name, $"Your {school.Name} parent portal login", emailHtml, cancellationToken);
            }
        }

        return Result<ParentDto>.Success(await MapAsync(parent, schoolId, cancellationToken));
    }

    /// <summary>
    /// Phone numbers are unique across every school - a parent signs into the portal by phone number,
    /// so it can only ever belong to one login identity platform-wide. Gives the most specific guidance
    /// possible: if the phone belongs to a parent already linked at this school, the message names them
    /// so they can be searched for instead. Otherwise, if it belongs to a parent at a different school,
    /// they can't be named but the message still gives actionable guidance.
    /// </summary>
    private async Task<string?> DescribePhoneConflictAsync(Guid schoolId, Guid excludeParentId, string phone, CancellationToken cancellationToken)
    {
        // The parent being edited is excluded, so keeping or re-entering its own number never
        // counts as a conflict.
        var conflict = await _db.Parents.AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id != excludeParentId && p.PhoneNumber == phone, cancellationToken);

        if (conflict == null)
            return null;

        // Result one: the holder is linked at this school and can be named, since the caller can
        // already see them.
        var linkedAtThisSchool = await _db.ParentStudents
            .AnyAsync(l => l.ParentId == conflict.Id && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId), cancellationToken);

        if (linkedAtThisSchool)
            return $"This phone number already belongs to \"{conflict.Name}\" at your school - search for them instead of creating a duplicate.";

        // Results two and three: the holder is linked at some other school, or has no links at
        // all. In both cases the message never names the holder.
        var elsewhere = await _db.ParentStudents.AnyAsync(l => l.ParentId == conflict.Id, cancellationToken);

        return elsewhere
            ? "This phone number already belongs to a parent registered at a different school, so it can't be moved onto this record - phone numbers are each parent's unique portal login identity platform-wide. If this is genuinely the same parent, link them to a student here using \"Add Parent\" with this phone number instead of editing this record - that will connect the existing parent to your school automatically."
            : "This phone number is already registered to a parent record that isn't linked to any student right now. Contact support if you believe this should be freed up or merged with this parent.";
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

        // Terms with fewer than 12 digits or no "233" prefix pass through as bare digits, such as
        // "024-123" becoming "024123".
        return digitsOnly;
    }

    public async Task<PagedResult<ParentListItemDto>> GetAllAsync(
        Guid schoolId,
        int page,
        int pageSize,
        string? search,
        ParentSearchCategory? searchCategory,
        ParentSource? source,
        CancellationToken cancellationToken)
    {
        // Out-of-range input is corrected rather than rejected. Page 0 becomes 1, and page size
        // 500 becomes 100 while 0 becomes 1.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        // Only parents with at least one link to a student at this school are listed. Parents at
        // other schools, and parents with no links, never appear.
        IQueryable<Parent> query = _db.Parents.Where(p =>
            _db.ParentStudents.Any(l =>
                l.ParentId == p.Id &&
                _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId)));

        if (source.HasValue)
            query = query.Where(p => (int)p.Source == (int)source.Value);

        if (!string.IsNullOrWhiteSpace(search))
        {
            // The raw term is used for name, email and admission-number searches. Phone searches
            // use the normalized key, so "+233…" and "0…" forms match the same stored numbers.
            var pattern = SearchPattern.Contains(search);
            var phonePattern = SearchPattern.Contains(NormalizePhoneSearchTerm(search));
            // A null category becomes the enum's default value. Any category other than the first
            // three arms searches by name with case-insensitive ILIKE and backslash as the escape
            // character.
            query = searchCategory.GetValueOrDefault() switch
            {
                ParentSearchCategory.Email => query.Where(p => p.Email != null && EF.Functions.ILike(p.Email, pattern, "\\")),
                ParentSearchCategory.Phone => query.Where(p => EF.Functions.ILike(p.PhoneNumber, phonePattern, "\\")),
                ParentSearchCategory.AdmissionNumber => query.Where(p =>
                    _db.ParentStudents.Any(l =>
                        l.ParentId == p.Id &&
                        _db.Students.Any(s =>
                            s.Id == l.StudentId &&
                            s.SchoolId == schoolId &&
                            EF.Functions.ILike(s.AdmissionNumber, pattern, "\\")))),
                _ => query.Where(p => EF.Functions.ILike(p.Name, pattern, "\\")),
            };
        }

        // The total is counted on the filtered query before paging, so it reflects every match and
        // not just this page.
        var totalCount = await query.CountAsync(cancellationToken);
        // With page 3 and a page size of 20, 40 rows are skipped and up to 20 are taken, ordered
        // by name.
        var paged = query.OrderBy(p => p.Name).Skip((page - 1) * pageSize).Take(pageSize);
        var items = await paged.Select(p => new ParentListItemDto
        {
            Id = p.Id,
            Name = p.Name,
            PhoneNumber = p.PhoneNumber,
            Email = p.Email,
            IsActive = p.IsActive,
            Source = p.Source,
            Actor = p.Actor,
            StudentCount = _db.ParentStudents.Count(l =>
                l.ParentId == p.Id &&
                _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId)),
            CreatedAt = p.CreatedAt
        }).ToListAsync(cancellationToken);

        return new PagedResult<ParentListItemDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    public async Task<Result<ParentDto>> GetByIdAsync(
        Guid schoolId,
        Guid id,
        CancellationToken cancellationToken)
    {
        // The parent is read without tracking because this path only maps it.
        var parent = await _db.Parents
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);

        // A parent that exists but has no link at this school is reported exactly like a missing
        // id.
        if (parent == null || !await _db.ParentStudents.AnyAsync(
            l => l.ParentId == parent.Id && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId),
            cancellationToken))
        {
            return Result<ParentDto>.Failure("Parent not found.");
        }

        var dto = await MapAsync(parent, schoolId, cancellationToken);
        return Result<ParentDto>.Success(dto);
    }

    public async Task<Result<ParentDto>> UpdateAsync(
        Guid schoolId,
        Guid id,
        UpdateParentRequest request,
        CancellationToken cancellationToken = default)
    {
        // The parent is loaded with tracking because its fields are changed in place and saved
        // below.
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
        if (parent is null || !await _db.ParentStudents.AnyAsync(
            l => l.ParentId == parent.Id && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId),
            cancellationToken))
        {
            return Result<ParentDto>.Failure("Parent not found.");
        }

        var phone = request.PhoneNumber.Trim();
        var name = request.Name.Trim();
        var email = string.IsNullOrWhiteSpace(request.Email) ? null : request.Email.Trim();

        if (string.IsNullOrWhiteSpace(phone))
        {
            return Result<ParentDto>.Failure("Phone number is required.");
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            return Result<ParentDto>.Failure("Name is required.");
        }

        // The conflict and code checks run only when the trimmed phone differs from the stored
        // one.
        if (phone != parent.PhoneNumber)
        {
            var conflict = await DescribePhoneConflictAsync(schoolId, parent.Id, phone, cancellationToken);
            if (conflict is not null)
            {
                return Result<ParentDto>.Failure(conflict);
            }

            // Changing the phone number always needs a valid verification code.
            if (string.IsNullOrWhiteSpace(request.Code))
            {
                return Result<ParentDto>.Failure(
                    "Changing a parent's phone number needs their confirmation. Request a verification code first, then enter the code sent to the new number.");
            }

            // The newest code is expected to come from RequestPhoneChangeOtpAsync, which sent it
            // to the new number.
            var otp = await _db.ParentOtpRequests
                .Where(o => o.ParentId == parent.Id)
                .OrderByDescending(o => o.CreatedAt)
                .FirstOrDefaultAsync(cancellationToken);

            if (otp is null || otp.ExpiresAt < DateTimeOffset.UtcNow ||
                otp.CodeHash != SecureCodeGenerator.Hash(request.Code))
            {
                return Result<ParentDto>.Failure("Invalid or expired verification code.");
            }

            // The consumed code is removed in the same save as the edits, so a failed save leaves
            // it usable.
            _db.ParentOtpRequests.Remove(otp);
        }

        // Email is unique across the whole platform, excluding this parent's own record.
        if (email is not null && email != parent.Email && await _db.Parents.AnyAsync(
            p => p.Id != parent.Id && p.Email == email,
            cancellationToken))
        {
            return Result<ParentDto>.Failure(
                "A parent with this email already exists. Phone/email are unique across the whole platform, not just your school - this parent may be registered elsewhere or not linked to any student here.");
        }

        // An empty student list is rejected, so this method can never leave the parent with no
        // link at this school.
        if (request.Students.Count == 0)
        {
            return Result<ParentDto>.Failure("A parent must stay linked to at least one student at your school. Remove the parent's remaining student only by deleting the link explicitly.");
        }

        // Duplicate ids are collapsed before counting, so the found-count comparison is not thrown
        // off by repeats.
        var studentIds = request.Students.Select(s => s.StudentId).Distinct().ToList();
        var validStudentCount = await _db.Students.Where(s => s.SchoolId == schoolId && studentIds.Contains(s.Id)).ToListAsync(cancellationToken);
        if (validStudentCount.Count != studentIds.Count)
        {
            return Result<ParentDto>.Failure("One or more students were not found.");
        }

        parent.Name = name;
        parent.PhoneNumber = phone;
        // Unlike CreateAsync, a blank email here clears the stored email.
        parent.Email = email;

        // Reconcile the links at this school: drop those not requested, update relationships
        // of the kept ones and add the new ones.
        var existingLinks = await _db.ParentStudents
            .Where(l => l.ParentId == parent.Id)
            .Join(_db.Students, l => l.StudentId, s => s.Id, (l, s) => new { Link = l, Student = s })
            .Where(x => x.Student.SchoolId == schoolId)
            .Select(x => x.Link)
            .ToListAsync(cancellationToken);
        var requestedById = request.Students.ToDictionary(s => s.StudentId, s => s.Relationship);
        foreach (var link in existingLinks)
        {
            // Each loaded link is either removed, if its student is not in the request, or kept
            // with the relationship from the request.
            if (!requestedById.TryGetValue(link.StudentId, out var relationship))
            {
                _db.ParentStudents.Remove(link);
            }
            else
            {
                link.Relationship = relationship;
            }
        }

        var existingStudentIds = existingLinks.Select(l => l.StudentId).ToHashSet();
        // Requested students with no existing link at this school get a new link.
        foreach (var toAdd in request.Students.Where(s => !existingStudentIds.Contains(s.StudentId)))
        {
            _db.ParentStudents.Add(new ParentStudent { ParentId = parent.Id, StudentId = toAdd.StudentId, Relationship = toAdd.Relationship });
        }

        // One save commits the field changes, the link reconciliation and any code removal
        // together.
        await _db.SaveChangesAsync(cancellationToken);
        return Result<ParentDto>.Success(await MapAsync(parent, schoolId, cancellationToken));
    }

    public async Task<Result<ParentDto>> SetActiveAsync(Guid schoolId, Guid id, bool isActive, CancellationToken cancellationToken)
    {
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
        var belongs = parent is not null && await _db.ParentStudents
            .Where(l => l.ParentId == parent.Id)
            .AnyAsync(l => _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId), cancellationToken);
        if (parent is null || !belongs) return Result<ParentDto>.Failure("Parent not found.");

        parent.IsActive = isActive;
        await _db.SaveChangesAsync(cancellationToken);
        // The epoch is bumped only after the active flag is saved, so a failed save leaves the
        // epoch unchanged.
        await _epochs.BumpUserAsync("renvovex.portal", parent.Id);

        return Result<ParentDto>.Success(await MapAsync(parent, schoolId, cancellationToken));
    }

    private async Task<ParentDto> MapAsync(Parent parent, Guid schoolId, CancellationToken cancellationToken)
    {
        // Only this school's students are mapped, even if the parent is linked at other schools.
        var students = await _db.ParentStudents
            .Where(l => l.ParentId == parent.Id)
            .Join(
                _db.Students,
                l => l.StudentId,
                s => s.Id,
                (l, s) => new { Link = l, Student = s })
            .Where(x => x.Student.SchoolId == schoolId)
            .Select(x => new ParentLinkedStudentDto
            {
                StudentId = x.Student.Id,
                FirstName = x.Student.FirstName,
                LastName = x.Student.LastName,
                AdmissionNumber = x.Student.AdmissionNumber,
                Relationship = x.Link.Relationship,
                ImageUrl = x.Student.ImageUrl,
                ClassName = x.Student.Enrollments
                    .Where(e => e.AcademicYear.IsCurrent)
                    .Select(e => e.ClassRoom.ClassName)
                    .FirstOrDefault(),
                IsArchived = x.Student.IsArchived
            })
            .ToListAsync(cancellationToken);

        return new ParentDto
        {
            Id = parent.Id,
            Name = parent.Name,
            PhoneNumber = parent.PhoneNumber,
            Email = parent.Email,
            IsActive = parent.IsActive,
            Source = parent.Source,
            Actor = parent.Actor,
            Students = students,
            CreatedAt = parent.CreatedAt
        };
    }
}
