/*
 * Contract for a school's grading systems: each can be built from a template id or from a request,
 * then edited, marked as default or deleted.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.GradingSystems;

public interface IGradingSystemService
{
    Task<IReadOnlyList<GradingSystemDto>> GetAllAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<Result<GradingSystemDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Builds the grading system from a templateId instead of a request body.
    /// </summary>
    Task<Result<GradingSystemDto>> CreateFromTemplateAsync(Guid schoolId, Guid templateId, CancellationToken cancellationToken = default);
    Task<Result<GradingSystemDto>> CreateAsync(Guid schoolId, CreateGradingSystemRequest request, CancellationToken cancellationToken = default);
    Task<Result<GradingSystemDto>> UpdateAsync(Guid schoolId, Guid id, UpdateGradingSystemRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Marks one grading system as the school's default and returns its DTO.
    /// </summary>
    Task<Result<GradingSystemDto>> SetDefaultAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
}
