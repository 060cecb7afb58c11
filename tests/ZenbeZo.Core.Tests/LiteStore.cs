/*
 * A test fixture for a store. It makes a fresh temp folder and a machine protector on a random
 * in-memory secret. SetUpAsync runs the real first-run service and then unwraps the data key from
 * the key file it wrote, and Open needs that key. Dispose clears the SQLite pools before it
 * deletes the folder.
 */
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using ZenbeZo.Core.Data;
using ZenbeZo.Core.Security;
using ZenbeZo.Core.Setup;

namespace ZenbeZo.Core.Tests;

/// <summary>A store folder of its own, set up by the real first-run service, deleted afterwards.</summary>
public sealed class LiteStore : IDisposable
{
    public const string OwnerPassword = "owner-pass-1";

    public LiteStore()
    {
        Paths = new LiteStorePaths(Path.Combine(Path.GetTempPath(), "zenbezo-core-" + Guid.NewGuid().ToString("N")));
        Machine = new KeyedMachineKeyProtector(new TestSecret());
    }

    public LiteStorePaths Paths { get; }

    public IMachineKeyProtector Machine { get; }

    public FirstRunResult Setup { get; private set; } = null!;

    public byte[] Key { get; private set; } = null!;

    public async Task<LiteStore> SetUpAsync()
    {
        // Low KDF and password iteration counts keep setup quick.
        var result = await new FirstRunService(Machine, kdfIterations: 1000, passwordIterations: 1000).RunAsync(Paths,
            new FirstRunRequest("Akwaaba Basic School", "Box 1, Kumasi", "Ama Owusu", "ama", OwnerPassword), DateTimeOffset.UtcNow);
        Setup = result.Data!;
        // The key is taken from the written envelope through this fixture's Machine protector, so
        // Open only works after SetUpAsync.
        Key = KeyEnvelope.FromJson(File.ReadAllText(Paths.KeyFilePath))!.UnwrapWithMachine(Machine)!;
        return this;
    }

    public LiteDbContext Open() => LiteDatabase.Open(Paths, Key);

    public void Dispose()
    {
        // Pooled SQLite connections can keep the database file open and block the folder delete.
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(Paths.Root))
        {
            Directory.Delete(Paths.Root, recursive: true);
        }
    }

    public sealed class TestSecret : IMachineSecretStore
    {
        /// <summary>
        /// Each instance draws its own secret, so separate instances hold different secrets.
        /// </summary>
        private readonly byte[] _secret = RandomNumberGenerator.GetBytes(32);

        public byte[] GetOrCreate() => _secret;
    }
}
