/*
 * Contract for managing an organization's staff: listing, inviting, updating, password reset,
 * removal and two-factor settings.
 */
using RalleTo.Application;
using RalleTo.Application.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;

namespace RalleTo.Application.Assess;

/// <summary>The organization's staff and their access to the platform.</summary>
public interface IAssessTeamService
{
    Task<AssessTeamListDto> ListAsync(Guid organizationId,
        CancellationToken cancellationToken = default);

    Task<Result<AssessTeamMemberDto>> InviteAsync(Guid organizationId,
        InviteAssessStaffRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every change to an existing member takes both the acting user id and the member id, while
    /// InviteAsync takes neither.
    /// </summary>
    Task<Result<AssessTeamMemberDto>> UpdateAsync(Guid organizationId, Guid actingUserId,
        Guid memberId, UpdateAssessStaffRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Password reset, removal and the two-factor members return a bare Result, so only invite and
    /// update hand back the member record.
    /// </summary>
    Task<Result> ResetPasswordAsync(Guid organizationId, Guid actingUserId,
        Guid memberId, CancellationToken cancellationToken = default);

    Task<Result> RemoveAsync(Guid organizationId, Guid actingUserId, Guid memberId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The bool both sets and clears the two-factor requirement for one member, while
    /// ResetTwoFactorAsync is a separate action.
    /// </summary>
    Task<Result> SetTwoFactorRequiredAsync(Guid organizationId, Guid actingUserId,
        Guid memberId, bool required, CancellationToken cancellationToken = default);

    Task<Result> ResetTwoFactorAsync(Guid organizationId, Guid actingUserId,
        Guid memberId, CancellationToken cancellationToken = default);
}
