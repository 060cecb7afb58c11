/*
 * Caps the index number at 50 characters, and because there is no NotEmpty rule, a null or empty
 * value passes.
 */
using FluentValidation;

namespace RalleTo.Application.ExamCandidates;

public class SetIndexNumberRequestValidator : AbstractValidator<SetIndexNumberRequest>
{
    public SetIndexNumberRequestValidator()
    {
        RuleFor(x => x.IndexNumber)
            .MaximumLength(50)
            .WithMessage("Index number must be 50 characters or fewer.");
    }
}
