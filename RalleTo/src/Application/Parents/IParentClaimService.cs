using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Parents;

/// <summary>
/// A parent adding a child to their account, confirmed by an OTP.
/// </summary>
public interface IParentClaimService
{
    /// <summary>Issues the OTP for claiming an existing student.</summary>
    Task<ParentOtpRequestResultDto> RequestOtpAsync(ClaimStudentOtpRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Verifies the OTP and links the child to the parent. Returns the parent so the caller
    /// can start a session.
    /// </summary>
    Task<Result<Parent>> VerifyOtpAsync(VerifyClaimOtpRequest request, CancellationToken cancellationToken = default);
}
