/*
 * Contract for grading system templates that sit outside any school, since no method here takes a
 * schoolId.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.GradingSystemTemplates;

public interface IGradingSystemTemplateService
{
    /// <summary>
    /// Returns a read-only list with no paging and no Result wrapper.
    /// </summary>
    Task<IReadOnlyList<GradingSystemTemplateDto>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<Result<GradingSystemTemplateDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<GradingSystemTemplateDto>> CreateAsync(CreateGradingSystemTemplateRequest request, CancellationToken cancellationToken = default);
    Task<Result<GradingSystemTemplateDto>> UpdateAsync(Guid id, UpdateGradingSystemTemplateRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
