using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using EvvoRix.PhoneNumbers;

namespace RalleTo.Application.Assess;

/// <summary>
/// Phone handling for Assess organizations. Ghana is the functional market —
/// a domestic number is stored in local form (0XXXXXXXXX, the form Hubtel,
/// Paystack and SMS all use). Any other country keeps its number in
/// international form (+countrycode...), which takes "Enter with country code".
/// </summary>
public static class AssessPhone
{
    public const string GhanaCountry = "GH";

    private static readonly Regex LocalGhana = new("^0\\d{9}$", RegexOptions.Compiled);
    private static readonly Regex International = new(@"^\+[1-9]\d{6,14}$", RegexOptions.Compiled);

    /// <summary>
    /// A blank or missing country counts as Ghana, so callers that never set a country get
    /// local-form validation.
    /// </summary>
    public static string NormaliseCountry(string? country)
        => string.IsNullOrWhiteSpace(country) ? GhanaCountry : country.Trim().ToUpperInvariant();

    public static bool IsGhana(string? country) => NormaliseCountry(country) == GhanaCountry;

    /// <summary>Phone shapes that can receive SMS.</summary>
    public static bool CanSms([NotNullWhen(true)] string? phone) => phone is not null && LocalGhana.IsMatch(phone);

    /// <summary>
    /// The shapes worth trying when matching an inbound sender — kept in every
    /// plausible form rather than normalised, so an SMS from a number the admin
    /// typed differently still lands on the right organization.
    /// </summary>
    public static IReadOnlyList<string> SearchPatterns(string input)
    {
        // Only digits and '+' survive, so "+233 24-400" becomes "+23324400".
        var raw = new string(input.Where(c => char.IsDigit(c) || c == '+').ToArray());
        var digits = new string(raw.Where(char.IsDigit).ToArray());

        var patterns = new List<string>();
        // Fewer than three digits gives an empty list rather than patterns that would match too
        // much.
        if (digits.Length < 3) return patterns;

        patterns.Add(raw);
        // Turns 233244000000 into the local form 0244000000.
        if (digits.StartsWith("233", StringComparison.Ordinal) && digits.Length > 3) patterns.Add("0" + digits[3..]);
        if (digits.StartsWith('0'))
        {
            patterns.Add(digits);
            // Turns 0244000000 into +233244000000.
            patterns.Add("+233" + digits[1..]);
        }
        patterns.Add(digits);
        // Duplicates are dropped, since raw often already equals the digit-only form.
        return patterns.Where(p => p.Length >= 3).Distinct().ToList();
    }

    /// <summary>
    /// Normalises <paramref name="raw"/> for <paramref name="country"/>, or
    /// returns null with a human-readable reason.
    /// </summary>
    public static (string? Normalised, string? Error) Normalise(string? country, string? raw)
    {
        var input = raw?.Trim() ?? string.Empty;

        if (IsGhana(country))
        {
            // An empty number is not an error in either branch; it clears the phone.
            if (input.Length == 0) return (null, null);
            var local = GhanaPhoneNumber.ToLocal(input);
            return LocalGhana.IsMatch(local)
                ? (local, null)
                : (null, "Enter a valid Ghana phone number, like 0244000000.");
        }

        if (input.Length == 0) return (null, null);
        // Spaces, hyphens, dots and parentheses are stripped, so "+1 (415) 555-0123" becomes
        // "+14155550123" before the E.164-style check.
        var compact = Regex.Replace(input, @"[\s\-().]", string.Empty);
        return International.IsMatch(compact)
            ? (compact, null)
            : (null, "Enter the phone number with its country code, like +14155550123.");
    }
}
