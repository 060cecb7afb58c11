using Microsoft.AspNetCore.DataProtection;

namespace RalleTo.Application.Payments;

/// <summary>
/// Encrypts and decrypts school Hubtel API secrets with ASP.NET Core Data Protection.
/// </summary>
public class HubtelSecretProtector : IHubtelSecretProtector
{
    private readonly IDataProtector _protector;

    public HubtelSecretProtector(IDataProtectionProvider provider)
    {
        // Stable purpose string — never rename this once any secret has been encrypted with
        // it, or every existing ciphertext becomes undecryptable.
        _protector = provider.CreateProtector("SchoolHubtelAccount.ApiSecret");
    }

    public string Protect(string apiSecret) => _protector.Protect(apiSecret);

    /// <summary>
    /// This throws if the ciphertext was altered, or if it was made under a different purpose or
    /// key ring.
    /// </summary>
    public string Unprotect(string encryptedApiSecret) => _protector.Unprotect(encryptedApiSecret);
}
