using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace RalleTo.Application.LiteLicences;

/// <summary>
/// Signs a Lite licence's claims into a compact token (base64url payload + "." + base64url ECDsa signature) and
/// verifies such a token offline against the matching public key.
/// </summary>
public static class LiteLicenceToken
{
    /// <summary>Signs <paramref name="claims"/> with the ECDsa private key into a compact token.</summary>
    public static string Sign(LiteLicenceClaims claims, ECDsa privateKey)
    {
        var payload = Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims, Json));
        // The signature covers the base64url text of the payload, not the raw JSON bytes, so
        // verification must hash exactly the first segment as sent.
        var signature = privateKey.SignData(Encoding.ASCII.GetBytes(payload), HashAlgorithmName.SHA256);
        return payload + "." + Base64Url(signature);
    }

    /// <summary>Verifies a token's signature offline using the ECDsa public key (base64 SPKI).</summary>
    public static bool TryVerify(string? token, string publicKeyBase64, out LiteLicenceClaims claims)
    {
        // On every failure path the caller gets an empty claims object, never null.
        claims = new LiteLicenceClaims();
        try
        {
            // A token needs exactly one dot with both sides non-empty; null, blank or extra
            // segments fail here before any key import.
            var parts = token?.Trim().Split('.');
            if (parts is null || parts.Length != 2 || parts[0].Length == 0 || parts[1].Length == 0)
                return false;

            using var ecdsa = ECDsa.Create();
            ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKeyBase64), out _);
            // Signature is checked before the payload is decoded, so claims from an unsigned or
            // altered payload are never returned.
            if (!ecdsa.VerifyData(Encoding.ASCII.GetBytes(parts[0]), FromBase64Url(parts[1]), HashAlgorithmName.SHA256))
                return false;

            var decoded = JsonSerializer.Deserialize<LiteLicenceClaims>(FromBase64Url(parts[0]), Json);
            if (decoded is null) return false;
            claims = decoded;
            return true;
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException or JsonException or ArgumentException)
        {
            return false; // malformed / tampered / wrong key → reject
        }
    }

    private static string Base64Url(byte[] data) =>
        Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static byte[] FromBase64Url(string text)
    {
        var s = text.Replace('-', '+').Replace('_', '/');
        // Restores the padding base64url drops: a 22-character segment gets 2 '=' to reach 24, a
        // multiple of 4.
        return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
    }

    /// <summary>
    /// Web defaults use camelCase names, so signing and verifying must share these options to agree
    /// on the JSON.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
}
