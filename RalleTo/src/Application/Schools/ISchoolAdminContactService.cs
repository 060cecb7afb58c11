using System.Security.Claims;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Schools;

/// <summary>
/// Self-serve change of a school's own contact information (its primary admin
/// user's account email and/or phone number), and its platform-admin–initiated
/// counterpart. The self-serve flow is gated behind OTP verification before
/// anything is applied.
/// </summary>
public interface ISchoolAdminContactService
{
    /// <summary>
    /// Reports the contact status of the school's primary admin.
    /// </summary>
    Task<Result<SchoolAdminContactStatusDto>> GetStatusAsync(
        ClaimsPrincipal principal,
        Guid schoolId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Confirms the caller's current password, then sends an OTP to the school's
    /// current primary-admin contact.
    /// </summary>
    Task<Result> RequestOldContactCodeAsync(
        ClaimsPrincipal principal,
        Guid schoolId,
        string currentPassword,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Confirms the OTP delivered to the school's current primary-admin contact and
    /// returns the authorization that <see cref="RequestNewContactCodeAsync"/> expects
    /// back as its <c>authorizationToken</c>.
    /// </summary>
    Task<Result<AdminContactAuthorizationDto>> VerifyOldContactCodeAsync(
        ClaimsPrincipal principal,
        Guid schoolId,
        string code,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates the submitted new email/phone pair, then sends an OTP to the new
    /// contact. The new values are only written once that OTP is confirmed (see
    /// <see cref="ConfirmNewContactCodeAsync"/>).
    /// </summary>
    Task<Result> RequestNewContactCodeAsync(
        ClaimsPrincipal principal,
        Guid schoolId,
        string currentPassword,
        string? newEmail,
        string? newPhone,
        string? authorizationToken,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Confirms the OTP delivered to the new contact (see
    /// <see cref="RequestNewContactCodeAsync"/>), then writes the submitted values
    /// onto the school's primary admin user.
    /// </summary>
    Task<Result> ConfirmNewContactCodeAsync(
        ClaimsPrincipal principal,
        Guid schoolId,
        string code,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Platform-admin–initiated counterpart to the self-serve steps above: overwrites
    /// the school's primary admin account's email and/or phone directly.
    /// </summary>
    Task<Result> ForceSetAsync(
        Guid schoolId,
        string? newEmail,
        string? newPhone,
        string verificationNote,
        Guid platformAdminId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Code request and check for identity verification, used before a platform admin acts on the
    /// school.
    /// </summary>
    Task<Result> RequestIdentityVerificationCodeAsync(
        Guid schoolId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Verification records the reason and the platform admin who completed the check.
    /// </summary>
    Task<Result> VerifyIdentityVerificationCodeAsync(
        Guid schoolId,
        string code,
        string reason,
        Guid platformAdminId,
        CancellationToken cancellationToken = default);
}
