using System.Diagnostics;
using System.Security.Cryptography;

namespace ZenbeZo.Core.Security;

/// <summary>
/// Keeps the machine secret in the macOS keychain, through the system's <c>security</c> tool.
/// </summary>
public sealed class MacKeychainSecretStore : IMachineSecretStore
{
    private const string Tool = "/usr/bin/security";
    private const string Service = "ZenbeZo machine key";
    private const string Account = "ZenbeZo";

    private readonly object _gate = new();
    private byte[]? _secret;

    public byte[] GetOrCreate()
    {
        lock (_gate)
        {
            if (_secret is not null)
            {
                return _secret;
            }

            var (found, stored) = Run("find-generic-password", "-s", Service, "-a", Account, "-w");
            if (found)
            {
                return _secret = Convert.FromBase64String(stored.Trim());
            }

            var secret = RandomNumberGenerator.GetBytes(32);
            var (added, _) = Run("add-generic-password", "-s", Service, "-a", Account, "-w", Convert.ToBase64String(secret), "-U");
            if (!added)
            {
                throw new CryptographicException("The machine key could not be stored in the keychain.");
            }

            return _secret = secret;
        }
    }

    private static (bool Succeeded, string Output) Run(params string[] arguments)
    {
        var start = new ProcessStartInfo(Tool) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (var argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }

        using var process = Process.Start(start) ?? throw new CryptographicException("The keychain tool could not be started.");
        var output = process.StandardOutput.ReadToEnd();
        process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode == 0, output);
    }
}
