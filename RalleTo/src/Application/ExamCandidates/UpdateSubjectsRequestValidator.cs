/*
 * Requires at least one core subject id, and the rule reads Count directly, so the list must not
 * be null.
 */
using FluentValidation;

namespace RalleTo.Application.ExamCandidates;

public class UpdateSubjectsRequestValidator : AbstractValidator<UpdateSubjectsRequest>
{
    public UpdateSubjectsRequestValidator()
    {
        RuleFor(x => x.CoreSubjectIds)
            .Must(ids => ids.Count > 0)
            .WithMessage("Register at least one core subject.");
    }
}
