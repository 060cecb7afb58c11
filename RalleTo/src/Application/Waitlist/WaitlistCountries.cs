using System.Globalization;

namespace RalleTo.Application.Waitlist;

/// <summary>
/// Country choices for the expansion waitlist: ISO 3166-1 alpha-2 codes with their English names,
/// plus "XX" for a country not in the list.
/// </summary>
public static class WaitlistCountries
{
    public const string Other = "XX";

    public static IReadOnlyDictionary<string, string> Names { get; } = BuildNames();

    /// <summary>
    /// Upper-cased, trimmed code when it is a known choice; otherwise null.
    /// </summary>
    public static string? Normalise(string? code)
    {
        var trimmed = code?.Trim().ToUpperInvariant();
        return trimmed is not null && Names.ContainsKey(trimmed) ? trimmed : null;
    }

    /// <summary>
    /// The display name of a code, or the code itself when it is unknown.
    /// </summary>
    public static string NameOf(string? code) =>
        code is not null && Names.TryGetValue(code, out var name) ? name : code ?? string.Empty;

    private static Dictionary<string, string> BuildNames()
    {
        var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
        {
            RegionInfo region;
            try { region = new RegionInfo(culture.Name); }
            catch (ArgumentException) { continue; }
            // Only two-letter alphabetic ISO codes are countries; numeric UN regions are skipped.
            if (region.TwoLetterISORegionName.Length == 2 && region.TwoLetterISORegionName.All(char.IsLetter))
                names.TryAdd(region.TwoLetterISORegionName.ToUpperInvariant(), region.EnglishName);
        }
        names[Other] = "Other";
        return names;
    }
}
