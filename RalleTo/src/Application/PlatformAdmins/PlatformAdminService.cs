/*
 * Manages platform console administrator accounts and their console auth sessions through
 * IApplicationDbContext. Each method that changes data loads the entity, edits it and calls
 * SaveChangesAsync before any email or notification goes out, so if sending throws, the saved
 * change stays. Both creation paths check that the email is not already taken by comparing
 * trimmed, lowercased addresses. Results come back as Result wrappers around a PlatformAdminDto
 * built by Map. Session queries all filter on one fixed scheme string, so sessions of any other
 * scheme are never listed or deleted here.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Accounts;
using RalleTo.Application.Common;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using Microsoft.Extensions.Configuration;

namespace RalleTo.Application.PlatformAdmins;

public class PlatformAdminService : IPlatformAdminService
{
    private readonly IApplicationDbContext _db;
    /// <summary>
    /// HashPassword receives the admin instance, which is why InviteAsync and CreateInternalAsync
    /// build the entity with an empty hash first and fill it in afterwards.
    /// </summary>
    private readonly IPasswordHasher<PlatformAdmin> _passwordHasher;
    private readonly IEmailSender _email;
    /// <summary>
    /// Read only for App:PlatformAppBaseUrl, with a fixed fallback base used when that key is
    /// absent.
    /// </summary>
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Used only by InviteAsync, after the new admin has been saved and mailed.
    /// </summary>
    private readonly IPlatformNotifier _notifier;

    public PlatformAdminService(IApplicationDbContext db, IPasswordHasher<PlatformAdmin> passwordHasher, IEmailSender email, IConfiguration configuration, IPlatformNotifier notifier)
    {
        _db = db;
        _passwordHasher = passwordHasher;
        _email = email;
        _configuration = configuration;
        _notifier = notifier;
    }

    /// <summary>
    /// Created admins (the first admin, made by bootstrap) are active PlatformAdmins and the owner
    /// right away. Registered ones start as inactive Members until they are activated.
    /// </summary>
    public Task<Result<PlatformAdminDto>> CreateAsync(CreatePlatformAdminRequest request, CancellationToken cancellationToken = default)
        => CreateInternalAsync(request.Email, request.Name, request.Password, PlatformAdminRole.PlatformAdmin, isActive: true, isOwner: true, cancellationToken);

    /// <summary>
    /// The account is saved inactive, with the Member role and no owner flag. IsActive stays false
    /// until ActivateAsync or ActivateAsMemberAsync sets it.
    /// </summary>
    public Task<Result<PlatformAdminDto>> RegisterAsync(RegisterPlatformAdminRequest request, CancellationToken cancellationToken = default)
        => CreateInternalAsync(request.Email, request.Name, request.Password, PlatformAdminRole.Member, isActive: false, isOwner: false, cancellationToken);

    /// <summary>
    /// Promotes to the PlatformAdmin role and activates in one save, leaving the stored Permissions
    /// untouched.
    /// </summary>
    public Task<Result<PlatformAdminDto>> ActivateAsync(Guid id, CancellationToken cancellationToken = default)
        => SetStatusAsync(id, PlatformAdminRole.PlatformAdmin, isActive: true, cancellationToken);

    /// <summary>
    /// Demotion to Member comes with deactivation, so CountAdminsAsync stops counting the account.
    /// Its permissions are kept.
    /// </summary>
    public Task<Result<PlatformAdminDto>> DeactivateAsync(Guid id, CancellationToken cancellationToken = default)
        => SetStatusAsync(id, PlatformAdminRole.Member, isActive: false, cancellationToken);

    public async Task<Result<PlatformAdminDto>> ActivateAsMemberAsync(Guid id, IReadOnlyList<string> permissions, CancellationToken cancellationToken = default)
    {
        var admin = await _db.PlatformAdmins.FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        if (admin is null)
        {
            return Result<PlatformAdminDto>.Failure("Platform admin not found.");
        }

        admin.Role = PlatformAdminRole.Member;
        admin.IsActive = true;
        // Duplicates collapse, so [a, a, b] is stored as [a, b]. The new list replaces the
        // previous one rather than merging with it.
        admin.Permissions = permissions.Distinct().ToArray();
        await _db.SaveChangesAsync(cancellationToken);
        return Result<PlatformAdminDto>.Success(Map(admin));
    }

    public async Task<Result<PlatformAdminDto>> InviteAsync(InvitePlatformAdminRequest request, string inviterName, CancellationToken cancellationToken = default)
    {
        var email = request.Email.Trim();
        if (await _db.PlatformAdmins.AnyAsync(a => a.Email.ToLower() == email.ToLower(), cancellationToken))
        {
            return Result<PlatformAdminDto>.Failure("A platform admin with this email already exists.");
        }

        var grantedPermissions = request.Permissions.Distinct().ToArray();
        // Full PlatformAdmins skip the name check because their permissions are replaced with an
        // empty array when the entity is built below.
        if (request.Role != PlatformAdminRole.PlatformAdmin)
        {
            // For example, requesting ["users.read", "typo"] fails with "Unknown permission(s):
            // typo." when only the first is listed in PlatformPermissions.All.
            var unknown = grantedPermissions.Where(p => !PlatformPermissions.All.Contains(p)).ToArray();
            if (unknown.Length > 0)
            {
                return Result<PlatformAdminDto>.Failure($"Unknown permission(s): {string.Join(", ", unknown)}.");
            }
        }

        // The generated 10-character password is hashed for storage and also placed in the
        // invitation email, and PasswordChangeRequired forces a change after first use.
        var generatedPassword = SecureCodeGenerator.GeneratePassword(10);
        var admin = new PlatformAdmin
        {
            Email = email,
            Name = request.Name.Trim(),
            PasswordHash = string.Empty,
            Role = request.Role,
            IsActive = true,
            Permissions = request.Role == PlatformAdminRole.PlatformAdmin ? Array.Empty<string>() : grantedPermissions,
            PasswordChangeRequired = true,
            TwoFactorRequired = request.RequireTwoFactor
        };
        admin.PasswordHash = _passwordHasher.HashPassword(admin, generatedPassword);
        _db.PlatformAdmins.Add(admin);
        // Saved before the email and the notification, so if either of them throws, the invited
        // admin already exists.
        await _db.SaveChangesAsync(cancellationToken);

        var loginUrl = (_configuration["App:PlatformAppBaseUrl"] ?? "https://console.platform.example") + "/auth/signin";
        var html = PlatformEmails.AdminInvitationHtml(admin.Name, email, generatedPassword, loginUrl);
        await _email.SendAsync(email, admin.Name, "Invitation to the Renvovex platform console", html, cancellationToken);

        // The event type "admin.invited" and relatedEntityId link the notification to the new
        // admin, and the title names the caller-supplied inviter.
        await _notifier.NotifyAsync(
            "admin.invited",
            $"{inviterName} invited {admin.Name}",
            $"{admin.Name} ({email}) was invited as {admin.Role}.",
            relatedEntityId: admin.Id,
            cancellationToken: cancellationToken);

        return Result<PlatformAdminDto>.Success(Map(admin));
    }

    /// <summary>
    /// Only Permissions changes here. Role and IsActive are left as they are, so a full
    /// PlatformAdmin can hold a list that InviteAsync would have cleared.
    /// </summary>
    public async Task<Result<PlatformAdminDto>> UpdatePermissionsAsync(Guid id, IReadOnlyList<string> permissions, CancellationToken cancellationToken = default)
    {
        var admin = await _db.PlatformAdmins.FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        if (admin is null)
        {
            return Result<PlatformAdminDto>.Failure("Platform admin not found.");
        }

        admin.Permissions = permissions.Distinct().ToArray();
        await _db.SaveChangesAsync(cancellationToken);
        return Result<PlatformAdminDto>.Success(Map(admin));
    }

    /// <summary>
    /// Shared by ActivateAsync and DeactivateAsync, so role and IsActive are always written
    /// together in one save.
    /// </summary>
    private async Task<Result<PlatformAdminDto>> SetStatusAsync(Guid id, PlatformAdminRole role, bool isActive, CancellationToken cancellationToken)
    {
        var admin = await _db.PlatformAdmins.FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        if (admin is null)
        {
            return Result<PlatformAdminDto>.Failure("Platform admin not found.");
        }

        admin.Role = role;
        admin.IsActive = isActive;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<PlatformAdminDto>.Success(Map(admin));
    }

    /// <summary>
    /// Permissions, PasswordChangeRequired and TwoFactorRequired are not set here, so they keep the
    /// entity's defaults.
    /// </summary>
    private async Task<Result<PlatformAdminDto>> CreateInternalAsync(string email, string name, string password, PlatformAdminRole role, bool isActive, bool isOwner, CancellationToken cancellationToken)
    {
        var normalizedEmail = email.Trim();
        if (await _db.PlatformAdmins.AnyAsync(a => a.Email.ToLower() == normalizedEmail.ToLower(), cancellationToken))
        {
            return Result<PlatformAdminDto>.Failure("A platform admin with this email already exists.");
        }

        var admin = new PlatformAdmin
        {
            Email = normalizedEmail,
            Name = name.Trim(),
            PasswordHash = string.Empty,
            Role = role,
            IsActive = isActive,
            IsOwner = isOwner
        };
        admin.PasswordHash = _passwordHasher.HashPassword(admin, password);
        _db.PlatformAdmins.Add(admin);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<PlatformAdminDto>.Success(Map(admin));
    }

    public async Task<PagedResult<PlatformAdminDto>> GetAllAsync(int page = 1, int pageSize = 20, string? search = null, CancellationToken cancellationToken = default)
    {
        // Out-of-range input is corrected rather than rejected: page 0 becomes 1, pageSize 500
        // becomes 100, and pageSize 0 becomes 1.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        IQueryable<PlatformAdmin> query = _db.PlatformAdmins;
        if (!string.IsNullOrWhiteSpace(search))
        {
            // The third ILike argument declares backslash as the escape character, so escapes
            // produced by SearchPattern.Contains are matched literally. The same pattern is tested
            // case-insensitively against both Name and Email.
            var pattern = SearchPattern.Contains(search);
            query = query.Where(a => EF.Functions.ILike(a.Name, pattern, "\\") || EF.Functions.ILike(a.Email, pattern, "\\"));
        }

        // The count runs before paging, so TotalCount covers every match. Page 3 with size 20 then
        // skips 40 rows ordered by Name.
        var totalCount = await query.CountAsync(cancellationToken);
        var items = await query.OrderBy(a => a.Name).Skip((page - 1) * pageSize).Take(pageSize).ToListAsync(cancellationToken);
        return new PagedResult<PlatformAdminDto> { Items = items.Select(Map).ToList(), Page = page, PageSize = pageSize, TotalCount = totalCount };
    }

    /// <summary>
    /// Returns the tracked entity rather than a DTO. An unknown email and a wrong password both
    /// give null, and SuccessRehashNeeded is accepted as a match without rewriting the hash.
    /// </summary>
    public async Task<PlatformAdmin?> ValidateCredentialsAsync(string email, string password, CancellationToken cancellationToken = default)
    {
        var normalized = email.Trim();
        var admin = await _db.PlatformAdmins.FirstOrDefaultAsync(a => a.Email.ToLower() == normalized.ToLower(), cancellationToken);
        if (admin is null)
        {
            return null;
        }

        var result = _passwordHasher.VerifyHashedPassword(admin, admin.PasswordHash, password);
        return result is PasswordVerificationResult.Success or PasswordVerificationResult.SuccessRehashNeeded ? admin : null;
    }

    public async Task<PlatformAdminDto?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // AsNoTracking fits here because the entity is only mapped and never saved.
        var admin = await _db.PlatformAdmins.AsNoTracking().FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        return admin is null ? null : Map(admin);
    }

    /// <summary>
    /// Only the PlatformAdmin role is counted, whatever IsActive says. Members, including
    /// deactivated admins, are not counted.
    /// </summary>
    public Task<int> CountAdminsAsync(CancellationToken cancellationToken = default)
        => _db.PlatformAdmins.CountAsync(a => a.Role == PlatformAdminRole.PlatformAdmin, cancellationToken);

    public async Task<Result> ChangePasswordAsync(Guid adminId, ChangePlatformAdminPasswordRequest request, CancellationToken cancellationToken = default)
    {
        var admin = await _db.PlatformAdmins.FirstOrDefaultAsync(a => a.Id == adminId, cancellationToken);
        if (admin is null)
        {
            return Result.Failure("Platform admin not found.");
        }

        // A wrong current password returns a failure before anything is changed or saved.
        var verification = _passwordHasher.VerifyHashedPassword(admin, admin.PasswordHash, request.CurrentPassword);
        if (verification is not (PasswordVerificationResult.Success or PasswordVerificationResult.SuccessRehashNeeded))
        {
            return Result.Failure("Current password is incorrect.");
        }

        admin.PasswordHash = _passwordHasher.HashPassword(admin, request.NewPassword);
        // Clearing the flag ends the forced change set by InviteAsync or ResetPasswordAsync.
        admin.PasswordChangeRequired = false;
        await _db.SaveChangesAsync(cancellationToken);

        // The alert is stamped with the time of sending and goes out only after the new hash is
        // saved.
        var html = PlatformEmails.PasswordChangedAlertHtml(admin.Name, DateTimeOffset.UtcNow);
        await _email.SendAsync(admin.Email, admin.Name, "Your Renvovex platform password was changed", html, cancellationToken);

        return Result.Success();
    }

    public async Task<IReadOnlyList<SessionDto>> GetSessionsAsync(Guid adminId, string? currentTokenHash, CancellationToken cancellationToken = default)
    {
        // Only unexpired console sessions are returned, newest first. The projection fetches just
        // the columns the DTO and IsCurrent need.
        var sessions = await _db.AuthSessions
            .Where(s => s.UserId == adminId && s.Scheme == "renvovex.console" && s.ExpiresAt > DateTimeOffset.UtcNow)
            .OrderByDescending(s => s.CreatedAt)
            .Select(s => new { s.Id, s.IpAddress, s.CreatedAt, s.ExpiresAt, s.TokenHash })
            .ToListAsync(cancellationToken);

        return sessions.Select(s => new SessionDto
        {
            Id = s.Id,
            IpAddress = s.IpAddress,
            CreatedAt = s.CreatedAt,
            ExpiresAt = s.ExpiresAt,
            IsCurrent = currentTokenHash is not null && s.TokenHash == currentTokenHash,
            IsImpersonation = false
        }).ToList();
    }

    public async Task<Result> RevokeSessionAsync(Guid adminId, Guid sessionId, CancellationToken cancellationToken = default)
    {
        // ExecuteDeleteAsync runs one DELETE in the database without loading entities. Because
        // UserId is part of the filter, another admin's session id matches no row, and zero rows
        // gives "Session not found."
        var deleted = await _db.AuthSessions
            .Where(s => s.Id == sessionId && s.UserId == adminId && s.Scheme == "renvovex.console")
            .ExecuteDeleteAsync(cancellationToken);
        return deleted == 0 ? Result.Failure("Session not found.") : Result.Success();
    }

    /// <summary>
    /// Returns the number of deleted rows. Unlike GetSessionsAsync there is no expiry filter, so
    /// expired console sessions are removed too.
    /// </summary>
    public async Task<int> RevokeAllSessionsAsync(Guid adminId, CancellationToken cancellationToken = default)
        => await _db.AuthSessions.Where(s => s.UserId == adminId && s.Scheme == "renvovex.console").ExecuteDeleteAsync(cancellationToken);

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var admin = await _db.PlatformAdmins.FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        if (admin is null)
        {
            return Result.Failure("Platform admin not found.");
        }

        // Only the admin row is removed here. AuthSessions are not touched by this method.
        _db.PlatformAdmins.Remove(admin);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<Result> ResetPasswordAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var admin = await _db.PlatformAdmins.FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        if (admin is null)
        {
            return Result.Failure("Platform admin not found.");
        }

        // The old password stops working once this save completes, and the new 10-character one is
        // sent in the email below.
        var generatedPassword = SecureCodeGenerator.GeneratePassword(10);
        admin.PasswordHash = _passwordHasher.HashPassword(admin, generatedPassword);
        admin.PasswordChangeRequired = true;
        await _db.SaveChangesAsync(cancellationToken);

        var loginUrl = (_configuration["App:PlatformAppBaseUrl"] ?? "https://console.platform.example") + "/auth/signin";
        var html = PlatformEmails.PasswordResetByAdminHtml(admin.Name, admin.Email, generatedPassword, loginUrl);
        await _email.SendAsync(admin.Email, admin.Name, "Your Renvovex platform password was reset", html, cancellationToken);

        return Result.Success();
    }

    /// <summary>
    /// Returns quietly when either the admin or any console session is missing, so no email is sent
    /// in those cases.
    /// </summary>
    public async Task SendLoginNotificationAsync(Guid adminId, CancellationToken cancellationToken = default)
    {
        var admin = await _db.PlatformAdmins.FirstOrDefaultAsync(a => a.Id == adminId, cancellationToken);
        if (admin is null)
        {
            return;
        }

        // Takes the most recently created console session without an expiry filter. The device, IP
        // and location in the email come from that row.
        var session = await _db.AuthSessions
            .Where(s => s.UserId == adminId && s.Scheme == "renvovex.console")
            .OrderByDescending(s => s.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        if (session is null)
        {
            return;
        }

        var device = DeviceDescription.Describe(session.Client, session.DeviceName, session.UserAgent);
        var baseUrl = (_configuration["App:PlatformAppBaseUrl"] ?? "https://console.platform.example").TrimEnd('/');
        var changePasswordUrl = baseUrl + "/auth/change-password";
        var accountUrl = baseUrl + "/account";

        // A null IP is shown as "Unknown". The time shown is when the email is built, not
        // session.CreatedAt.
        var html = PlatformEmails.LoginNotificationHtml(
            admin.Name,
            session.IpAddress ?? "Unknown",
            DateTimeOffset.UtcNow,
            device,
            session.Location,
            changePasswordUrl,
            accountUrl);

        await _email.SendAsync(admin.Email, admin.Name, "New sign-in to your Renvovex account", html, cancellationToken);
    }

    /// <summary>
    /// Role becomes the enum member's name string, and Permissions is copied into a new List so the
    /// DTO does not share the entity's array.
    /// </summary>
    private static PlatformAdminDto Map(PlatformAdmin a) => new()
    {
        Id = a.Id,
        Email = a.Email,
        Name = a.Name,
        Role = a.Role.ToString(),
        IsActive = a.IsActive,
        IsOwner = a.IsOwner,
        Permissions = a.Permissions.ToList(),
        PasswordChangeRequired = a.PasswordChangeRequired
    };
}
