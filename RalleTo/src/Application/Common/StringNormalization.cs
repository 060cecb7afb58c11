/*
 * Trims optional strings, returning null when they are blank, and drops values that do not look
 * like an email address.
 */
namespace RalleTo.Application.Common;

using System.Text.RegularExpressions;

public static class StringNormalization
{
    private static readonly Regex EmailPattern = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

    public static string? TrimToNull(this string? value)
    {
        var trimmed = value?.Trim();
        return string.IsNullOrWhiteSpace(trimmed) ? null : trimmed;
    }

    /// <summary>Trims and returns null when the value is not a plausible email.</summary>
    public static string? TrimToValidEmailOrNull(this string? value)
    {
        var trimmed = TrimToNull(value);
        return trimmed is not null && EmailPattern.IsMatch(trimmed) ? trimmed : null;
    }
}
