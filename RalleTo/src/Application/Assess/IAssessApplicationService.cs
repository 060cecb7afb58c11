using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>
/// The account APPLICATION flow: contact proof by OTP, then the profile
/// (plan, school name, web address). Public, unauthenticated write surface.
/// </summary>
public interface IAssessApplicationService
{
    /// <summary>
    /// First step: starts the OTP proof of contact. Returns the application id that the later steps
    /// take.
    /// </summary>
    Task<Result<AssessApplicationStartedDto>> StartAsync(StartAssessApplicationRequest request, CancellationToken cancellationToken = default);

    /// <summary>Live availability of a proposed web address: the slugified name, or null when unavailable.</summary>
    Task<string?> CheckSlugAsync(string? slug, CancellationToken cancellationToken = default);

    /// <summary>Live check on the signup email + phone: a reason code, or null when free.</summary>
    Task<string?> CheckContactAsync(string? email, string? phone, string? country = null, CancellationToken cancellationToken = default);

    /// <summary>Verifies the application's code(s); <paramref name="phoneCode"/> is optional.</summary>
    Task<Result> VerifyAsync(Guid applicationId, string code, string? phoneCode = null, CancellationToken cancellationToken = default);

    /// <summary>Re-sends the application's OTP codes.</summary>
    Task<AssessResendOutcome> ResendAsync(Guid applicationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Last step, run after the codes are verified; the plan code is optional.
    /// </summary>
    Task<Result> CompleteAsync(Guid applicationId, string? planCode = null, CancellationToken cancellationToken = default);
}
