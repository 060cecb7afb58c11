using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;

namespace RalleTo.Application.Assess;

// Event door passes: an expiry signed together with the event's door
// token, so a valid pass gets in nowhere but that event's doors. Pass
// format: base64url(int64 BE expiry seconds) + base64url(24-byte
// HMAC-SHA256 of "{doorToken}|{seconds}").
public static class AssessDoorPass
{
    /// <summary>
    /// The HMAC-SHA256 output is cut from 32 bytes to 24, which gives 32 base64url characters.
    /// </summary>
    private const int SignatureBytes = 24;

    public static string Make(string doorToken, DateTimeOffset expires, byte[] key)
    {
        // Sub-second precision is dropped, so a pass expires on a whole second.
        var seconds = expires.ToUnixTimeSeconds();
        Span<byte> raw = stackalloc byte[8];
        BinaryPrimitives.WriteInt64BigEndian(raw, seconds);
        return Encode(raw) + Encode(Sign(doorToken, seconds, key));
    }

    public static bool IsValid(
        string? pass, string doorToken, DateTimeOffset now, byte[] key)
    {
        // A well-formed pass is 11 + 32 = 43 characters. The bounds only reject input that is
        // clearly out of range before any decoding.
        if (string.IsNullOrEmpty(pass) || pass.Length is < 12 or > 128) return false;
        // Unpadded base64url lengths: 8 bytes -> 11 chars, 24 bytes -> 32.
        if (pass.Length <= 11) return false;
        var rawExpiry = Decode(pass[..11]);
        // Everything after the first 11 characters is the signature. Its decoded length must be
        // exactly 24 bytes.
        var sig = Decode(pass[11..]);
        if (rawExpiry is not { Length: 8 } || sig is not { Length: SignatureBytes })
            return false;
        var seconds = BinaryPrimitives.ReadInt64BigEndian(rawExpiry);
        // The signature covers both the door token and the expiry, so changing either one, or
        // presenting the pass at another event, fails here. The comparison is constant-time.
        if (!CryptographicOperations.FixedTimeEquals(Sign(doorToken, seconds, key), sig))
            return false;
        // Expiry is exclusive: at the exact expiry second the pass no longer works.
        return DateTimeOffset.FromUnixTimeSeconds(seconds) > now;
    }

    /// <summary>The pass key, derived from a secret with a purpose
    /// label.</summary>
    public static byte[] DeriveKey(string secret) =>
        HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), "assess-event-door-v1"u8.ToArray());

    /// <summary>
    /// The string "{doorToken}|{seconds}" uses the decimal seconds, the same value the expiry bytes
    /// encode.
    /// </summary>
    private static byte[] Sign(string doorToken, long seconds, byte[] key) =>
        HMACSHA256.HashData(key,
            Encoding.UTF8.GetBytes($"{doorToken}|{seconds}"))[..SignatureBytes];

    private static string Encode(ReadOnlySpan<byte> bytes) =>
        Convert.ToBase64String(bytes)
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static byte[]? Decode(string text)
    {
        try
        {
            var s = text.Replace('-', '+').Replace('_', '/');
            // Pads back to a multiple of 4. An input of 11 characters gets one '='.
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            return Convert.FromBase64String(s);
        }
        catch (FormatException) { return null; }
    }
}
