/*
 * Works out how much platform commission is still owed on a payment, in minor currency units. It
 * takes the platform's percentage fee and subtracts Hubtel's percentage fee, which is capped, and
 * the result never goes below zero.
 */
namespace EvvoRix.Payments;

public static class HubtelCommissionCalculator
{
    public static long CalculateOwedMinor(
        long amountMinor,
        decimal platformFeePercent,
        decimal hubtelFeePercent,
        decimal hubtelFeeCapMajor)
    {
        if (amountMinor <= 0)
        {
            return 0;
        }

        long hubtelFeeCapMinor = (long)Math.Round(hubtelFeeCapMajor * 100, MidpointRounding.AwayFromZero);
        // Each fee is rounded half away from zero, and Hubtel's fee is capped. For example, 10000
        // minor at 3% platform fee and 1% Hubtel fee with a cap of 10 major gives a cap of 1000, a
        // Hubtel fee of min(100, 1000) = 100, a platform fee of 300, and 200 owed.
        long hubtelFee = Math.Min(
            (long)Math.Round(amountMinor * hubtelFeePercent / 100, MidpointRounding.AwayFromZero),
            hubtelFeeCapMinor);
        long platformFee = (long)Math.Round(amountMinor * platformFeePercent / 100, MidpointRounding.AwayFromZero);

        return Math.Max(0, platformFee - hubtelFee);
    }

    /// <summary>
    /// Reads the platform percent from PaystackSettings and Hubtel's percent and cap from
    /// HubtelSettings.
    /// </summary>
    public static long CalculateOwedMinor(long amountMinor, PaystackSettings platformFeeSettings, HubtelSettings hubtelSettings)
        => CalculateOwedMinor(
            amountMinor,
            platformFeeSettings.PlatformFeePercent,
            hubtelSettings.FeePercent,
            hubtelSettings.FeeCapMajor);
}
