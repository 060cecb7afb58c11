using System.Security.Cryptography;
using System.Text;
namespace RalleTo.Application.Assess;

/// <summary>
/// A booking's own link: the booking id and a signature over it. The signature is
/// what makes the link unforgeable, so a customer can change or cancel the booking
/// they hold and no other.
/// </summary>
public static class AssessBookingToken
{
    /// <summary>
    /// If this changes, Length must change with it, and every link already issued stops reading.
    /// </summary>
    private const int SignatureBytes = 24; // 192 bits, above the 128 an HMAC needs
    /// <summary>
    /// The 16 id bytes give 22 unpadded base64 characters and the 24 signature bytes give 32, so 22
    /// + 32 = 54.
    /// </summary>
    public const int Length = 54;

    public static string Make(Guid bookingId, byte[] key)
    {
        // The same Guid byte order is used here, in Sign and in Read's new Guid(raw), so the id
        // round-trips unchanged.
        var raw = bookingId.ToByteArray();
        return Encode(raw) + Encode(Sign(bookingId, key));
    }

    /// <summary>The booking id when the token is genuine, otherwise null.</summary>
    public static Guid? Read(string? token, byte[] key)
    {
        // The length is checked first so the slices below cannot go out of range.
        if (token == null || token.Length != Length) return null;
        var raw = Decode(token[..22]);
        var signature = Decode(token[22..]);
        if (raw is null || raw.Length != 16 || signature is null || signature.Length != SignatureBytes)
            return null;

        var id = new Guid(raw);
        // A fixed-time compare keeps the comparison time from revealing how many leading bytes of
        // a guessed signature match.
        return CryptographicOperations.FixedTimeEquals(Sign(id, key), signature) ? id : null;
    }

    /// <summary>The signing key, derived from a secret so the secret itself is never
    /// used as the key verbatim.</summary>
    public static byte[] DeriveKey(string secret) =>
        HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes("assess-booking-v1"));

    // Cut to 192 bits rather than using the whole digest. That is correct rather than
    // a shortcut: any truncation of an HMAC is still an HMAC, and this keeps the link
    // short enough to work every time it is pasted or shared.
    private static byte[] Sign(Guid bookingId, byte[] key) =>
        HMACSHA256.HashData(key, bookingId.ToByteArray())[..SignatureBytes];

    // URL safe, so the link never needs escaping and nothing mangles it.
    private static string Encode(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static byte[]? Decode(string text)
    {
        try
        {
            var s = text.Replace('-', '+').Replace('_', '/');
            // Restores the padding that Encode trims, up to a multiple of 4. A 22-character id
            // becomes 24 with "==", and the 32-character signature needs none.
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            return Convert.FromBase64String(s);
        }
        catch (FormatException) { return null; }
    }
}
