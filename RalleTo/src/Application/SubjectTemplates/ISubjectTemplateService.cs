/*
 * Declares create, read, update and delete for subject templates. Unlike the subject calls, these
 * take no school id, so templates are not scoped to a school here. The listing returns an unpaged
 * read-only list, and delete returns a bare Result.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.SubjectTemplates;

public interface ISubjectTemplateService
{
    Task<Result<SubjectTemplateDto>> CreateAsync(CreateSubjectTemplateRequest request, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<SubjectTemplateDto>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<Result<SubjectTemplateDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<SubjectTemplateDto>> UpdateAsync(Guid id, UpdateSubjectTemplateRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
