namespace RalleTo.Application.Common;

using System.Linq;

/// <summary>
/// Canonical phone rule: exactly ten digits.
/// </summary>
public static class PhoneNumbers
{
    public const int Length = 10;

    /// <summary>
    /// Null fails. No normalisation happens here, so spaces or a leading + make a number invalid.
    /// </summary>
    public static bool IsValid(string? phone) => phone?.Length == Length && phone.All(char.IsDigit);
}
