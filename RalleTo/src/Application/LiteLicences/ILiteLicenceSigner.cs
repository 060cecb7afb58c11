namespace RalleTo.Application.LiteLicences;

/// <summary>Signs a Lite Spark License. The private key is held server-side; the public half ships in the app.</summary>
public interface ILiteLicenceSigner
{
    /// <summary>Returns the license key for the given claims.</summary>
    string Sign(LiteLicenceClaims claims);
}
