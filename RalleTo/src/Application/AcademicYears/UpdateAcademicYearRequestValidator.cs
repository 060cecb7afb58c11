/*
 * Applies the same rules to updates as to creates: a required name, a positive start year and an
 * end year after it.
 */
using FluentValidation;

namespace RalleTo.Application.AcademicYears;

public class UpdateAcademicYearRequestValidator : AbstractValidator<UpdateAcademicYearRequest>
{
    public UpdateAcademicYearRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(50);
        RuleFor(x => x.StartYear).GreaterThan(0);
        // The comparison is strict, so a single-year span such as 2025 to 2025 is rejected.
        RuleFor(x => x.EndYear).GreaterThan(x => x.StartYear);
    }
}
