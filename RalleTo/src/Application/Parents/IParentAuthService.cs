using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Parents;

/// <summary>Login, OTP, password and profile queries for the parent App surface.</summary>
public interface IParentAuthService
{
    /// <summary>
    /// Returns the parent matching the phone number, or null.
    /// </summary>
    Task<Parent?> FindByPhoneAsync(string phoneNumber, CancellationToken cancellationToken = default);

    /// <summary>
    /// Issues a login OTP for the requested phone number.
    /// </summary>
    Task<ParentOtpRequestResultDto> RequestOtpAsync(RequestParentOtpRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Starts a login for the requested phone number.
    /// </summary>
    Task<ParentLoginStartResultDto> StartLoginAsync(RequestParentOtpRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks a code for a Parent already loaded, for example by FindByPhoneAsync.
    /// </summary>
    Task<Result> VerifyCodeAsync(Parent parent, string code, CancellationToken cancellationToken = default);
    /// <summary>
    /// Synchronous and returns a bare bool, unlike the Result-returning code check.
    /// </summary>
    bool VerifyPassword(Parent parent, string password);
    /// <summary>
    /// portalSchoolId is optional and may be null.
    /// </summary>
    Task<ParentMeDto> GetMeAsync(Guid parentId, Guid? portalSchoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Answers whether the parent has a student at the given school.
    /// </summary>
    Task<bool> HasStudentAtSchoolAsync(Guid parentId, Guid schoolId, CancellationToken cancellationToken = default);
}
