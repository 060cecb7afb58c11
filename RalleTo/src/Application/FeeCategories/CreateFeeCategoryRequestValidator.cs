/*
 * Rejects fee category creation unless the name is non-blank and at most 100 characters, and the
 * description is at most 500.
 */
using FluentValidation;

namespace RalleTo.Application.FeeCategories;

public class CreateFeeCategoryRequestValidator : AbstractValidator<CreateFeeCategoryRequest>
{
    public CreateFeeCategoryRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        RuleFor(x => x.Description).MaximumLength(500);
    }
}
