using RalleTo.Application.Common;
using RalleTo.Application.Schools;

namespace RalleTo.Application.SchoolSignup;

/// <summary>
/// Public signup runs in order: start, verify the emailed code, then complete.
/// </summary>
public interface ISchoolSignupService
{
    /// <summary>The public, ungated catalog of plans a site could offer — school-facing only.</summary>
    Task<IReadOnlyList<PublicPlanDto>> GetSelectablePlansAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Only start returns a result DTO; verify and complete return a plain Result.
    /// </summary>
    Task<Result<SchoolSignupStartResultDto>> StartAsync(StartSchoolSignupRequest request, CancellationToken cancellationToken = default);
    Task<Result> VerifyAsync(VerifySchoolCodeRequest request, CancellationToken cancellationToken = default);
    Task<Result> CompleteAsync(CompleteSchoolSignupRequest request, CancellationToken cancellationToken = default);

    /// <summary>Enterprise-only sales inquiry — a standalone lead, no school/administrator account created.</summary>
    Task<Result> SubmitEnterpriseInquiryAsync(EnterpriseInquiryRequest request, CancellationToken cancellationToken = default);
}
