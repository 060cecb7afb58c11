using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using ZenbeZo.Core.Security;
using RalleTo.Domain.Entities;
using ZalraNex.Database;

namespace ZenbeZo.Core.Data;

/// <summary>
/// Creating, opening and keying the school database.
///
/// The whole file is encrypted on disk (SQLCipher, via Microsoft.Data.Sqlite + SQLitePCLRaw). Every connection must present the 32-byte
/// database key — provisioning supplies it, and from then on the file is
/// useless without it, so stealing the drive gets a thief nothing.</summary>
public static class LiteDatabase
{
    /// <summary>1,000,000 — the value stored as "unlimited" for the student and staff overrides.
    /// A NULL override falls back to the plan's limit rather than meaning unlimited, and Lite is
    /// offline with no billing, so it stores 1,000,000 explicitly rather than NULL.</summary>
    public const int Unlimited = 1000000;

    /// <summary>
    /// SQLitePCLRaw needs its native provider registered once before any connection opens; the
    /// static constructor does that before Options, BackupTo or Open can run.
    /// </summary>
    static LiteDatabase() => Batteries_V2.Init();

    /// <summary>Options for the school file, keyed open. USE THIS, NEVER<br/>
    /// <c>new LiteDbContext(new DbContextOptions...)</c> — without the key SQLCipher can't decrypt
    /// a single page and every query fails.</summary>
    public static DbContextOptions<AppDbContext> Options(string databasePath, byte[] databaseKey)
    {
        // The key reaches SQLCipher as the connection's Password, so every connection built here
        // opens the file already keyed.
        var cs = new SqliteConnectionStringBuilder
        {
            DataSource = databasePath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Password = KeyEnvelope.ToPassphrase(databaseKey),
        }.ToString();

        // Migrations are looked up in the assembly that holds LiteDbContext, even though the
        // options are typed for AppDbContext.
        return new DbContextOptionsBuilder<AppDbContext>()
            .UseSqlite(cs, o => o.MigrationsAssembly(typeof(LiteDbContext).Assembly.FullName))
            .Options;
    }

    /// <summary>
    /// Builds the same keyed string as Options. BackupTo gives it to both ends, so the copy comes
    /// out encrypted under the same key as the source.
    /// </summary>
    private static string ConnectionString(string path, byte[] databaseKey) =>
        new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Password = KeyEnvelope.ToPassphrase(databaseKey),
        }.ToString();

    /// <summary>Copies the school database to another file under the same key. Uses SQLite's backup
    /// API rather than a file copy.</summary>
    public static void BackupTo(LiteStorePaths paths, byte[] databaseKey, string destinationFile)
    {
        using var source = new SqliteConnection(ConnectionString(paths.DatabasePath, databaseKey));
        using var destination = new SqliteConnection(ConnectionString(destinationFile, databaseKey));
        try
        {
            source.Open();
            destination.Open();
            // The backup API copies pages through an open connection, so the copy is consistent
            // even while other connections are using the source.
            source.BackupDatabase(destination);
        }
        finally
        {
            // Closing and clearing the pool leaves no open handle on the destination file.
            destination.Close();
            // Close alone puts the handle back into the pool. Clearing the pool closes it for
            // real, so the backup file can be moved or deleted straight away.
            SqliteConnection.ClearPool(destination);
            source.Close();
        }
    }

    public static LiteDbContext Open(LiteStorePaths paths, byte[] databaseKey) => new(Options(paths.DatabasePath, databaseKey));

    /// <summary>
    /// Brings the school file up to the model. This is the library's job, because the file is opened elsewhere too,
    /// so every consumer gets a current schema.
    ///
    /// Migrations are applied where the assembly has any; otherwise the schema is created. Afterwards the
    /// stored count limits are removed.
    /// </summary>
    public static async Task EnsureSchemaAsync(LiteDbContext db, CancellationToken cancellationToken = default)
    {
        // The schema comes from migrations when there are any. EnsureCreated only creates a
        // database that doesn't exist yet and never changes one that does, so that path can't
        // upgrade an older file.
        if (db.Database.GetMigrations().Any())
            await db.Database.MigrateAsync(cancellationToken);
        else
            await db.Database.EnsureCreatedAsync(cancellationToken);

        // This runs after the schema step, so the override columns exist before they are updated.
        await RemoveCountLimitsAsync(db, cancellationToken);
    }

    /// <summary>
    /// Existing schools can already have finite or NULL counts stored. Changing the constant alone
    /// cannot repair those stored rows, so startup brings them onto the Lite "no count limits" rule.
    /// </summary>
    public static async Task RemoveCountLimitsAsync(LiteDbContext db, CancellationToken cancellationToken = default)
    {
        // A single UPDATE that bypasses the change tracker. Rows already at or above Unlimited on
        // both columns are left alone, so a second run matches no rows. A matching row gets both
        // columns set to Unlimited, even if only one was too low.
        await db.Schools
            .Where(s => s.MaxActiveStudentsOverride == null
                     || s.MaxActiveStudentsOverride < Unlimited
                     || s.MaxStaffOverride == null
                     || s.MaxStaffOverride < Unlimited)
            .ExecuteUpdateAsync(u => u
                .SetProperty(s => s.MaxActiveStudentsOverride, Unlimited)
                .SetProperty(s => s.MaxStaffOverride, Unlimited),
                cancellationToken);
    }

    /// <summary>True if the path holds something with the right key. Returns false — it does NOT
    /// throw — for a wrong key: the pages decrypt to noise under any other key, and SQLite reports
    /// that as an error.</summary>
    public static async Task<bool> CanOpenAsync(LiteStorePaths paths, byte[] databaseKey, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(paths.DatabasePath)) return false;
        // Only SqliteException becomes false. Any other exception, such as a cancellation, still
        // propagates.
        try
        {
            await using var db = Open(paths, databaseKey);
            await db.Database.OpenConnectionAsync(cancellationToken);
            await using var look = db.Database.GetDbConnection().CreateCommand();
            look.CommandText = "select count(*) from sqlite_master";
            // Opening alone doesn't prove the key. Reading sqlite_master forces the first page to
            // decrypt, and a wrong key fails here.
            await look.ExecuteScalarAsync(cancellationToken);
            return true;
        }
        catch (SqliteException) { return false; }
    }
}
