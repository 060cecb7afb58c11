using FluentValidation;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

/// <summary>Validates the mark-paid request: an enum-valid payment method.</summary>
public class MarkPayslipLinePaidRequestValidator : AbstractValidator<MarkPayslipLinePaidRequest>
{
    public MarkPayslipLinePaidRequestValidator()
    {
        // Rejects numeric values with no named PaymentMethod member.
        RuleFor(x => x.PaymentMethod).IsInEnum();
    }
}
