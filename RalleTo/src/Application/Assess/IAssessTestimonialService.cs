using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>Customer testimonials: submitted by signed-in customers, shown
/// publicly once approved.</summary>
public interface IAssessTestimonialService
{
    /// <summary>
    /// Filed under the submitting user and organization.
    /// </summary>
    Task<Result> SubmitAsync(Guid organizationId, Guid userId,
        SubmitAssessTestimonialRequest request, CancellationToken cancellationToken = default);

    /// <summary>All entries (any status) for the super-admin queue.</summary>
    Task<PagedResult<AssessTestimonialDto>> GetAllAsync(int page, int pageSize,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// actorName records who changed the status.
    /// </summary>
    Task<Result<AssessTestimonialDto>> SetStatusAsync(Guid id, TestimonialStatus status,
        string actorName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes an entry of any status.
    /// </summary>
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>The live entries for the marketing page (skip/take paging).</summary>
    Task<PublicAssessTestimonialsDto> GetPublicAsync(int skip, int take,
        CancellationToken cancellationToken = default);
}
