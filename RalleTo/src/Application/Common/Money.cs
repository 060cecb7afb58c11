namespace RalleTo.Application.Common;

/// <summary>
/// Ghana's monetary system: 1 cedi (GH₵) = 100 pesewas (pesewa). All money persists
/// as whole pesewas (long); cedi amounts exist only at input, display and reporting.
/// </summary>
public static class Money
{
    /// <summary>
    /// Halves round away from zero: 12.345 GH₵ → 1234.5 → 1235 pesewas.
    /// </summary>
    public static long ToMinor(decimal ghs) => (long)Math.Round(ghs * 100m, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Decimal division is exact: 1235 → 12.35.
    /// </summary>
    public static decimal ToMajor(this long pesewas) => pesewas / 100m;

    public static long? ToMinor(decimal? ghs) => ghs is null ? null : ToMinor(ghs.Value);

    public static decimal? ToMajor(long? pesewas) => pesewas is null ? null : ToMajor(pesewas.Value);
}
