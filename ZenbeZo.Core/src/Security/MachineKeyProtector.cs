namespace ZenbeZo.Core.Security;

/// <summary>
/// Protects data with a secret that lives on this PC.
/// </summary>
public interface IMachineKeyProtector
{
    /// <summary>
    /// Unprotect takes the bytes that Protect returned.
    /// </summary>
    byte[] Protect(byte[] data);

    byte[] Unprotect(byte[] data);
}

/// <summary>
/// Where the machine secret sits.
/// </summary>
public interface IMachineSecretStore
{
    /// <summary>
    /// Returns the existing secret, or creates one when none is stored.
    /// </summary>
    byte[] GetOrCreate();
}
