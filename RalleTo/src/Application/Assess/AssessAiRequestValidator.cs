/*
 * Rejects AI drafting requests whose Kind, text lengths or question count fall outside the limits
 * set on AssessAiRequest.
 */
using FluentValidation;

namespace RalleTo.Application.Assess;

public class AssessAiRequestValidator : AbstractValidator<AssessAiRequest>
{
    public AssessAiRequestValidator()
    {
        // The match is exact and case-sensitive, so "quiz" fails.
        RuleFor(x => x.Kind)
            .Must(k => k is "Quiz" or "Survey")
            .WithMessage("Kind must be Quiz or Survey.");

        RuleFor(x => x.Text).MaximumLength(AssessAiRequest.MaxText);
        RuleFor(x => x.Topic).MaximumLength(400);
        RuleFor(x => x.Level).MaximumLength(100);

        RuleFor(x => x.Count).InclusiveBetween(1, AssessAiRequest.MaxCount);
    }
}
