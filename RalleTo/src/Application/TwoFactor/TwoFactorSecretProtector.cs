using Microsoft.AspNetCore.DataProtection;

namespace RalleTo.Application.TwoFactor;

/// <summary>
/// Encrypts and decrypts authenticator (TOTP) secrets with ASP.NET Core Data Protection, for
/// platform admins and school users alike.
/// </summary>
public class TwoFactorSecretProtector : ITwoFactorSecretProtector
{
    private readonly IDataProtector _protector;

    public TwoFactorSecretProtector(IDataProtectionProvider provider)
    {
        // Stable purpose string — never rename this once any secret has been encrypted with
        // it, or every existing ciphertext becomes undecryptable.
        _protector = provider.CreateProtector("TwoFactorCredential.Secret");
    }

    public string Protect(string secret) => _protector.Protect(secret);

    public string Unprotect(string encryptedSecret) => _protector.Unprotect(encryptedSecret);
}
