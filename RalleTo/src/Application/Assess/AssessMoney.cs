namespace RalleTo.Application.Assess;

/// <summary>Fee, limits and unit conversions for ticket sales. Amounts in minor units.</summary>
public static class AssessMoney
{
    /// <summary>
    /// 25 per thousand is 2.5%.
    /// </summary>
    public const int FeePermille = 25;
    public const int HoldDays = 2;
    public const long MinPriceMinor = 100;
    public const long MaxPriceMinor = 500000;
    public const long MinWithdrawalMinor = 2000;

    public static readonly TimeSpan LinkLife = TimeSpan.FromHours(2);
    public static readonly TimeSpan HoldUnpaid = TimeSpan.FromDays(7);

    /// <summary>The platform fee, rounded up to the next minor unit.</summary>
    public static long Fee(long amountMinor)
    {
        // Adding 999 before dividing rounds any fraction up: 1000 gives 25, 1001 gives 26
        // (25.025), 100 gives 3 (2.5).
        return (amountMinor * FeePermille + 999) / 1000;
    }

    /// <summary>
    /// What the guest pays, the fee, and what the organisation is credited. When the
    /// organisation pays the fee it comes out of the price; otherwise it is added on top.
    /// </summary>
    public static (long TotalMinor, long FeeMinor, long CreditMinor) Split(long amountMinor, bool organisationPaysFee)
    {
        var fee = Fee(amountMinor);
        if (!organisationPaysFee)
        {
            return (amountMinor + fee, fee, amountMinor);
        }
        // The credit is clamped at zero so a price smaller than its fee never credits a negative
        // amount. Example: 1000 gives (1000, 25, 975); a guest-paid fee gives (1025, 25, 1000).
        return (amountMinor, fee, Math.Max(0, amountMinor - fee));
    }

    public static decimal ToMajor(long minor)
    {
        // Assumes 100 minor units per major unit: 1234 gives 12.34.
        return minor / 100m;
    }

    public static long ToMinor(decimal major)
    {
        // Halves round away from zero, so 12.345 becomes 1235 and -0.005 becomes -1; digits beyond
        // the third decimal are dropped after rounding.
        return (long)Math.Round(major * 100m, 0, MidpointRounding.AwayFromZero);
    }
}
