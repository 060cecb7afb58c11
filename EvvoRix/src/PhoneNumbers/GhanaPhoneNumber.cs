/*
 * Converts Ghanaian phone numbers between local form (a leading 0 and ten digits) and
 * international form (country code 233 with twelve digits and no plus). Both methods first strip
 * out every non-digit. Input that fits neither shape is returned as the bare digits.
 */
using System.Linq;

namespace EvvoRix.PhoneNumbers;

public static class GhanaPhoneNumber
{
    private const string CountryCode = "233";

    public static string ToLocal(string raw)
    {
        string digits = new([.. raw.Where(char.IsDigit)]);

        // For example, "+233 24 123 4567" becomes "233241234567", which is twelve digits, so it
        // returns "0241234567".
        return digits.StartsWith(CountryCode, StringComparison.Ordinal) && digits.Length == 12
            ? "0" + digits[3..]
            : digits;
    }

    public static string ToInternational(string local)
    {
        string digits = new([.. local.Where(char.IsDigit)]);

        // For example, "024-123-4567" becomes "0241234567", which returns "233241234567".
        if (digits.StartsWith("0", StringComparison.Ordinal) && digits.Length == 10)
            return CountryCode + digits[1..];

        if (digits.StartsWith(CountryCode, StringComparison.Ordinal) && digits.Length == 12)
            return digits;

        return digits;
    }
}
