/*
 * Manages the user accounts of a single school: paged search, lookup, linking to staff records,
 * activation, role and permission changes, admin creation, invitations and admin password resets,
 * and deletion. Every public method is scoped by schoolId, either through FindInSchoolAsync or an
 * explicit SchoolId filter. Not-found and duplicate cases come back as Result failures with a
 * message rather than exceptions, and results are turned into SchoolUserDto by Map. When a change
 * affects access, the entity change is saved first, then the user's epoch on the "renvovex.desk"
 * scheme is bumped. Invitations and resets email the plain generated password, and invitations
 * also text it when a phone number exists, but only if the school row is found.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;
using RalleTo.Application.Notifications;
using RalleTo.Application.TwoFactor;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Accounts;

/// <inheritdoc cref="ISchoolUserService" />
public class SchoolUserService : ISchoolUserService
{
    private readonly IApplicationDbContext _db;
    private readonly IPasswordHasher<SchoolUser> _passwordHasher;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _platformSms;
    /// <summary>
    /// Read only for the "App:SchoolAppBaseUrl" key, which is used to build the login link in
    /// invitation and reset messages.
    /// </summary>
    private readonly Microsoft.Extensions.Configuration.IConfiguration _config;
    /// <summary>
    /// Bumped per user on the "renvovex.desk" scheme after changes to activation, permissions,
    /// password or deletion.
    /// </summary>
    private readonly IAuthEpochService _epochs;
    /// <summary>
    /// Stores and reads the desk credential's Enabled and Required two-factor flags for a user id.
    /// </summary>
    private readonly ITwoFactorService _twoFactor;

    public SchoolUserService(
        IApplicationDbContext db,
        IPasswordHasher<SchoolUser> passwordHasher,
        IEmailSender email,
        IPlatformSmsService platformSms,
        Microsoft.Extensions.Configuration.IConfiguration config,
        IAuthEpochService epochs,
        ITwoFactorService twoFactor)
    {
        _db = db;
        _passwordHasher = passwordHasher;
        _email = email;
        _platformSms = platformSms;
        _config = config;
        _epochs = epochs;
        _twoFactor = twoFactor;
    }

    /// <summary>
    /// Counts the whole filtered set, then loads one ordered page. It then runs three batched
    /// lookups keyed by the ids on that page (last desk session, two-factor flags, staff names) and
    /// merges them in Map.
    /// </summary>
    public async Task<PagedResult<SchoolUserDto>> GetAllAsync(
        Guid schoolId, int page = 1, int pageSize = 20,
        UserSearchCategory? searchCategory = null, string? searchTerm = null,
        SchoolUserRole? role = null, bool? isActive = null,
        CancellationToken cancellationToken = default)
    {
        // Page numbers below 1 become 1, and page size is held to 1..100. For example, page 0 with
        // size 500 becomes page 1 with size 100.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        // The school filter comes first, so every later filter only narrows within that school.
        IQueryable<SchoolUser> query = _db.SchoolUsers.Where(u => u.SchoolId == schoolId);
        // Search applies only when both a category and a non-blank term are given. An unrecognised
        // category leaves the query unchanged.
        if (searchCategory.HasValue && !string.IsNullOrWhiteSpace(searchTerm))
        {
            // The pattern is matched case-insensitively through PostgreSQL ILIKE, with backslash
            // as the escape character. Phone search also excludes users with no phone number.
            var pattern = SearchPattern.Contains(searchTerm);
            query = searchCategory switch
            {
                UserSearchCategory.Name => query.Where(u => EF.Functions.ILike(u.Name, pattern, "\\")),
                UserSearchCategory.Email => query.Where(u => EF.Functions.ILike(u.Email, pattern, "\\")),
                UserSearchCategory.PhoneNumber => query.Where(u => u.PhoneNumber != null && EF.Functions.ILike(u.PhoneNumber, pattern, "\\")),
                _ => query
            };
        }
        // Role and active filters combine with the search by AND.
        if (role.HasValue) query = query.Where(u => u.Role == role.Value);
        if (isActive.HasValue) query = query.Where(u => u.IsActive == isActive.Value);

        // The count runs before Skip/Take, so TotalCount covers all matches, not just this page.
        var total = await query.CountAsync(cancellationToken);
        // Ordering by name gives Skip/Take a fixed sequence. Page 3 with size 20 skips 40 rows. No
        // tracking is needed because these entities are only read.
        var users = await query
            .OrderBy(u => u.Name)
            .AsNoTracking()
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        // An empty page gives an empty id list, so the lookups below return empty dictionaries.
        var userIds = users.Select(u => u.Id).ToList();
        // Last login = most recent desk session. One grouped query, no N+1.
        var lastLogins = await _db.AuthSessions
            .Where(s => userIds.Contains(s.UserId) && s.Scheme == "renvovex.desk")
            .GroupBy(s => s.UserId)
            .Select(g => new { UserId = g.Key, LastLogin = g.Max(s => s.CreatedAt) })
            .ToDictionaryAsync(x => x.UserId, x => (DateTimeOffset?)x.LastLogin, cancellationToken);

        // Desk 2FA state for the cards' lock badge (enabled / required override).
        var twoFactor = await _db.TwoFactorCredentials
            .Where(c => c.Scheme == "renvovex.desk" && userIds.Contains(c.OwnerId))
            .ToDictionaryAsync(c => c.OwnerId, c => (c.Enabled, c.Required), cancellationToken);

        // Names of the linked staff members.
        var staffIds = users.Where(u => u.StaffId.HasValue).Select(u => u.StaffId!.Value).ToList();
        // The name is built as FirstName, a space, then LastName. Staff ids with no matching row
        // simply get no entry.
        var staffNames = await _db.Staff
            .Where(s => staffIds.Contains(s.Id))
            .ToDictionaryAsync(s => s.Id, s => s.FirstName + " " + s.LastName, cancellationToken);

        // Users without a session row get a null last login, and users without a credential row
        // get (false, false) for two-factor. A missing staff row gives a null staff name.
        return new PagedResult<SchoolUserDto>
        {
            Items = users.Select(u => Map(u, lastLogins.GetValueOrDefault(u.Id), twoFactor.GetValueOrDefault(u.Id),
                u.StaffId is not null ? staffNames.GetValueOrDefault(u.StaffId.Value) : null)).ToList(),
            Page = page, PageSize = pageSize, TotalCount = total
        };
    }

    /// <summary>
    /// The single-user form of GetAllAsync. Here the two-factor state comes from ITwoFactorService
    /// instead of the credentials table, and the staff name is queried only when the account is
    /// linked.
    /// </summary>
    public async Task<Result<SchoolUserDto>> GetByIdAsync(Guid schoolId, Guid userId, CancellationToken cancellationToken = default)
    {
        var user = await FindInSchoolAsync(schoolId, userId, cancellationToken);
        if (user is null) return Result<SchoolUserDto>.Failure("User not found.");

        // Picks the CreatedAt of the newest desk session, or null if the user has none.
        var lastLogin = await _db.AuthSessions
            .Where(s => s.UserId == userId && s.Scheme == "renvovex.desk")
            .OrderByDescending(s => s.CreatedAt)
            .Select(s => (DateTimeOffset?)s.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        var status = await _twoFactor.GetStatusAsync("renvovex.desk", userId, cancellationToken);
        var staffName = user.StaffId is not null
            ? await _db.Staff.Where(s => s.Id == user.StaffId.Value)
                .Select(s => s.FirstName + " " + s.LastName).FirstOrDefaultAsync(cancellationToken)
            : null;
        return Result<SchoolUserDto>.Success(Map(user, lastLogin, (status.Enabled, status.Required), staffName));
    }

    /// <summary>
    /// A null StaffId clears the link. Otherwise the staff member must exist in the same school and
    /// must not already be linked to another account.
    /// </summary>
    public async Task<Result<SchoolUserDto>> LinkStaffAsync(Guid schoolId, Guid userId, LinkStaffRequest request, CancellationToken cancellationToken = default)
    {
        var user = await FindInSchoolAsync(schoolId, userId, cancellationToken);
        if (user is null) return Result<SchoolUserDto>.Failure("User not found.");

        // No staff id unlinks the account from its staff member.
        if (request.StaffId is null)
        {
            user.StaffId = null;
            user.UpdatedAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
            // The returned DTO carries no last login and default (false, false) two-factor flags,
            // because neither is loaded here. The same holds for the return after linking.
            return Result<SchoolUserDto>.Success(Map(user, null));
        }

        // Matching on SchoolId as well means a staff member of another school is reported as not
        // found.
        var staff = await _db.Staff.FirstOrDefaultAsync(s => s.Id == request.StaffId && s.SchoolId == schoolId, cancellationToken);
        if (staff is null) return Result<SchoolUserDto>.Failure("Staff member not found.");

        // Excluding this user lets relinking to the staff member it already has succeed. Any other
        // account holding that StaffId blocks the link.
        var taken = await _db.SchoolUsers.AnyAsync(u => u.StaffId == request.StaffId && u.Id != userId, cancellationToken);
        if (taken) return Result<SchoolUserDto>.Failure("This staff member is already linked to a different user account.");

        user.StaffId = request.StaffId;
        user.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<SchoolUserDto>.Success(Map(user, null, staffName: staff.FirstName + " " + staff.LastName));
    }

    /// <summary>
    /// Only IsActive changes. The returned DTO has no last login and default two-factor flags.
    /// </summary>
    public async Task<Result<SchoolUserDto>> SetActiveAsync(Guid schoolId, Guid userId, bool isActive, CancellationToken cancellationToken = default)
    {
        var user = await FindInSchoolAsync(schoolId, userId, cancellationToken);
        if (user is null) return Result<SchoolUserDto>.Failure("User not found.");

        user.IsActive = isActive;
        // The flag is persisted before the epoch bump that follows.
        await _db.SaveChangesAsync(cancellationToken);
        await _epochs.BumpUserAsync("renvovex.desk", user.Id); // inactive → live sessions rejected
        return Result<SchoolUserDto>.Success(Map(user, null));
    }

    public async Task<Result<SchoolUserDto>> SetPermissionsAsync(Guid schoolId, Guid userId, SetUserPermissionsRequest request, CancellationToken cancellationToken = default)
    {
        // Reject anything not in the canonical catalogue — never store junk the client invented.
        var desired = request.Permissions.Distinct().ToArray();
        // Unlike ValidatePermissions, this check runs for every requested role, including
        // SchoolAdmin. It runs before the user is loaded, so unknown names fail even for a missing
        // user.
        var unknown = desired.Where(p => !Permissions.All.Contains(p)).ToArray();
        if (unknown.Length > 0)
            return Result<SchoolUserDto>.Failure($"Unknown permission(s): {string.Join(", ", unknown)}.");

        var user = await FindInSchoolAsync(schoolId, userId, cancellationToken);
        if (user is null) return Result<SchoolUserDto>.Failure("User not found.");

        user.Role = request.Role;
        // SchoolAdmin accounts store an empty list. Other roles store the de-duplicated request,
        // so ["students.edit", "students.edit"] is stored as one entry.
        user.Permissions = request.Role == SchoolUserRole.SchoolAdmin ? Array.Empty<string>() : desired;
        user.PermissionsUpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        // Replace the admin-set 2FA flag on the user's desk credential (required or not).
        await _twoFactor.SetRequiredAsync("renvovex.desk", user.Id, request.RequireTwoFactor, cancellationToken);

        // ALL the user's live sessions pick up the new role/permissions on their
        // next request — no re-login, and no new/changed login code.
        await _epochs.BumpUserAsync("renvovex.desk", user.Id);
        // The two-factor status is read back after SetRequiredAsync, so the DTO shows the stored
        // flags.
        var status = await _twoFactor.GetStatusAsync("renvovex.desk", user.Id, cancellationToken);
        return Result<SchoolUserDto>.Success(Map(user, null, (status.Enabled, status.Required)));
    }

    /// <summary>
    /// Creates an active SchoolAdmin, already marked Accepted, with the caller's password. No
    /// password change is forced, no two-factor flag is set and no message is sent.
    /// </summary>
    public async Task<Result<SchoolUserDto>> CreateSchoolAdminAsync(Guid schoolId, CreateSchoolAdminRequest request, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.AnyAsync(s => s.Id == schoolId, cancellationToken);
        if (!school) return Result<SchoolUserDto>.Failure("School not found.");

        var email = request.Email.Trim();
        var existing = await _db.SchoolUsers.AnyAsync(u => u.SchoolId == schoolId && u.Email.ToLower() == email.ToLower(), cancellationToken);
        if (existing) return Result<SchoolUserDto>.Failure("A user with this email already exists at this school.");

        var user = new SchoolUser
        {
            SchoolId = schoolId,
            Email = email,
            Name = request.Name.Trim(),
            PhoneNumber = string.IsNullOrWhiteSpace(request.PhoneNumber) ? null : request.PhoneNumber.Trim(),
            PasswordHash = string.Empty, // replaced below
            Role = SchoolUserRole.SchoolAdmin,
            IsActive = true,
            InvitationStatus = InvitationStatus.Accepted
        };
        // The hasher takes the user instance, so hashing happens after the object exists.
        user.PasswordHash = _passwordHasher.HashPassword(user, request.Password);
        _db.SchoolUsers.Add(user);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<SchoolUserDto>.Success(Map(user, null));
    }

    /// <summary>
    /// Checks run in this order: staff exists in the school, the staff email is unused in the
    /// school, the staff member is unlinked, and permissions are valid. The first failure is
    /// returned.
    /// </summary>
    public async Task<Result<SchoolUserDto>> InviteStaffAsUserAsync(Guid schoolId, Guid staffId, InviteStaffAsUserRequest request, CancellationToken cancellationToken = default)
    {
        var staff = await _db.Staff.FirstOrDefaultAsync(s => s.Id == staffId && s.SchoolId == schoolId, cancellationToken);
        if (staff is null) return Result<SchoolUserDto>.Failure("Staff member not found.");
        var email = staff.Email.Trim();

        var existing = await _db.SchoolUsers.AnyAsync(u => u.SchoolId == schoolId && u.Email.ToLower() == email.ToLower(), cancellationToken);
        if (existing) return Result<SchoolUserDto>.Failure("A user account with this email already exists at this school.");

        // This lookup checks all accounts for the StaffId, not only this school's.
        var taken = await _db.SchoolUsers.AnyAsync(u => u.StaffId == staffId, cancellationToken);
        if (taken) return Result<SchoolUserDto>.Failure("This staff member is already linked to a different user account.");

        var validatePermissionError = ValidatePermissions(request.Role, request.Permissions);
        if (validatePermissionError is not null) return Result<SchoolUserDto>.Failure(validatePermissionError);

        // A 10-character generated password is hashed for storage. The plain value is kept only to
        // put into the invitation email and SMS.
        var password = SecureCodeGenerator.GeneratePassword(10);
        var user = new SchoolUser
        {
            SchoolId = schoolId,
            Email = email,
            Name = staff.FirstName + " " + staff.LastName,
            PhoneNumber = staff.PhoneNumber,
            PasswordHash = string.Empty,
            Role = request.Role,
            IsActive = true,
            InvitationStatus = InvitationStatus.Pending,
            PasswordChangeRequired = true,
            Permissions = request.Role == SchoolUserRole.SchoolAdmin ? Array.Empty<string>() : request.Permissions.Distinct().ToArray(),
            // Linked to the chosen staff member — their name, email
            // and phone carry over above.
            StaffId = staff.Id
        };
        user.PasswordHash = _passwordHasher.HashPassword(user, password);
        _db.SchoolUsers.Add(user);

        // The school is read before the single SaveChangesAsync that inserts the user.
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        await _db.SaveChangesAsync(cancellationToken);
        // The two-factor requirement is written only after the user row has been saved.
        await _twoFactor.SetRequiredAsync("renvovex.desk", user.Id, request.RequireTwoFactor, cancellationToken);

        // If the school row is missing, the user is still created and success is returned, but no
        // email or SMS goes out.
        if (school is not null)
        {
            // A base URL ending in '/' does not give a double slash before "auth/login".
            var baseUrl = _config["App:SchoolAppBaseUrl"] ?? "https://desk.schoolportal.example";
            var loginUrl = baseUrl.TrimEnd('/') + "/auth/login";
            var html = SchoolEmails.UserInvitationHtml(user.Name, school.Name, email, password, loginUrl);

            // Email always goes first. SMS follows only when the phone copied from the staff
            // record is not blank.
            await _email.SendAsync(email, user.Name, $"Invitation to {school.Name}", html, cancellationToken);

            if (!string.IsNullOrWhiteSpace(user.PhoneNumber))
            {
                var smsBody = $"{school.Name} invited you as {user.Name}. Login: {email} / Password: {password} at {loginUrl}";
                await _platformSms.SendAsync(schoolId, new List<string> { user.PhoneNumber }, smsBody, "User Invitation", cancellationToken);
            }
        }

        // Reports two-factor enabled as false and required as requested, without reading back the
        // stored status.
        return Result<SchoolUserDto>.Success(Map(user, null, (false, request.RequireTwoFactor), $"{staff.FirstName} {staff.LastName}"));
    }

    /// <summary>
    /// Same flow as InviteStaffAsUserAsync, but with no staff link. Name and phone come from the
    /// request, and a blank phone is stored as null.
    /// </summary>
    public async Task<Result<SchoolUserDto>> InviteUserAsync(Guid schoolId, InviteUserRequest request, CancellationToken cancellationToken = default)
    {
        var email = request.Email.Trim();
        var existing = await _db.SchoolUsers.AnyAsync(u => u.SchoolId == schoolId && u.Email.ToLower() == email.ToLower(), cancellationToken);
        if (existing) return Result<SchoolUserDto>.Failure("A user account with this email already exists at this school.");

        var validatePermissionError = ValidatePermissions(request.Role, request.Permissions);
        if (validatePermissionError is not null) return Result<SchoolUserDto>.Failure(validatePermissionError);

        var password = SecureCodeGenerator.GeneratePassword(10);
        var user = new SchoolUser
        {
            SchoolId = schoolId,
            Email = email,
            Name = request.Name.Trim(),
            PhoneNumber = string.IsNullOrWhiteSpace(request.PhoneNumber) ? null : request.PhoneNumber.Trim(),
            PasswordHash = string.Empty,
            Role = request.Role,
            IsActive = true,
            InvitationStatus = InvitationStatus.Pending,
            PasswordChangeRequired = true,
            Permissions = request.Role == SchoolUserRole.SchoolAdmin ? Array.Empty<string>() : request.Permissions.Distinct().ToArray()
        };
        user.PasswordHash = _passwordHasher.HashPassword(user, password);
        _db.SchoolUsers.Add(user);

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        await _db.SaveChangesAsync(cancellationToken);
        await _twoFactor.SetRequiredAsync("renvovex.desk", user.Id, request.RequireTwoFactor, cancellationToken);

        if (school is not null)
        {
            var baseUrl = _config["App:SchoolAppBaseUrl"] ?? "https://desk.schoolportal.example";
            var loginUrl = baseUrl.TrimEnd('/') + "/auth/login";
            var html = SchoolEmails.UserInvitationHtml(user.Name, school.Name, email, password, loginUrl);

            await _email.SendAsync(email, user.Name, $"Invitation to {school.Name}", html, cancellationToken);

            if (!string.IsNullOrWhiteSpace(user.PhoneNumber))
            {
                var smsBody = $"{school.Name} invited you as {user.Name}. Login: {email} / Password: {password} at {loginUrl}";
                await _platformSms.SendAsync(schoolId, new List<string> { user.PhoneNumber }, smsBody, "User Invitation", cancellationToken);
            }
        }

        // As in the staff invite, the two-factor flags are not read back from storage.
        return Result<SchoolUserDto>.Success(Map(user, null, (false, request.RequireTwoFactor)));
    }

    /// <summary>
    /// Order matters here. The new hash is saved first, then the user's desk sessions are deleted
    /// and the epoch is bumped, and only then is the new password emailed.
    /// </summary>
    public async Task<Result<SchoolUserDto>> ResetUserPasswordAsync(Guid schoolId, Guid userId, CancellationToken cancellationToken = default)
    {
        var user = await FindInSchoolAsync(schoolId, userId, cancellationToken);
        if (user is null) return Result<SchoolUserDto>.Failure("User not found.");

        // A new 10-character password replaces the old hash, and the user must change it at next
        // login.
        var password = SecureCodeGenerator.GeneratePassword(10);
        user.PasswordHash = _passwordHasher.HashPassword(user, password);
        user.PasswordChangeRequired = true;
        await _db.SaveChangesAsync(cancellationToken);

        // A reset revokes access everywhere: wipe their desk sessions and bump
        // the user's epoch.
        await _db.AuthSessions.Where(s => s.UserId == user.Id && s.Scheme == "renvovex.desk").ExecuteDeleteAsync(cancellationToken);
        await _epochs.BumpUserAsync("renvovex.desk", user.Id);

        // The reset email is sent only when the school exists. No SMS is sent on a reset.
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is not null)
        {
            var baseUrl = _config["App:SchoolAppBaseUrl"] ?? "https://desk.schoolportal.example";
            var loginUrl = baseUrl.TrimEnd('/') + "/auth/login";
            var html = SchoolEmails.PasswordResetByAdminHtml(user.Name, school.Name, user.Email, password, loginUrl);
            await _email.SendAsync(user.Email, user.Name, "Your Renvovex password was reset", html, cancellationToken);
        }

        return Result<SchoolUserDto>.Success(Map(user, null));
    }

    /// <summary>
    /// Sessions for the user id are deleted across every scheme, then the account row is removed
    /// and saved, and last the desk epoch is bumped.
    /// </summary>
    public async Task<Result> DeleteAsync(Guid schoolId, Guid userId, CancellationToken cancellationToken = default)
    {
        var user = await FindInSchoolAsync(schoolId, userId, cancellationToken);
        if (user is null) return Result.Failure("User not found.");

        // ExecuteDeleteAsync runs against the database at once, separately from the later
        // SaveChangesAsync.
        await _db.AuthSessions.Where(s => s.UserId == userId).ExecuteDeleteAsync(cancellationToken);
        _db.SchoolUsers.Remove(user);
        await _db.SaveChangesAsync(cancellationToken);
        await _epochs.BumpUserAsync("renvovex.desk", userId);
        return Result.Success();
    }

    /// <summary>
    /// Returns an error message listing the unknown names, or null when the set is acceptable. The
    /// SchoolAdmin role skips the check, because admins store no permissions.
    /// </summary>
    private static string? ValidatePermissions(SchoolUserRole role, string[] permissions)
    {
        if (role != SchoolUserRole.SchoolAdmin)
        {
            // Each name is checked once against the Permissions.All catalogue. ["x.y", "x.y"],
            // when not in the catalogue, is reported as "Unknown permission(s): x.y."
            var unknown = permissions.Distinct().Where(p => !Permissions.All.Contains(p)).ToArray();
            if (unknown.Length > 0)
                return $"Unknown permission(s): {string.Join(", ", unknown)}.";
        }
        return null;
    }

    /// <summary>
    /// Both the id and the school must match, so a user of another school reads as not found. The
    /// returned entity is tracked, so the callers' changes are saved by SaveChangesAsync.
    /// </summary>
    private async Task<SchoolUser?> FindInSchoolAsync(Guid schoolId, Guid userId, CancellationToken cancellationToken)
        => await _db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == userId && u.SchoolId == schoolId, cancellationToken);

    /// <summary>
    /// Roles always holds exactly one entry. PermissionCount is the length of the stored array.
    /// Callers that omit the optional arguments get (false, false) two-factor flags and a null
    /// staff name.
    /// </summary>
    private static SchoolUserDto Map(SchoolUser user, DateTimeOffset? lastLogin,
        (bool Enabled, bool Required) twoFactor = default, string? staffName = null) => new()
    {
        Id = user.Id,
        Email = user.Email,
        Name = user.Name,
        PhoneNumber = user.PhoneNumber,
        IsActive = user.IsActive,
        InvitationStatus = user.InvitationStatus.ToString(),
        Roles = new[] { user.Role.ToString() },
        Permissions = GroupPermissions(user.Permissions),
        PermissionCount = user.Permissions.Length,
        PermissionsUpdatedAt = user.PermissionsUpdatedAt,
        LastLogin = lastLogin,
        CreatedAt = user.CreatedAt,
        TwoFactorEnabled = twoFactor.Enabled,
        TwoFactorRequired = twoFactor.Required,
        StaffId = user.StaffId,
        StaffName = staffName,
    };

    // "students.edit" → { "students": ["students.edit"] }: permissions grouped
    // by the part before the first dot.
    private static Dictionary<string, IReadOnlyList<string>> GroupPermissions(string[] permissions) =>
        permissions
            .GroupBy(p => p.Contains('.') ? p[..p.IndexOf('.')] : p)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<string>)g.OrderBy(p => p).ToList());
}
