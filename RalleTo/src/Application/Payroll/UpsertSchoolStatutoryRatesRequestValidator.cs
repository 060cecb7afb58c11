/*
 * Validates a school's own statutory rates with the same rules as the national table: three
 * percentages within 0–100 and a non-empty PAYE band list checked band by band, but with no source
 * note.
 */
using FluentValidation;

namespace RalleTo.Application.Payroll;

public class UpsertSchoolStatutoryRatesRequestValidator : AbstractValidator<UpsertSchoolStatutoryRatesRequest>
{
    public UpsertSchoolStatutoryRatesRequestValidator()
    {
        RuleFor(x => x.SsnitEmployeeTier1RatePercent).InclusiveBetween(0, 100);
        RuleFor(x => x.Tier2EmployeeRatePercent).InclusiveBetween(0, 100);
        RuleFor(x => x.SsnitEmployerRatePercent).InclusiveBetween(0, 100);
        RuleFor(x => x.PayeBands).NotEmpty();
        RuleForEach(x => x.PayeBands).SetValidator(new PayeBandDtoValidator());
    }
}
