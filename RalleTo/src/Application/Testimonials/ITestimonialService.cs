using RalleTo.Application.Common;

namespace RalleTo.Application.Testimonials;

/// <summary>
/// School testimonials and their platform moderation.
/// </summary>
public interface ITestimonialService
{
    /// <summary>
    /// Submit a testimonial. Only Owner/Admin, one per school. Auto-activated when the school's
    /// subscription is active/trial, otherwise held as Pending for platform moderation.
    /// </summary>
    Task<Result> SubmitAsync(Guid schoolId, Guid schoolUserId, SubmitTestimonialRequest request, CancellationToken cancellationToken = default);

    /// <summary>Platform moderation queue, paged, oldest-first.</summary>
    Task<PagedResult<PlatformTestimonialDto>> GetAllAsync(int page, int pageSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Activate and reject take the moderator name.
    /// </summary>
    Task<Result<PlatformTestimonialDto>> ActivateAsync(Guid testimonialId, string actorName, CancellationToken cancellationToken = default);
    Task<Result<PlatformTestimonialDto>> RejectAsync(Guid testimonialId, string actorName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete takes only the testimonial id.
    /// </summary>
    Task<Result> DeleteAsync(Guid testimonialId, CancellationToken cancellationToken = default);
}
