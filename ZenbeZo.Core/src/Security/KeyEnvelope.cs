using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ZenbeZo.Core.Files;

namespace ZenbeZo.Core.Security;

/// <summary>
/// The key file: the 32-byte database key wrapped twice, once by the machine protector and once
/// under a key derived (PBKDF2-SHA256) from the recovery key.
/// </summary>
public sealed class KeyEnvelope
{
    private const int KeySize = 32;

    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    public int Version { get; set; } = 1;
    public int KdfIterations { get; set; }
    public string Salt { get; set; } = "";
    public string RecoveryWrapped { get; set; } = "";
    public string MachineWrapped { get; set; } = "";

    public static KeyEnvelope Wrap(byte[] databaseKey, string recoveryKey, IMachineKeyProtector machine, int kdfIterations)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        return new KeyEnvelope
        {
            KdfIterations = kdfIterations,
            Salt = Convert.ToBase64String(salt),
            RecoveryWrapped = Convert.ToBase64String(FileCipher.Seal(Derive(recoveryKey, salt, kdfIterations), databaseKey)),
            MachineWrapped = Convert.ToBase64String(machine.Protect(databaseKey)),
        };
    }

    /// <summary>Null when this machine's protector cannot open the key, e.g. on another computer.</summary>
    public byte[]? UnwrapWithMachine(IMachineKeyProtector machine)
    {
        try
        {
            return machine.Unprotect(Convert.FromBase64String(MachineWrapped));
        }
        catch (Exception exception) when (exception is CryptographicException or FormatException)
        {
            return null;
        }
    }

    /// <summary>Null for a wrong recovery key. The typed key is normalised first.</summary>
    public byte[]? UnwrapWithRecoveryKey(string typedRecoveryKey)
    {
        try
        {
            var key = FileCipher.Open(Derive(RecoveryKey.Normalize(typedRecoveryKey), Convert.FromBase64String(Salt), KdfIterations),
                Convert.FromBase64String(RecoveryWrapped));
            return key.Length == KeySize ? key : null;
        }
        catch (Exception exception) when (exception is CryptographicException or FormatException or ArgumentException)
        {
            return null;
        }
    }

    /// <summary>The text SQLite is keyed with: the 32 key bytes as hex.</summary>
    public static string ToPassphrase(byte[] databaseKey) =>
        databaseKey is { Length: KeySize }
            ? Convert.ToHexString(databaseKey)
            : throw new ArgumentException($"The database key must be {KeySize} bytes.", nameof(databaseKey));

    public string ToJson() => JsonSerializer.Serialize(this, Json);

    /// <summary>Null when the text is not a key file.</summary>
    public static KeyEnvelope? FromJson(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<KeyEnvelope>(json, Json);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static byte[] Derive(string recoveryKey, byte[] salt, int iterations) =>
        Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(recoveryKey), salt, iterations, HashAlgorithmName.SHA256, KeySize);
}
