/*
 * Signs licence claims with a P-256 key generated per test and checks that only the matching
 * public key reads them back. Signing runs either through LiteLicenceSigner, which reads a base64
 * PKCS#8 key from configuration, or directly through LiteLicenceToken.Sign. Tokens are payload and
 * signature joined by a dot, and each altered or malformed form must fail TryVerify.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.LiteLicences;

namespace RalleTo.Tests;

/// <summary>
/// The server-side signer with a key this test makes for itself, and the offline reading the Lite
/// app does with the public half.
/// </summary>
public class LiteLicenceTests
{
    /// <summary>
    /// One set of claims shared by every test, so a round trip can compare whole records.
    /// </summary>
    private static readonly LiteLicenceClaims Claims = new()
    {
        LicenceId = Guid.NewGuid(),
        CustomerName = "Ama Mensah",
        SchoolName = "Greenwood Academy",
        InstallationId = Guid.NewGuid(),
        IssuedAt = new DateTimeOffset(2025, 1, 1, 8, 0, 0, TimeSpan.Zero),
        ValidUntil = new DateTimeOffset(2026, 1, 1, 8, 0, 0, TimeSpan.Zero),
        CheckInBy = new DateTimeOffset(2025, 1, 31, 8, 0, 0, TimeSpan.Zero),
        GraceDays = 14,
        MaxActivations = 2,
    };

    /// <summary>
    /// The key is read from LiteLicence:SigningKey, and null is allowed so a missing key can be
    /// tested.
    /// </summary>
    private static LiteLicenceSigner Signer(string? signingKey) => new(new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?> { ["LiteLicence:SigningKey"] = signingKey })
        .Build());

    [Fact]
    public void Signed_licence_reads_back_only_with_the_matching_public_key()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        using var otherKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var publicKey = Convert.ToBase64String(key.ExportSubjectPublicKeyInfo());

        var token = Signer(Convert.ToBase64String(key.ExportPkcs8PrivateKey())).Sign(Claims);

        Assert.True(LiteLicenceToken.TryVerify(token, publicKey, out var read));
        Assert.Equal(Claims, read);

        Assert.False(LiteLicenceToken.TryVerify(token, Convert.ToBase64String(otherKey.ExportSubjectPublicKeyInfo()), out read));
        // A failed check leaves the out value as empty claims, not a partial read.
        Assert.Equal(new LiteLicenceClaims(), read);
        // The built-in public key does not match the key this test made.
        Assert.False(LiteLicenceToken.TryVerify(token, LiteLicencePublicKey.Base64, out _));
    }

    [Fact]
    public void Altered_or_malformed_licence_is_refused()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var publicKey = Convert.ToBase64String(key.ExportSubjectPublicKeyInfo());
        var token = LiteLicenceToken.Sign(Claims, key);
        var (payload, signature) = (token.Split('.')[0], token.Split('.')[1]);
        var altered = LiteLicenceToken.Sign(Claims with { MaxActivations = 50 }, key).Split('.')[0];

        // Covers a payload from other claims under the old signature, an empty signature, an extra
        // dotted part, a signature that is not base64, and a null token.
        Assert.False(LiteLicenceToken.TryVerify(altered + "." + signature, publicKey, out _));
        Assert.False(LiteLicenceToken.TryVerify(payload + ".", publicKey, out _));
        Assert.False(LiteLicenceToken.TryVerify(token + "." + signature, publicKey, out _));
        Assert.False(LiteLicenceToken.TryVerify(payload + ".!!!", publicKey, out _));
        Assert.False(LiteLicenceToken.TryVerify(null, publicKey, out _));
    }

    [Theory]
    [InlineData(null)]
    [InlineData(" ")]
    [InlineData("###")]
    public void Signer_without_a_key_signs_nothing(string? signingKey)
    {
        // A missing, blank or unreadable key makes Sign return null instead of throwing.
        Assert.Null(Signer(signingKey).Sign(Claims));
    }
}
