/*
 * Applies the same rules to updates as creation: a non-blank name of at most 100 characters and a
 * description of at most 500.
 */
using FluentValidation;

namespace RalleTo.Application.FeeCategories;

public class UpdateFeeCategoryRequestValidator : AbstractValidator<UpdateFeeCategoryRequest>
{
    public UpdateFeeCategoryRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        RuleFor(x => x.Description).MaximumLength(500);
    }
}
