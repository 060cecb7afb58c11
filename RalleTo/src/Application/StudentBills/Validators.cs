/*
 * FluentValidation rules for three bill requests: each needs a non-empty reason of at most 500
 * characters, and exclusion and amount updates also need an amount above zero.
 */
using FluentValidation;

namespace RalleTo.Application.StudentBills;

public class ExcludeBillRequestValidator : AbstractValidator<ExcludeBillRequest>
{
    public ExcludeBillRequestValidator()
    {
        RuleFor(x => x.ExclusionAmount)
            .GreaterThan(0);

        RuleFor(x => x.ExclusionReason)
            .NotEmpty()
            .MaximumLength(500);
    }
}

public class CancelBillRequestValidator : AbstractValidator<CancelBillRequest>
{
    public CancelBillRequestValidator()
    {
        RuleFor(x => x.CancellationReason)
            .NotEmpty()
            .MaximumLength(500);
    }
}

public class UpdateBillAmountRequestValidator : AbstractValidator<UpdateBillAmountRequest>
{
    public UpdateBillAmountRequestValidator()
    {
        // GreaterThan(0) rejects zero as well as negatives, so 0 is not a valid new amount.
        RuleFor(x => x.NewAmount).GreaterThan(0);

        RuleFor(x => x.Reason)
            .NotEmpty()
            .MaximumLength(500);
    }
}
