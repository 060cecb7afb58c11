/*
 * Contract for a school's fee templates: create, filtered paged listing, lookup, update, delete
 * and copying into another academic year. The methods that create or change templates, including
 * the copy, take an actorName.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.FeeTemplates;

public interface IFeeTemplateService
{
    Task<Result<FeeTemplateDto>> CreateAsync(Guid schoolId, CreateFeeTemplateRequest request, string actorName, CancellationToken cancellationToken = default);
    /// <summary>
    /// academicYearId and termId are optional filters, activeOnly defaults to false, and paging
    /// defaults to the first page of 20.
    /// </summary>
    Task<PagedResult<FeeTemplateDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, string? search = null, Guid? academicYearId = null, Guid? termId = null, bool activeOnly = false, CancellationToken cancellationToken = default);
    Task<Result<FeeTemplateDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<Result<FeeTemplateDto>> UpdateAsync(Guid schoolId, Guid id, UpdateFeeTemplateRequest request, string actorName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes no actorName, unlike create, update and copy.
    /// </summary>
    Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);

    /// <summary>Copies fee templates into another academic year.</summary>
    Task<Result<CopyFeeTemplatesResultDto>> CopyToYearAsync(Guid schoolId, CopyFeeTemplatesRequest request, string actorName, CancellationToken cancellationToken = default);
}
