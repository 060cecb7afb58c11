using RalleTo.Application.Accounts;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.PlatformAdmins;

/// <summary>
/// Platform-admin accounts, credentials and sessions; mutations return a Result so expected
/// failures are values rather than exceptions.
/// </summary>
public interface IPlatformAdminService
{
    /// <summary>
    /// CreateAsync, RegisterAsync and InviteAsync all produce an account; only InviteAsync takes
    /// the inviter's name, for the invitation it sends.
    /// </summary>
    Task<Result<PlatformAdminDto>> CreateAsync(CreatePlatformAdminRequest request, CancellationToken cancellationToken = default);
    Task<Result<PlatformAdminDto>> RegisterAsync(RegisterPlatformAdminRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Plain activation takes no permission list; ActivateAsMemberAsync is the variant that sets a
    /// grant during reactivation.
    /// </summary>
    Task<Result<PlatformAdminDto>> ActivateAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<PlatformAdminDto>> DeactivateAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>Re-activates a previously-deactivated admin as a member holding
    /// <paramref name="permissions"/> as their grant.</summary>
    Task<Result<PlatformAdminDto>> ActivateAsMemberAsync(Guid id, IReadOnlyList<string> permissions, CancellationToken cancellationToken = default);
    /// <summary>Replaces a non-Admin account's permission grant wholesale with
    /// exactly <paramref name="permissions"/>, normalized and deduplicated before
    /// storage. Each entry must name a real permission (see
    /// <c>PlatformPermissions.IsKnown</c>); an empty list leaves the account with
    /// no permissions. An Admin account's grant is never editable through this
    /// method (Admin always bypasses permission checks and carries no stored
    /// grant — see <c>AdminPermissions.Admin</c>).</summary>
    Task<Result<PlatformAdminDto>> UpdatePermissionsAsync(Guid id, IReadOnlyList<string> permissions, CancellationToken cancellationToken = default);
    Task<Result<PlatformAdminDto>> InviteAsync(InvitePlatformAdminRequest request, string inviterName, CancellationToken cancellationToken = default);
    Task<PagedResult<PlatformAdminDto>> GetAllAsync(int page = 1, int pageSize = 20, string? search = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the entity rather than a DTO, and null when the credentials don't match.
    /// </summary>
    Task<PlatformAdmin?> ValidateCredentialsAsync(string email, string password, CancellationToken cancellationToken = default);
    Task<PlatformAdminDto?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Only a count is returned here; any rule built on it lives in the callers.
    /// </summary>
    Task<int> CountAdminsAsync(CancellationToken cancellationToken = default);
    Task<Result> ChangePasswordAsync(Guid adminId, ChangePlatformAdminPasswordRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// currentTokenHash is nullable, so the session list can be built when the caller's own token
    /// is unknown.
    /// </summary>
    Task<IReadOnlyList<SessionDto>> GetSessionsAsync(Guid adminId, string? currentTokenHash, CancellationToken cancellationToken = default);
    Task<Result> RevokeSessionAsync(Guid adminId, Guid sessionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns how many sessions were revoked; zero is a normal outcome, not an error.
    /// </summary>
    Task<int> RevokeAllSessionsAsync(Guid adminId, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes only the account id; the new credentials are not supplied by the caller.
    /// </summary>
    Task<Result> ResetPasswordAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Emails the Renvovex support desk that this admin just signed in.
    /// Fire-and-forget: failures are logged but never surfaced, so a mail
    /// outage can't block or fail the login itself.</summary>
    Task SendLoginNotificationAsync(Guid adminId, CancellationToken cancellationToken = default);
}
