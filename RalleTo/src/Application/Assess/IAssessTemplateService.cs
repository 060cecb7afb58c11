using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>Saved paper structures the organizer picks when making a form
/// from scratch.</summary>
public interface IAssessTemplateService
{
    /// <summary>
    /// The organization's saved templates.
    /// </summary>
    Task<AssessTemplateListDto> ListAsync(Guid organizationId,
        CancellationToken cancellationToken = default);

    /// <summary>Draft pre-filled from a saved template.</summary>
    Task<Result<AssessPaperDto>> CreateFormAsync(Guid organizationId, Guid userId,
        CreateFormFromTemplateRequest request, CancellationToken cancellationToken = default);

    /// <summary>Capture the paper's current structure as a new template.</summary>
    Task<Result<AssessTemplateDto>> SaveFormAsTemplateAsync(Guid organizationId, Guid userId,
        Guid paperId, SaveAsTemplateRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletion is scoped to the organization.
    /// </summary>
    Task<Result> DeleteAsync(Guid organizationId, Guid templateId,
        CancellationToken cancellationToken = default);
}
