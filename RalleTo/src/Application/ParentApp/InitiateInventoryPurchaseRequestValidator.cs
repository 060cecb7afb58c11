/*
 * Rejects a purchase request with an empty variant id or a quantity of zero or less.
 */
using FluentValidation;

namespace RalleTo.Application.ParentApp;

public class InitiateInventoryPurchaseRequestValidator : AbstractValidator<InitiateInventoryPurchaseRequest>
{
    public InitiateInventoryPurchaseRequestValidator()
    {
        RuleFor(x => x.VariantId).NotEmpty();
        RuleFor(x => x.Quantity).GreaterThan(0);
    }
}
