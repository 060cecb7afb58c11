/*
 * Holds the data shapes for statutory payroll rates: tier 1 and tier 2 employee percentages, an
 * employer percentage and a list of PAYE bands. These appear in a dated platform rate table, in a
 * per-school override request, and in a view that pairs a school's effective rates with the
 * platform default. The validator checks each band alone and never compares bands with one
 * another.
 */
using FluentValidation;

namespace RalleTo.Application.Payroll;

public record PayeBandDto
{
    public decimal FromMajor { get; init; }
    /// <summary>
    /// A null upper bound leaves the band open-ended, and such a band skips the ordering rule in
    /// the validator.
    /// </summary>
    public decimal? ToMajor { get; init; }
    public decimal RatePercent { get; init; }
}

public record StatutoryRatesDto
{
    public decimal SsnitEmployeeTier1RatePercent { get; init; }
    public decimal Tier2EmployeeRatePercent { get; init; }
    public decimal SsnitEmployerRatePercent { get; init; }
    public List<PayeBandDto> PayeBands { get; init; } = new();
}

public record CreateStatutoryRateTableRequest
{
    public decimal SsnitEmployeeTier1RatePercent { get; init; }
    public decimal Tier2EmployeeRatePercent { get; init; }
    public decimal SsnitEmployerRatePercent { get; init; }
    public List<PayeBandDto> PayeBands { get; init; } = new();
    public DateOnly EffectiveFrom { get; init; }
    public string? SourceNote { get; init; }
}

public record StatutoryRateTableDto
{
    public Guid Id { get; init; }
    public decimal SsnitEmployeeTier1RatePercent { get; init; }
    public decimal Tier2EmployeeRatePercent { get; init; }
    public decimal SsnitEmployerRatePercent { get; init; }
    public List<PayeBandDto> PayeBands { get; init; } = new();
    public DateOnly EffectiveFrom { get; init; }
    public string? SourceNote { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record UpsertSchoolStatutoryRatesRequest
{
    public decimal SsnitEmployeeTier1RatePercent { get; init; }
    public decimal Tier2EmployeeRatePercent { get; init; }
    public decimal SsnitEmployerRatePercent { get; init; }
    public List<PayeBandDto> PayeBands { get; init; } = new();
}

public record SchoolEffectiveRatesDto
{
    public bool IsCustomized { get; init; }
    public StatutoryRatesDto Effective { get; init; } = new();
    /// <summary>
    /// Both default to a new, empty rates record, so they are not null unless a caller sets them to
    /// null.
    /// </summary>
    public StatutoryRatesDto PlatformDefault { get; init; } = new();
}

public class PayeBandDtoValidator : AbstractValidator<PayeBandDto>
{
    public PayeBandDtoValidator()
    {
        // A band may start at zero but not below it.
        RuleFor(x => x.FromMajor).GreaterThanOrEqualTo(0m);
        // The When guard runs the comparison only for a bounded band. For example, FromMajor 500
        // with ToMajor 500 fails, and with ToMajor null it passes.
        RuleFor(x => x.ToMajor)
            .GreaterThan(x => x.FromMajor).When(x => x.ToMajor.HasValue)
            .WithMessage("ToMajor must be greater than FromMajor.");
        // Rates are percentages, not fractions. 17.5 passes and 150 fails, and both 0 and 100 are
        // allowed.
        RuleFor(x => x.RatePercent).InclusiveBetween(0m, 100m);
    }
}
