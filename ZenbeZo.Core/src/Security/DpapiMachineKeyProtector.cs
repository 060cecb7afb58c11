using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace ZenbeZo.Core.Security;

/// <summary>
/// Windows DPAPI, machine scope: what it protects unprotects only on this PC.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class DpapiMachineKeyProtector : IMachineKeyProtector
{
    private static readonly byte[] Entropy = "ZenbeZo machine key"u8.ToArray();

    public byte[] Protect(byte[] data) => ProtectedData.Protect(data, Entropy, DataProtectionScope.LocalMachine);

    public byte[] Unprotect(byte[] data) => ProtectedData.Unprotect(data, Entropy, DataProtectionScope.LocalMachine);
}
