using ZenbeZo.Core.Files;

namespace ZenbeZo.Core.Security;

/// <summary>
/// Authenticated encryption (<see cref="FileCipher"/>) under the 32-byte secret an
/// <see cref="IMachineSecretStore"/> keeps; anything altered fails to unprotect.
/// </summary>
public sealed class KeyedMachineKeyProtector(IMachineSecretStore secrets) : IMachineKeyProtector
{
    public byte[] Protect(byte[] data) => FileCipher.Seal(secrets.GetOrCreate(), data);

    public byte[] Unprotect(byte[] data) => FileCipher.Open(secrets.GetOrCreate(), data);
}
