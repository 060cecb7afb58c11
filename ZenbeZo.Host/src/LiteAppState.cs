using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using RalleTo.Application.Common;
using ZenbeZo.Core.Data;
using ZenbeZo.Core.Security;

namespace ZenbeZo.Host;

/// <summary>Settings for the host, read at startup.</summary>
public sealed class LiteHostOptions
{
    public string? StorePath { get; set; }

    /// <summary>The public key that licence codes are checked against.</summary>
    public string? LicencePublicKey { get; set; }

    /// <summary>Key-derivation rounds.</summary>
    public int KdfIterations { get; set; } = 600_000;

    /// <summary>Rounds for hashing a login password.</summary>
    public int PasswordIterations { get; set; } = 600_000;

    public int IdleMinutes { get; set; } = 10;

    /// <summary>The address of the API.</summary>
    public string ApiUrl { get; set; } = "https://api.renvovex.com";

    /// <summary>Length of the trial in days.</summary>
    public int TrialDays { get; set; } = 30;
}

/// <summary>Holds the database key; each database context is opened fresh with it.</summary>
public sealed class LiteAppState
{
    private readonly IMachineKeyProtector _machine;
    private readonly LiteHostOptions _options;
    private byte[]? _key;
    private int _unlockFailures;
    private DateTimeOffset _unlockBlockedUntil;
    private readonly object _gate = new();

    public LiteAppState(LiteStorePaths paths, IMachineKeyProtector machine, LiteHostOptions options)
    {
        Paths = paths;
        _machine = machine;
        _options = options;
    }

    public LiteStorePaths Paths { get; }

    /// <summary>
    /// The key for the files kept beside the database, derived from the database key.
    /// </summary>
    public byte[] FileKey()
    {
        var key = _key ?? throw new InvalidOperationException("The database is not open.");
        // The info string fixes the derived key; changing it makes files written with the old one
        // unreadable.
        return HKDF.DeriveKey(HashAlgorithmName.SHA256, key, 32, info: "zenbezo-files-v1"u8.ToArray());
    }

    public LiteStatus Status
    {
        get
        {
            if (!Paths.IsSetUp)
            {
                return LiteStatus.NotSetUp;
            }
            return _key is null ? LiteStatus.Locked : LiteStatus.Ready;
        }
    }

    public void Initialize()
    {
        if (Paths.IsSetUp)
        {
            TryUnlockWithMachine();
        }
    }

    public bool TryUnlockWithMachine()
    {
        var key = ReadEnvelope()?.UnwrapWithMachine(_machine);
        // The envelope must unwrap and also open the database; a key that unwraps but does not
        // open is refused.
        if (key is null || !LiteDatabase.CanOpenAsync(Paths, key).GetAwaiter().GetResult())
        {
            return false;
        }
        Accept(key);
        return true;
    }

    public Result Unlock(string typedRecoveryKey, DateTimeOffset now)
    {
        lock (_gate)
        {
            if (now < _unlockBlockedUntil)
            {
                return Result.Failure("Too many wrong keys. Wait a moment and try again.");
            }
            var envelope = ReadEnvelope();
            var key = envelope?.UnwrapWithRecoveryKey(typedRecoveryKey);
            if (envelope is null || key is null || !LiteDatabase.CanOpenAsync(Paths, key).GetAwaiter().GetResult())
            {
                _unlockFailures++;
                if (_unlockFailures >= 5)
                {
                    // From the fifth failure on the wait doubles: 15s at five, 30s at six, up to
                    // 900s at ten and beyond. Failures are only reset by a success, and attempts
                    // inside the wait are not counted.
                    _unlockBlockedUntil = now.AddSeconds(Math.Min(900, 15 * Math.Pow(2, Math.Min(_unlockFailures - 5, 6))));
                }
                return Result.Failure("That recovery key does not open this database.");
            }

            // Rewriting the key file with the normalised recovery key keeps it matching whichever
            // way the key was typed. The KDF rounds are taken from the old envelope.
            _unlockFailures = 0;
            // Wrap the key again with the recovery key in its normalised spelling.
            File.WriteAllText(
                Paths.KeyFilePath,
                KeyEnvelope.Wrap(key, RecoveryKey.Normalize(typedRecoveryKey), _machine, envelope.KdfIterations).ToJson());
            Accept(key);
            return Result.Success();
        }
    }

    /// <summary>A consistent copy of the open database, for taking away as a backup.</summary>
    public void BackupDatabaseTo(string destinationFile) =>
        LiteDatabase.BackupTo(Paths, _key ?? throw new InvalidOperationException("The database is not open."), destinationFile);

    public void Lock()
    {
        lock (_gate)
        {
            _key = null;
        }
        // Drop pooled connections that were opened with the key.
        SqliteConnection.ClearAllPools();
    }

    public LiteDbContext OpenDatabase() =>
        LiteDatabase.Open(Paths, _key ?? throw new InvalidOperationException("The database is not open."));

    private void Accept(byte[] key)
    {
        using var db = LiteDatabase.Open(Paths, key);
        // The schema is brought up to date before the key is kept, so a failure here leaves the
        // state locked.
        LiteDatabase.EnsureSchemaAsync(db).GetAwaiter().GetResult();
        _key = key;
    }

    private KeyEnvelope? ReadEnvelope() =>
        File.Exists(Paths.KeyFilePath) ? KeyEnvelope.FromJson(File.ReadAllText(Paths.KeyFilePath)) : null;
}
