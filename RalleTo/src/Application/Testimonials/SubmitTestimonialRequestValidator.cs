/*
 * Checks a testimonial submission: name and position must be non-empty and at most 25 characters,
 * and the message non-empty and at most 125.
 */
using FluentValidation;

namespace RalleTo.Application.Testimonials;

public class SubmitTestimonialRequestValidator : AbstractValidator<SubmitTestimonialRequest>
{
    public SubmitTestimonialRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(25);
        RuleFor(x => x.Position).NotEmpty().MaximumLength(25);
        RuleFor(x => x.Message).NotEmpty().MaximumLength(125);
    }
}
