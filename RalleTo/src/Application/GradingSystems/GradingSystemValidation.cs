/*
 * FluentValidation rules that the create and update grading-system requests must pass. Both
 * request validators apply the same field limits and run the shared band validator on every scale
 * entry.
 */
using FluentValidation;
using RalleTo.Application.Grading;

namespace RalleTo.Application.GradingSystems;

public class GradingSystemScaleInputValidator : AbstractValidator<GradingScaleInput>
{
    public GradingSystemScaleInputValidator()
    {
        RuleFor(x => x.Grade).NotEmpty().MaximumLength(10);
        RuleFor(x => x.Remark).MaximumLength(100);
        RuleFor(x => x.Interpretation).MaximumLength(100);
        RuleFor(x => x.MinScore).GreaterThanOrEqualTo(0);
        // Checks one band at a time; for example, MinScore 70 with MaxScore 69 fails. No rule here
        // compares one band with another.
        RuleFor(x => x.MaxScore).GreaterThanOrEqualTo(x => x.MinScore)
            .WithMessage("MaxScore must be greater than or equal to MinScore.");
    }
}

public class CreateGradingSystemRequestValidator : AbstractValidator<CreateGradingSystemRequest>
{
    public CreateGradingSystemRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        RuleFor(x => x.Type).MaximumLength(50);
        RuleFor(x => x.Description).MaximumLength(500);
        // Rejects a null or empty list, so a created system has at least one band.
        RuleFor(x => x.Scales).NotEmpty();
        RuleForEach(x => x.Scales).SetValidator(new GradingSystemScaleInputValidator());
    }
}

public class UpdateGradingSystemRequestValidator : AbstractValidator<UpdateGradingSystemRequest>
{
    public UpdateGradingSystemRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        RuleFor(x => x.Type).MaximumLength(50);
        RuleFor(x => x.Description).MaximumLength(500);
        // Updates must also send a complete, non-empty band list, because UpdateAsync replaces
        // every existing band with the ones sent.
        RuleFor(x => x.Scales).NotEmpty();
        RuleForEach(x => x.Scales).SetValidator(new GradingSystemScaleInputValidator());
    }
}
