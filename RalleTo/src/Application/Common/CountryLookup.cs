namespace RalleTo.Application.Common;
/// <summary>
/// ISO 3166-1 alpha-2 code → English country name via the framework's <see cref="System.Globalization.RegionInfo"/>. Returns null for unknown codes, the
/// XX/T1 sentinels and invalid input.
/// </summary>
public static class CountryLookup
{
    public static string? FromIsoCode(string? code)
    {
        // Anything but exactly two non-blank characters is rejected before RegionInfo is tried.
        if (string.IsNullOrWhiteSpace(code) || code.Length != 2) return null;
        if (code is "XX" or "T1") return null;
        try
        {
            return new System.Globalization.RegionInfo(code.ToUpperInvariant()).EnglishName;
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}
