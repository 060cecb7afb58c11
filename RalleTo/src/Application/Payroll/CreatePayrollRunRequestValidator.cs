/*
 * Rejects payroll-run requests whose year falls outside 2020 to 2100 or whose month is not 1 to
 * 12, both bounds inclusive.
 */
using FluentValidation;

namespace RalleTo.Application.Payroll;

/// <summary>Validates the compute-a-run request: a sane month/year.</summary>
public class CreatePayrollRunRequestValidator : AbstractValidator<CreatePayrollRunRequest>
{
    public CreatePayrollRunRequestValidator()
    {
        RuleFor(x => x.Year).InclusiveBetween(2020, 2100);
        RuleFor(x => x.Month).InclusiveBetween(1, 12);
    }
}
