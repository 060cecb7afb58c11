using RalleTo.Application.Payroll;

namespace RalleTo.Tests;

/// <summary>
/// The pay rules a payroll run applies to each staff line, with Ghana's published statutory rates:
/// SSNIT Tier 1 employee 5.5%, Tier 2 employee 5%, employer 13%, and GRA's 2024 monthly PAYE bands
/// (GH₵ 490 at 0%, 110 at 5%, 130 at 10%, 3,166.67 at 17.5%, 16,000 at 25%, 30,520 at 30%, the rest
/// at 35%), stored in pesewas as the rate tables hold them.
/// </summary>
public class PayrollTests
{
    private static readonly (long From, long? To, decimal Rate)[] GraBands =
    [
        (0, 49000, 0m), (49000, 60000, 5m), (60000, 73000, 10m), (73000, 389667, 17.5m),
        (389667, 1989667, 25m), (1989667, 5041667, 30m), (5041667, null, 35m),
    ];

    private static string BandsJson(IEnumerable<(long From, long? To, decimal Rate)> bands) =>
        System.Text.Json.JsonSerializer.Serialize(bands.Select(b => new { FromMinor = b.From, ToMinor = b.To, RatePercent = b.Rate }));

    private static PayrollCalculator.EffectiveRates Ghana(string bandsJson) => new(5.5m, 5m, 13m, bandsJson);

    [Fact]
    public void A_line_takes_contributions_on_basic_and_paye_band_by_band_on_the_rest()
    {
        // Basic GH₵ 5,000, allowances 300 + 200, a GH₵ 200 deduction.
        var line = PayrollCalculator.Calculate(500000, [30000, 20000], [20000], Ghana(BandsJson(GraBands)));

        Assert.Equal(550000, line.GrossMinor);
        Assert.Equal(27500, line.SsnitEmployeeTier1Minor);  // 5.5% of basic only
        Assert.Equal(25000, line.Tier2EmployeeMinor);       // 5% of basic only
        Assert.Equal(65000, line.SsnitEmployerMinor);       // 13% of basic only
        // Taxable 4,975.00: 5.50 + 13.00 + 554.17 (17.5% of 3,166.67) + 269.58 (25% of 1,078.33).
        Assert.Equal(84225, line.PayeMinor);
        Assert.Equal(550000 - 27500 - 25000 - 84225 - 20000, line.NetPayMinor);
    }

    [Theory]
    // Taxable 60,000.00 reaches the open 35% band: 5.50 + 13 + 554.17 + 4,000 + 9,156 + 3,354.17.
    [InlineData(1000000, 5105000, 0, "gra", 1708284, 4291716)]
    // Bands stored out of order are taxed in order of their lower bound.
    [InlineData(500000, 50000, 20000, "gra-reversed", 84225, 393275)]
    // Taxable 358.00 sits inside the 0% band.
    [InlineData(40000, 0, 0, "gra", 0, 35800)]
    // Deductions larger than what is left give a negative net; nothing clamps it.
    [InlineData(40000, 0, 100000, "gra", 0, -64200)]
    // Unreadable band JSON charges no tax.
    [InlineData(500000, 50000, 20000, "{bad", 0, 477500)]
    public void Paye_and_net_follow_the_bands(long basic, long allowance, long deduction, string bands, long paye, long net)
    {
        var json = bands switch
        {
            "gra" => BandsJson(GraBands),
            "gra-reversed" => BandsJson(GraBands.Reverse()),
            _ => bands,
        };

        var line = PayrollCalculator.Calculate(basic, [allowance], [deduction], Ghana(json));

        Assert.Equal(paye, line.PayeMinor);
        Assert.Equal(net, line.NetPayMinor);
    }

    [Theory]
    // The comment's own example: pay day 2, 5 days' notice, 29 January falls in next month's window.
    [InlineData("2025-01-29", 2, 5, "2025-02-02", null)]
    [InlineData("2025-01-26", 2, 5, null, null)]
    [InlineData("2025-12-30", 1, 3, "2026-01-01", null)]
    [InlineData("2025-03-10", 10, 0, "2025-03-10", "2025-03-10")]
    [InlineData("2025-03-11", 10, 3, null, null)]
    public void Pay_day_reminder_windows(string today, int payDay, int leadDays, string? window, string? exact)
    {
        var day = DateOnly.Parse(today);

        Assert.Equal(window is null ? null : DateOnly.Parse(window), PayrollScheduleDates.FindMatchingWindow(day, payDay, leadDays));
        Assert.Equal(exact is null ? null : DateOnly.Parse(exact), PayrollScheduleDates.FindExactMatch(day, payDay));
    }
}
