/*
 * Computes one payroll line in minor units. SSNIT and tier-2 come from basic salary only, PAYE is
 * charged in bands on gross less employee contributions, and net is what remains after the other
 * deductions. Employer SSNIT is reported but not taken from net.
 */
using System.Text.Json;

namespace RalleTo.Application.Payroll;

public static class PayrollCalculator
{
    public record EffectiveRates(
        decimal SsnitEmployeeTier1RatePercent,
        decimal Tier2EmployeeRatePercent,
        decimal SsnitEmployerRatePercent,
        string PayeBandsJson);

    public record LineResult(
        long GrossMinor,
        long SsnitEmployeeTier1Minor,
        long Tier2EmployeeMinor,
        long SsnitEmployerMinor,
        long PayeMinor,
        long NetPayMinor);

    public static LineResult Calculate(
        long basicSalaryMinor,
        IReadOnlyList<long> allowanceAmountsMinor,
        IReadOnlyList<long> deductionAmountsMinor,
        EffectiveRates rates)
    {
        var gross = basicSalaryMinor + allowanceAmountsMinor.Sum();
        var ssnitEmployee = RoundToMinor(basicSalaryMinor * rates.SsnitEmployeeTier1RatePercent / 100m);
        var tier2 = RoundToMinor(basicSalaryMinor * rates.Tier2EmployeeRatePercent / 100m);
        var ssnitEmployer = RoundToMinor(basicSalaryMinor * rates.SsnitEmployerRatePercent / 100m);

        // Allowances are taxable, but employee contributions reduce the taxable amount. Extra
        // deductions do not reduce it.
        var taxableIncome = gross - ssnitEmployee - tier2;
        var paye = CalculatePaye(taxableIncome, rates.PayeBandsJson);

        var net = gross - ssnitEmployee - tier2 - paye - deductionAmountsMinor.Sum();

        return new LineResult(gross, ssnitEmployee, tier2, ssnitEmployer, paye, net);
    }

    private static long CalculatePaye(long taxableIncomeMinor, string payeBandsJson)
    {
        // Zero or negative taxable income means no PAYE, and the JSON is not parsed.
        if (taxableIncomeMinor <= 0) return 0;

        List<PayeBand> bands;
        try
        {
            bands = JsonSerializer.Deserialize<List<PayeBand>>(payeBandsJson) ?? [];
        }
        catch (JsonException)
        {
            // Malformed band JSON gives zero tax, not an error.
            return 0;
        }

        long tax = 0;
        // Example: bands 0–100000 at 0% and 100000–none at 10% with income 150000 give 0 +
        // (150000−100000)×10% = 5000.
        foreach (var band in bands.OrderBy(b => b.FromMinor))
        {
            // Because the bands are sorted, no later band can start below the income once this one
            // does not.
            if (taxableIncomeMinor <= band.FromMinor) break;
            var upper = band.ToMinor ?? long.MaxValue;
            var taxableInBand = Math.Min(taxableIncomeMinor, upper) - band.FromMinor;
            if (taxableInBand > 0)
            {
                tax += RoundToMinor(taxableInBand * band.RatePercent / 100m);
            }
        }
        return tax;
    }

    /// <summary>
    /// Each component is rounded on its own with halves away from zero, so the sum can differ from
    /// rounding the total.
    /// </summary>
    private static long RoundToMinor(decimal value) =>
        (long)Math.Round(value, MidpointRounding.AwayFromZero);

    private record PayeBand(long FromMinor, long? ToMinor, decimal RatePercent);
}
