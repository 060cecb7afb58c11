namespace RalleTo.Application.LiteLicences;

/// <summary>The public half of the Lite Spark License signing key.</summary>
public static class LiteLicencePublicKey
{
    /// <summary>
    /// Must stay the pair of the signer's private key, since this half ships in the app.
    /// </summary>
    public const string Base64 =
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEP3bZgIOSBFeiYBRtvM5JTL8+djIS5Hv0zTWgfD0+GWrj6+IUtqXnuLRQv10ZscMbp0OSG5DCKR7LE16D0cx6Yw==";
}
