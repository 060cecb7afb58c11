/*
 * Validates the create request for an academic year: the name is required, and the years must be
 * positive and in order.
 */
using FluentValidation;

namespace RalleTo.Application.AcademicYears;

public class CreateAcademicYearRequestValidator : AbstractValidator<CreateAcademicYearRequest>
{
    public CreateAcademicYearRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(50);
        RuleFor(x => x.StartYear).GreaterThan(0);
        // EndYear must be strictly greater than StartYear: 2024 to 2025 passes, while 2024 to 2024
        // fails.
        RuleFor(x => x.EndYear).GreaterThan(x => x.StartYear);
    }
}
