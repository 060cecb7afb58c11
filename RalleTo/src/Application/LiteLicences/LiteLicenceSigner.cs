/*
 * Signs licence claims with an ECDSA private key read from configuration as base64 PKCS#8, then
 * leaves building the token to LiteLicenceToken.Sign.
 */
using Microsoft.Extensions.Configuration;
using System.Security.Cryptography;

namespace RalleTo.Application.LiteLicences;

public sealed class LiteLicenceSigner(IConfiguration config) : ILiteLicenceSigner
{
    public string? Sign(LiteLicenceClaims claims)
    {
        var signingKey = config["LiteLicence:SigningKey"];
        // A blank key or the literal "###" gives null rather than a token.
        if (string.IsNullOrWhiteSpace(signingKey) || signingKey == "###") return null;

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportPkcs8PrivateKey(Convert.FromBase64String(signingKey.Trim()), out _);

        return LiteLicenceToken.Sign(claims, ecdsa);
    }
}
