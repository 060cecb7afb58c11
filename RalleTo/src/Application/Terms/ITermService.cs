using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Terms;

/// <summary>
/// Terms for a school, their structure and attendance settings.
/// </summary>
public interface ITermService
{
    /// <summary>
    /// Paging defaults to page 1 with 20 items.
    /// </summary>
    Task<PagedResult<TermDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, CancellationToken cancellationToken = default);
    Task<List<TermDto>> GetActiveAsync(Guid schoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// A null academicYearId is accepted.
    /// </summary>
    Task<List<TermDto>> GetForAcademicYearAsync(Guid schoolId, Guid? academicYearId, CancellationToken cancellationToken = default);
    Task<Result<List<TermDto>>> ChangeAsync(Guid schoolId, ChangeTermsRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Structure changes take the actor name; plain term changes do not.
    /// </summary>
    Task<Result<ChangeTermStructureResultDto>> ChangeStructureAsync(Guid schoolId, ChangeTermStructureRequest request, string actor, CancellationToken cancellationToken = default);
    // Patch the attendance settings on one existing term. Used by the Terms UI to flip
    // the "auto-deduct absent days from fees" switch independently of the rest of Change.
    Task<Result<TermDto>> UpdateAttendanceSettingsAsync(Guid schoolId, Guid termId, UpdateTermAttendanceSettingsRequest request, CancellationToken cancellationToken = default);
}
