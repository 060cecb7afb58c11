using System.Security.Cryptography;

namespace ZenbeZo.Core.Security;

/// <summary>
/// Authenticated encryption (AES-GCM) under the 32-byte secret an <see cref="IMachineSecretStore"/>
/// keeps. The output is nonce, tag and ciphertext; anything altered fails to unprotect.
/// </summary>
public sealed class KeyedMachineKeyProtector(IMachineSecretStore secrets) : IMachineKeyProtector
{
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public byte[] Protect(byte[] data)
    {
        var output = new byte[NonceSize + TagSize + data.Length];
        var nonce = output.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(secrets.GetOrCreate(), TagSize);
        aes.Encrypt(nonce, data, output.AsSpan(NonceSize + TagSize), output.AsSpan(NonceSize, TagSize));
        return output;
    }

    public byte[] Unprotect(byte[] data)
    {
        if (data.Length < NonceSize + TagSize)
        {
            throw new CryptographicException("The protected data is too short.");
        }

        var plain = new byte[data.Length - NonceSize - TagSize];
        using var aes = new AesGcm(secrets.GetOrCreate(), TagSize);
        aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
        return plain;
    }
}
