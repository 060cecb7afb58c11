/*
 * Declares FluentValidation rules for grading template requests. One validator checks a single
 * scale row, and the create and update validators apply identical field limits and run that scale
 * validator over every entry in Scales.
 */
using FluentValidation;
using RalleTo.Application.Grading;

namespace RalleTo.Application.GradingSystemTemplates;

public class GradingScaleInputValidator : AbstractValidator<GradingScaleInput>
{
    public GradingScaleInputValidator()
    {
        // NotEmpty also rejects a whitespace-only grade. Lengths are measured before the service
        // trims, so surrounding spaces count toward the limit.
        RuleFor(x => x.Grade).NotEmpty().MaximumLength(10);
        RuleFor(x => x.Remark).MaximumLength(100);
        RuleFor(x => x.Interpretation).MaximumLength(100);
        RuleFor(x => x.MinScore).GreaterThanOrEqualTo(0);
        // Equal bounds pass: MinScore 50 with MaxScore 50 is valid, while MaxScore 49 fails.
        RuleFor(x => x.MaxScore).GreaterThanOrEqualTo(x => x.MinScore)
            .WithMessage("MaxScore must be greater than or equal to MinScore.");
    }
}

public class CreateGradingSystemTemplateRequestValidator : AbstractValidator<CreateGradingSystemTemplateRequest>
{
    public CreateGradingSystemTemplateRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        // FluentValidation length rules pass null values, so Type and Description may be omitted.
        RuleFor(x => x.Type).MaximumLength(50);
        RuleFor(x => x.Description).MaximumLength(500);
        // Requires at least one scale; each entry is then checked by GradingScaleInputValidator.
        RuleFor(x => x.Scales).NotEmpty();
        RuleForEach(x => x.Scales).SetValidator(new GradingScaleInputValidator());
    }
}

public class UpdateGradingSystemTemplateRequestValidator : AbstractValidator<UpdateGradingSystemTemplateRequest>
{
    public UpdateGradingSystemTemplateRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        RuleFor(x => x.Type).MaximumLength(50);
        RuleFor(x => x.Description).MaximumLength(500);
        RuleFor(x => x.Scales).NotEmpty();
        RuleForEach(x => x.Scales).SetValidator(new GradingScaleInputValidator());
    }
}
