/*
 * Keeps the store of push devices that can receive notifications. It registers or revives a device
 * by its FcmToken for a school user or a parent, switches devices off singly, by token, per user
 * or in bulk, and collects the FcmToken strings of active devices for different audiences. Each
 * public method is a thin wrapper that passes an owner assignment or an owner filter to a shared
 * private routine. Registration and single-device deactivation load a tracked entity and call
 * SaveChangesAsync, while the token-based and bulk paths send a set-based update straight to the
 * database. The validator at the end checks the shape of a registration request.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.PushNotifications;

public class PushDeviceService : IPushDeviceService
{
    /// <summary>
    /// Every read and write in the class goes through this context.
    /// </summary>
    private readonly IApplicationDbContext _db;

    public PushDeviceService(IApplicationDbContext db) => _db = db;

    /// <summary>
    /// The lambda sets SchoolUserId only after UpsertAsync has cleared all owner columns.
    /// </summary>
    public Task<PushDeviceDto> RegisterForSchoolUserAsync(Guid schoolUserId, RegisterPushDeviceRequest request, CancellationToken cancellationToken = default) =>
        UpsertAsync(request, cancellationToken, device => device.SchoolUserId = schoolUserId);

    public Task<PushDeviceDto> RegisterForParentAsync(Guid parentId, RegisterPushDeviceRequest request, CancellationToken cancellationToken = default) =>
        UpsertAsync(request, cancellationToken, device => device.ParentId = parentId);

    /// <summary>
    /// Shared register path for both principals. A device found by its token is
    /// re-activated and re-pointed at the calling principal.
    /// </summary>
    private async Task<PushDeviceDto> UpsertAsync(RegisterPushDeviceRequest request, CancellationToken cancellationToken, Action<PushDevice> assignOwner)
    {
        // The lookup matches the token alone, not the owner, so a token already stored under
        // another principal is taken over instead of being duplicated. For example, token T held
        // by parent P and then registered by school user S ends with ParentId null and
        // SchoolUserId S.
        PushDevice? device = await _db.PushDevices
            .FirstOrDefaultAsync(d => d.FcmToken == request.FcmToken, cancellationToken);

        if (device is null)
        {
            // A new row carries only the token at this point; the owner, platform and timestamps
            // are filled in by the shared steps below.
            device = new PushDevice { FcmToken = request.FcmToken };
            _db.PushDevices.Add(device);
        }

        // Re-points the device at exactly one owner (clears whichever was set).
        device.SchoolUserId = null;
        device.ParentId = null;
        device.PlatformAdminId = null;
        // This must run after the clearing above, or the new owner would be wiped.
        assignOwner(device);

        device.Platform = request.Platform;
        device.DeviceLabel = request.DeviceLabel;
        device.LastSeenAt = DateTimeOffset.UtcNow;
        // Registering again revives a device that any deactivate path had switched off.
        device.IsActive = true;
        device.UpdatedAt = DateTimeOffset.UtcNow;

        // One save covers both the insert of a new device and the changes to an existing one.
        await _db.SaveChangesAsync(cancellationToken);
        return ToDto(device);
    }

    /// <summary>
    /// The device id and the owner are matched together, so a device that belongs to someone else
    /// gives the same failure as a missing one.
    /// </summary>
    public Task<Result> DeactivateForSchoolUserAsync(Guid schoolUserId, Guid deviceId, CancellationToken cancellationToken = default) =>
        DeactivateAsync(d => d.Id == deviceId && d.SchoolUserId == schoolUserId, cancellationToken);

    public Task<Result> DeactivateForParentAsync(Guid parentId, Guid deviceId, CancellationToken cancellationToken = default) =>
        DeactivateAsync(d => d.Id == deviceId && d.ParentId == parentId, cancellationToken);

    private async Task<Result> DeactivateAsync(System.Linq.Expressions.Expression<Func<PushDevice, bool>> predicate, CancellationToken cancellationToken)
    {
        PushDevice? device = await _db.PushDevices.FirstOrDefaultAsync(predicate, cancellationToken);
        if (device is null)
            return Result.Failure("Device not found.");

        // The deactivation is soft: the row stays, and registering the same token again revives
        // it.
        device.IsActive = false;
        device.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public Task DeactivateByTokenForSchoolUserAsync(Guid schoolUserId, string fcmToken, CancellationToken cancellationToken = default) =>
        DeactivateByTokenAsync(d => d.SchoolUserId == schoolUserId, fcmToken, cancellationToken);

    public Task DeactivateByTokenForParentAsync(Guid parentId, string fcmToken, CancellationToken cancellationToken = default) =>
        DeactivateByTokenAsync(d => d.ParentId == parentId, fcmToken, cancellationToken);

    private async Task DeactivateByTokenAsync(System.Linq.Expressions.Expression<Func<PushDevice, bool>> ownerPredicate, string fcmToken, CancellationToken cancellationToken)
    {
        // Best-effort and idempotent.
        if (string.IsNullOrWhiteSpace(fcmToken))
            return;

        // This runs as a single UPDATE through ExecuteUpdateAsync, without loading entities or
        // calling SaveChangesAsync, and only IsActive changes. Zero matching rows is not an error.
        await _db.PushDevices
            .Where(ownerPredicate)
            .Where(d => d.FcmToken == fcmToken)
            .ExecuteUpdateAsync(setters => setters.SetProperty(d => d.IsActive, false), cancellationToken);
    }

    /// <summary>
    /// Every device of this school user is switched off in one set-based update. A user with no
    /// devices leaves nothing changed.
    /// </summary>
    public async Task DeactivateAllForSchoolUserAsync(Guid schoolUserId, CancellationToken cancellationToken = default) =>
        await _db.PushDevices
            .Where(d => d.SchoolUserId == schoolUserId)
            .ExecuteUpdateAsync(setters => setters.SetProperty(d => d.IsActive, false), cancellationToken);

    public async Task<IReadOnlyList<string>> GetActiveTokensForSchoolAsync(Guid schoolId, string permission, CancellationToken cancellationToken = default)
    {
        // Everyone granted the permission at this school who has at least
        // one active device. A school admin holds every permission.
        IQueryable<Guid> userIds = _db.SchoolUsers
            .Where(su => su.SchoolId == schoolId && su.IsActive
                         && (su.Role == SchoolUserRole.SchoolAdmin || su.Permissions.Contains(permission)))
            .Select(su => su.Id);

        // userIds is not run on its own: EF folds it into this query as a subquery, so one round
        // trip returns the tokens. Users at other schools or marked inactive drop out even if
        // their devices are active, and a user with three active devices adds three tokens.
        return await _db.PushDevices
            .Where(d => d.IsActive && d.SchoolUserId != null && userIds.Contains(d.SchoolUserId.Value))
            .Select(d => d.FcmToken)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// There is no role or permission check here. The method returns every active device token of
    /// this one user, or an empty list if there are none.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetActiveTokensForSchoolUserAsync(Guid schoolUserId, CancellationToken cancellationToken = default) =>
        await _db.PushDevices
            .Where(d => d.IsActive && d.SchoolUserId == schoolUserId)
            .Select(d => d.FcmToken)
            .ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<string>> GetActiveTokensForAllSchoolsAsync(string? permission = null, CancellationToken cancellationToken = default)
    {
        // Every active school user across all schools — optionally
        // restricted to those granted a specific permission.
        IQueryable<SchoolUser> users = _db.SchoolUsers.Where(su => su.IsActive);
        // A null or blank permission means no filter, so every active school user across all
        // schools is included. A school admin holds every permission.
        if (!string.IsNullOrWhiteSpace(permission))
            users = users.Where(su => su.Role == SchoolUserRole.SchoolAdmin || su.Permissions.Contains(permission));

        // Distinct drops repeated ids. The result is still a query that has not run, and it
        // becomes part of the device query below.
        IQueryable<Guid> userIds = users.Select(su => su.Id).Distinct();

        return await _db.PushDevices
            .Where(d => d.IsActive && d.SchoolUserId != null && userIds.Contains(d.SchoolUserId.Value))
            .Select(d => d.FcmToken)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<string>> GetActiveTokensForParentsOfStudentsAsync(IEnumerable<Guid> studentIds, CancellationToken cancellationToken = default)
    {
        // Each student → its parents (ParentStudent) → those parents'
        // active devices (PushDevice.ParentId).
        List<Guid> ids = studentIds.ToList();

        // After Distinct, a parent linked to several of the given students appears only once.
        IQueryable<Guid> parentIds = _db.ParentStudents
            .Where(ps => ids.Contains(ps.StudentId))
            .Select(ps => ps.ParentId)
            .Distinct();

        return await _db.PushDevices
            .Where(d => d.IsActive && d.ParentId != null && parentIds.Contains(d.ParentId.Value))
            .Select(d => d.FcmToken)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<string>> GetActiveTokensForAllParentsAsync(CancellationToken cancellationToken = default)
    {
        // Every active parent account's active devices.
        IQueryable<Guid> parentIds = _db.Parents.Where(p => p.IsActive).Select(p => p.Id);

        return await _db.PushDevices
            .Where(d => d.IsActive && d.ParentId != null && parentIds.Contains(d.ParentId.Value))
            .Select(d => d.FcmToken)
            .ToListAsync(cancellationToken);
    }

    public async Task DeactivateTokensAsync(IReadOnlyCollection<string> tokens, CancellationToken cancellationToken = default)
    {
        // The early return skips the database call when there is nothing to switch off.
        if (tokens.Count == 0)
            return;

        // The match uses the token alone, whatever the owner, so every row holding one of these
        // tokens is switched off.
        await _db.PushDevices
            .Where(d => tokens.Contains(d.FcmToken))
            .ExecuteUpdateAsync(setters => setters.SetProperty(d => d.IsActive, false), cancellationToken);
    }

    /// <summary>
    /// The token and the owner ids are not copied into the DTO.
    /// </summary>
    private static PushDeviceDto ToDto(PushDevice device) => new()
    {
        Id = device.Id,
        Platform = device.Platform,
        DeviceLabel = device.DeviceLabel,
        LastSeenAt = device.LastSeenAt
    };
}

public class RegisterPushDeviceRequestValidator : AbstractValidator<RegisterPushDeviceRequest>
{
    public RegisterPushDeviceRequestValidator()
    {
        // The token must be non-empty and at most 4096 characters, and Platform must be a defined
        // enum value. DeviceLabel may be left out but is capped at 100 characters.
        RuleFor(x => x.FcmToken).NotEmpty().MaximumLength(4096);
        RuleFor(x => x.Platform).IsInEnum();
        RuleFor(x => x.DeviceLabel).MaximumLength(100);
    }
}
