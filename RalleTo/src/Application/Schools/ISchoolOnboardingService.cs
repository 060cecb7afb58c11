/*
 * Covers school onboarding requests: starting one from a CreateSchoolRequest, verifying it with a
 * code, listing pending requests by page, and either deleting a request or settling it through
 * MarkPaidAsync or through FinalizePaidAsync with an optional invoice reference.
 * CreateSchoolAndAdminAsync builds a School entity from an onboarding record.
 */
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Schools;

public interface ISchoolOnboardingService
{
    Task<PagedResult<PendingSchoolOnboardingDto>> GetPendingAsync(int page, int pageSize, CancellationToken cancellationToken = default);
    Task<Result<SchoolDto>> MarkPaidAsync(Guid onboardingRequestId, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid onboardingRequestId, CancellationToken cancellationToken = default);
    Task<Result<SchoolOnboardingResultDto>> RequestAsync(CreateSchoolRequest request, CancellationToken cancellationToken = default);
    Task<Result<SchoolDto>> VerifyAsync(VerifySchoolCodeRequest request, CancellationToken cancellationToken = default);
    Task<Result<SchoolDto>> FinalizePaidAsync(Guid onboardingRequestId, string? invoiceReference, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a string or null after checking the given name and the optional slug and domain.
    /// </summary>
    Task<string?> CheckSchoolUniquenessAsync(string name, string? slug, string? domain, CancellationToken cancellationToken = default);
    Task<School> CreateSchoolAndAdminAsync(SchoolOnboardingRequest onboarding, CancellationToken cancellationToken = default);
}
