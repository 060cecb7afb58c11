using FluentValidation;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// A workspace sharing what it thinks of the product: who it is, whether to show
/// where they are from, and what they want to say.
/// </summary>
public record SubmitAssessTestimonialRequest
{
    public string Name { get; init; } = string.Empty;

    /// <summary>The pre-filled organisation can be kept or blanked by the author for anonymity.</summary>
    public bool IncludeOrganisation { get; init; }

    public string Message { get; init; } = string.Empty;
}

public class SubmitAssessTestimonialRequestValidator : AbstractValidator<SubmitAssessTestimonialRequest>
{
    public const int MaxMessage = 250;

    public SubmitAssessTestimonialRequestValidator()
    {
        // Names are required and can be at most 60 characters.
        RuleFor(x => x.Name).NotEmpty().MaximumLength(60);
        // The one hard rule: no essays.
        RuleFor(x => x.Message).NotEmpty().MaximumLength(MaxMessage);
    }
}

/// <summary>A submitted testimonial, as the admin screen needs it.</summary>
public record AssessTestimonialDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;

    /// <summary>Null when the author left it out, or the workspace had no organisation name to offer.</summary>
    public string? OrganisationName { get; init; }

    public string Message { get; init; } = string.Empty;
    public TestimonialStatus Status { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}
