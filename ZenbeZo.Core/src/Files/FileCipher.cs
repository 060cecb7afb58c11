using System.Security.Cryptography;

namespace ZenbeZo.Core.Files;

/// <summary>
/// Seals the files kept beside the database (AES-GCM under the file key), so they are as useless
/// to a thief as the database itself. The key file and the keyed machine protector seal with it
/// too. A sealed value is nonce, tag and ciphertext.
/// </summary>
public static class FileCipher
{
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public static byte[] Seal(byte[] key, ReadOnlySpan<byte> content)
    {
        var output = new byte[NonceSize + TagSize + content.Length];
        RandomNumberGenerator.Fill(output.AsSpan(0, NonceSize));
        using var aes = new AesGcm(key, TagSize);
        aes.Encrypt(output.AsSpan(0, NonceSize), content, output.AsSpan(NonceSize + TagSize), output.AsSpan(NonceSize, TagSize));
        return output;
    }

    /// <summary>Throws a CryptographicException for a file that was not sealed with this key or was altered.</summary>
    public static byte[] Open(byte[] key, ReadOnlySpan<byte> sealedContent)
    {
        if (sealedContent.Length < NonceSize + TagSize)
        {
            throw new CryptographicException("The file is damaged.");
        }

        var plain = new byte[sealedContent.Length - NonceSize - TagSize];
        using var aes = new AesGcm(key, TagSize);
        aes.Decrypt(sealedContent[..NonceSize], sealedContent[(NonceSize + TagSize)..], sealedContent.Slice(NonceSize, TagSize), plain);
        return plain;
    }
}
