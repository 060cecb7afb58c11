namespace RalleTo.Application.Payments;

/// <summary>Symmetric encryption-at-rest for stored Hubtel API secrets.</summary>
public interface IHubtelSecretProtector
{
    /// <summary>Encrypts the secret.</summary>
    string? Protect(string? apiSecret);

    /// <summary>Decrypts the secret.</summary>
    string? Unprotect(string? encryptedApiSecret);
}
