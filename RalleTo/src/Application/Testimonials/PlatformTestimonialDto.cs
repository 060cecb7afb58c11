/*
 * Two immutable records hold testimonial data: the fields a submitter sends, and a stored
 * testimonial returned with its id, status, school name and creation time.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Testimonials;

public record SubmitTestimonialRequest
{
    /// <summary>
    /// Strings default to empty, so an omitted field is never null.
    /// </summary>
    public string Name { get; init; } = string.Empty;
    public string Position { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
}

public record PlatformTestimonialDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Position { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
    public TestimonialStatus Status { get; init; }
    public string SchoolName { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
}
