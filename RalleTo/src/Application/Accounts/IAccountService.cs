using System.Security.Claims;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Accounts;

/// <summary>The subscriber's own sign-in / profile plumbing.</summary>
public interface IAccountService
{
    /// <summary>All subscriber accounts carrying this login email, across schools. Empty list = no account.</summary>
    Task<List<SchoolUser>> FindSchoolUsersByEmailAsync(string email, CancellationToken cancellationToken = default);
    /// <summary>
    /// Looks up one account within a single school, unlike the cross-school email lookup above.
    /// </summary>
    Task<SchoolUser?> FindSchoolUserAsync(Guid schoolId, string email, CancellationToken cancellationToken = default);
    /// <summary>
    /// Synchronous check against the stored hash; it does not look at the login gate.
    /// </summary>
    bool VerifyPassword(SchoolUser user, string password);
    /// <summary>
    /// A correct password is not enough to sign in: the caller must also get Success here.
    /// </summary>
    Task<LoginOutcome> GetLoginGateAsync(SchoolUser user, CancellationToken cancellationToken = default);

    /// <summary>Builds the "who am I" payload for an already-authenticated user + school.</summary>
    Task<MeDto> BuildMeAsync(SchoolUser user, School school);

    /// <summary>The signed-in user's profile. The authenticated principal scopes this to "self".</summary>
    Task<MeDto?> GetMeAsync(ClaimsPrincipal principal);

    /// <summary>
    /// The optional IP address is passed through with the change; a null address is allowed.
    /// </summary>
    Task<Result> ChangePasswordAsync(ClaimsPrincipal principal, Guid schoolId, ChangePasswordRequest request, string? ipAddress = null, CancellationToken cancellationToken = default);
    Task<Result> RequestEmailChangeAsync(ClaimsPrincipal principal, Guid schoolId, RequestEmailChangeRequest request, CancellationToken cancellationToken = default);
    Task<Result> ConfirmEmailChangeAsync(ClaimsPrincipal principal, Guid schoolId, ConfirmEmailChangeRequest request, string? ipAddress = null, CancellationToken cancellationToken = default);
    Task SendLoginNotificationAsync(SchoolUser user, School school, AuthSession session, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns no Result, so the caller gets the same reply whether or not the email exists.
    /// </summary>
    Task RequestPasswordResetAsync(ForgotPasswordRequest request, CancellationToken cancellationToken = default);
    Task<Result> ResetPasswordAsync(ResetPasswordRequest request, string? ipAddress = null, CancellationToken cancellationToken = default);
    /// <summary>Revokes the user's sessions and returns how many were revoked.</summary>
    Task<int> RevokeAllSessionsAsync(Guid userId, CancellationToken cancellationToken = default);

    /// <summary>Sessions for Settings > Sessions. <paramref name="currentSessionId"/> marks the caller's own session, if any.</summary>
    Task<IReadOnlyList<SessionDto>> GetSessionsAsync(Guid userId, Guid? currentSessionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the user id as well as the session id, so a user can only revoke a session that is
    /// their own.
    /// </summary>
    Task<Result> RevokeSessionAsync(Guid userId, Guid sessionId, CancellationToken cancellationToken = default);

    /// <summary>Records that the per-user onboarding tour was finished or skipped, so it never replays.</summary>
    Task MarkOnboardingTourSeenAsync(Guid userId, string tourId, CancellationToken cancellationToken = default);
}

/// <summary>The subscriber's users within a single school.</summary>
public interface ISchoolUserService
{
    /// <summary>
    /// Paged with 20 per page by default; every filter is optional, and null leaves that filter
    /// off.
    /// </summary>
    Task<PagedResult<SchoolUserDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20,
        UserSearchCategory? searchCategory = null, string? searchTerm = null, SchoolUserRole? role = null,
        bool? isActive = null, CancellationToken cancellationToken = default);
    Task<Result<SchoolUserDto>> GetByIdAsync(Guid schoolId, Guid userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the updated user, so the caller can show the new state without a second read.
    /// </summary>
    Task<Result<SchoolUserDto>> SetActiveAsync(Guid schoolId, Guid userId, bool isActive, CancellationToken cancellationToken = default);
    Task<Result<SchoolUserDto>> SetPermissionsAsync(Guid schoolId, Guid userId, SetUserPermissionsRequest request, CancellationToken cancellationToken = default);
    Task<Result<SchoolUserDto>> LinkStaffAsync(Guid schoolId, Guid userId, LinkStaffRequest request, CancellationToken cancellationToken = default);

    /// <summary>Creates a new school admin account.</summary>
    Task<Result<SchoolUserDto>> CreateSchoolAdminAsync(Guid schoolId, CreateSchoolAdminRequest request, CancellationToken cancellationToken = default);

    /// <summary>Creates an account for an existing staff member.</summary>
    Task<Result<SchoolUserDto>> InviteStaffAsUserAsync(Guid schoolId, Guid staffId, InviteStaffAsUserRequest request, CancellationToken cancellationToken = default);

    /// <summary>Invites a person as a user account.</summary>
    Task<Result<SchoolUserDto>> InviteUserAsync(Guid schoolId, InviteUserRequest request, CancellationToken cancellationToken = default);

    /// <summary>Sets a new temporary password on a user (admin-initiated recovery).</summary>
    Task<Result<SchoolUserDto>> ResetUserPasswordAsync(Guid schoolId, Guid userId, CancellationToken cancellationToken = default);

    /// <summary>Deletes a user account.</summary>
    Task<Result> DeleteAsync(Guid schoolId, Guid userId, CancellationToken cancellationToken = default);
}

/// <summary>
/// Result of the sign-in gate after the password has passed; only Success lets the sign-in go on.
/// </summary>
public enum LoginOutcome
{
    Success,
    PendingApproval,
    SchoolInactive
}

/// <summary>What <see cref="ISchoolUserService.GetAllAsync"/> will search against, when a search term is given.</summary>
public enum UserSearchCategory
{
    /// <summary>
    /// Selects which field the search term is matched against.
    /// </summary>
    Name,
    Email,
    PhoneNumber
}
