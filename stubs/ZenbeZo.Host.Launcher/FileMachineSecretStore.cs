// Stand-in for the operating system's key store, which Linux does not have: the machine secret
// that KeyedMachineKeyProtector encrypts under is kept in a file in the store folder, readable by
// its owner only. It protects nothing against someone who can read that folder.
using System.Security.Cryptography;
using ZenbeZo.Core.Security;

namespace ZenbeZo.Host.Launcher;

public sealed class FileMachineSecretStore(string storeFolder) : IMachineSecretStore
{
    private readonly object _gate = new();

    private string SecretPath => Path.Combine(storeFolder, "zenbezo.machine-secret");

    public byte[] GetOrCreate()
    {
        lock (_gate)
        {
            if (File.Exists(SecretPath))
            {
                return File.ReadAllBytes(SecretPath);
            }

            Directory.CreateDirectory(storeFolder);
            var secret = RandomNumberGenerator.GetBytes(32);
            File.WriteAllBytes(SecretPath, secret);
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(SecretPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
            return secret;
        }
    }
}
