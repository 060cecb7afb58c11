/*
 * Draws numeric codes, passwords and alphanumeric codes from a cryptographic random number
 * generator, and hashes values with SHA-256 for storage.
 */
namespace RalleTo.Application.Common;

using System.Security.Cryptography;
using System.Text;

/// <summary>
/// OTP, SMS password and invite code generation/hashing.
/// OTPs are hashed at rest — never stored plaintext.
/// </summary>
public static class SecureCodeGenerator
{
    /// <summary>
    /// These character sets leave out look-alikes such as I, O, l, o, 0 and 1.
    /// </summary>
    private const string PasswordChars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789!@#$%";
    private const string AlphanumericChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    public static string GenerateNumericCode(int digits = 6)
    {
        // For 6 digits the maximum is 1,000,000, so values 0 to 999999 are drawn. The "000000"
        // format pads with leading zeros, turning 42 into "000042". The digits value must be at
        // most 9 for the maximum to fit in an int.
        var max = (int)Math.Pow(10, digits);
        return RandomNumberGenerator.GetInt32(0, max).ToString(new string('0', digits));
    }

    public static string GeneratePassword(int length = 10)
    {
        var chars = new char[length];
        for (var i = 0; i < length; i++)
        {
            // GetInt32's upper bound is exclusive, so every index in the set can be drawn with
            // equal chance.
            chars[i] = PasswordChars[RandomNumberGenerator.GetInt32(0, PasswordChars.Length)];
        }
        return new string(chars);
    }

    public static string GenerateAlphanumericCode(int length = 12)
    {
        var chars = new char[length];
        for (var i = 0; i < length; i++)
        {
            chars[i] = AlphanumericChars[RandomNumberGenerator.GetInt32(0, AlphanumericChars.Length)];
        }
        return new string(chars);
    }

    /// <summary>SHA-256 hex hash for storing OTPs/secure codes/refresh tokens at rest.</summary>
    public static string Hash(string value) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
}
