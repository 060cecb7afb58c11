using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

/// <summary>
/// Assess staff sign-in: account lookup, password check, organisation
/// selection, sessions and handoff codes.
/// </summary>
public interface IAssessAuthService
{
    /// <summary>
    /// Looks up by email only; the organisation is picked later through the selection token.
    /// </summary>
    Task<RalleTo.Domain.Entities.AssessAccount?> FindAccountAsync(string email, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks the password only; membership and organisation choice are separate steps.
    /// </summary>
    bool VerifyPassword(RalleTo.Domain.Entities.AssessAccount account, string password);

    /// <summary>
    /// The account's memberships that can be offered at sign-in.
    /// </summary>
    Task<IReadOnlyList<RalleTo.Domain.Entities.AssessOrgUser>> ListSignInMembershipsAsync(Guid accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Mints the pick-school selection token for a signed-in account.
    /// </summary>
    Task<string> CreateSelectionAsync(Guid accountId, bool rememberMe, CancellationToken cancellationToken = default);

    /// <summary>
    /// Consumes the selection and returns the membership on the chosen
    /// organisation. Membership is null when the selection is unknown,
    /// expired or spent, or the organisation is not one of its choices.
    /// </summary>
    Task<(RalleTo.Domain.Entities.AssessOrgUser? Membership, bool RememberMe)> ExchangeSelectionAsync(string token, Guid organisationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The organisations the user can switch to.
    /// </summary>
    Task<IReadOnlyList<AssessOrganisationChoiceDto>> ListOrganisationsAsync(Guid userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The caller's membership on the target organisation, or null when not a member there.
    /// </summary>
    Task<RalleTo.Domain.Entities.AssessOrgUser?> FindSwitchTargetAsync(Guid userId, Guid organisationId, CancellationToken cancellationToken = default);

    /// <summary>Stamps the membership's sign-in.</summary>
    Task MarkSignedInAsync(Guid userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Null when there is no session for this user.
    /// </summary>
    Task<AssessSessionDto?> GetSessionAsync(Guid userId, CancellationToken cancellationToken = default);

    /// <summary>Changes the user's password, refusing a wrong current password.</summary>
    Task<Result> ChangePasswordAsync(Guid userId, string currentPassword, string newPassword, CancellationToken cancellationToken = default);

    /// <summary>Redeems a handoff code for the membership it points at. Null when the code is unknown, expired or already spent.</summary>
    Task<RalleTo.Domain.Entities.AssessOrgUser?> ExchangeHandoffAsync(string code, CancellationToken cancellationToken = default);

    /// <summary>
    /// The account by id.
    /// </summary>
    Task<RalleTo.Domain.Entities.AssessAccount?> FindAccountByIdAsync(Guid accountId, CancellationToken cancellationToken = default);

    /// <summary>The account behind an Assess user, or null when there is none.</summary>
    Task<RalleTo.Domain.Entities.AssessAccount?> FindAccountForUserAsync(Guid assessUserId, CancellationToken cancellationToken = default);
}
