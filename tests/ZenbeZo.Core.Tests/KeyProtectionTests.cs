/*
 * Checks the two layers that seal the data key. A machine-keyed protector round-trips bytes and
 * rejects tampered output or output sealed under another secret. A key envelope opens with the
 * same machine protector or with the recovery key.
 */
using System.Security.Cryptography;
using ZenbeZo.Core.Security;

namespace ZenbeZo.Core.Tests;

public class KeyProtectionTests
{
    [Fact]
    public void Keyed_protector_round_trips_and_refuses_altered_data()
    {
        var protector = new KeyedMachineKeyProtector(new LiteStore.TestSecret());
        var secret = RandomNumberGenerator.GetBytes(32);

        var sealedKey = protector.Protect(secret);
        Assert.Equal(secret, protector.Unprotect(sealedKey));
        // The last 32 bytes of the sealed output must differ from the plain key, so the secret is
        // not simply carried in the clear.
        Assert.NotEqual(secret, sealedKey[^32..]);

        // Flipping one bit of the last byte has to make Unprotect throw.
        sealedKey[^1] ^= 1;
        Assert.ThrowsAny<CryptographicException>(() => protector.Unprotect(sealedKey));
        // Each TestSecret draws fresh random bytes, so a second protector cannot open the first
        // one's output.
        Assert.ThrowsAny<CryptographicException>(() => new KeyedMachineKeyProtector(new LiteStore.TestSecret()).Unprotect(protector.Protect(secret)));
    }

    [Fact]
    public void Key_file_opens_with_this_machine_or_the_recovery_key_only()
    {
        var machine = new KeyedMachineKeyProtector(new LiteStore.TestSecret());
        var key = RandomNumberGenerator.GetBytes(32);
        var recovery = RecoveryKey.New();

        var envelope = KeyEnvelope.FromJson(KeyEnvelope.Wrap(key, RecoveryKey.Normalize(recovery), machine, 1000).ToJson())!;

        Assert.Equal(key, envelope.UnwrapWithMachine(machine));
        // A protector on a different secret gets null rather than an exception.
        Assert.Null(envelope.UnwrapWithMachine(new KeyedMachineKeyProtector(new LiteStore.TestSecret())));
        // The recovery key is accepted in lower case with spaces in place of dashes, so unwrapping
        // normalises what it is given.
        Assert.Equal(key, envelope.UnwrapWithRecoveryKey(recovery.ToLowerInvariant().Replace("-", " ")));
        Assert.Null(envelope.UnwrapWithRecoveryKey(RecoveryKey.New()));
    }
}
