using Microsoft.EntityFrameworkCore.Design;

namespace ZenbeZo.Core.Data;

/// <summary>
/// Lets the EF CLI build the context without a device — the database here is never
/// opened, only the model is read, and the key never matters: <c>options</c> only has
/// to be well formed (32 bytes, right passphrase text).
/// </summary>
public sealed class LiteDesignTimeFactory : IDesignTimeDbContextFactory<LiteDbContext>
{
    /// <summary>
    /// The file is named but never opened. An all-zero 32-byte key only has to be well formed so
    /// the options can be built.
    /// </summary>
    public LiteDbContext CreateDbContext(string[] args) =>
        new(LiteDatabase.Options(Path.Combine(Path.GetTempPath(), "zenbezo-design-time.db"), new byte[32]));
}
