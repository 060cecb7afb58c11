/*
 * Validates a new national rate table. Each percentage must lie within 0–100 inclusive, at least
 * one PAYE band is needed, each band must pass PayeBandDtoValidator, and the source note is capped
 * at 500 characters.
 */
using System.ComponentModel.DataAnnotations;
using FluentValidation;

namespace RalleTo.Application.Payroll;

public class CreateStatutoryRateTableRequestValidator : AbstractValidator<CreateStatutoryRateTableRequest>
{
    public CreateStatutoryRateTableRequestValidator()
    {
        RuleFor(x => x.SsnitEmployeeTier1RatePercent).InclusiveBetween(0, 100);
        RuleFor(x => x.Tier2EmployeeRatePercent).InclusiveBetween(0, 100);
        RuleFor(x => x.SsnitEmployerRatePercent).InclusiveBetween(0, 100);
        RuleFor(x => x.PayeBands).NotEmpty();
        RuleForEach(x => x.PayeBands).SetValidator(new PayeBandDtoValidator());
        RuleFor(x => x.SourceNote).MaximumLength(500);
    }
}
