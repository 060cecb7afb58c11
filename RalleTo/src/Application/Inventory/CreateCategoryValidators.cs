/*
 * Sets input rules for creating and updating inventory categories; both request types need a
 * non-empty name of at most 100 characters, and a description of at most 500.
 */
using FluentValidation;

namespace RalleTo.Application.Inventory;

public class CreateInventoryCategoryRequestValidator : AbstractValidator<CreateInventoryCategoryRequest>
{
    public CreateInventoryCategoryRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        RuleFor(x => x.Description).MaximumLength(500);
    }
}

public class UpdateInventoryCategoryRequestValidator : AbstractValidator<UpdateInventoryCategoryRequest>
{
    public UpdateInventoryCategoryRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        RuleFor(x => x.Description).MaximumLength(500);
    }
}
