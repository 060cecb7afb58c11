using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using RalleTo.Domain.Entities;
using ZalraNex.Database;

namespace ZenbeZo.Core.Data;

/// <summary>
/// The school DB — the same EF Core model the server uses — plus the local-only
/// tables the server lacks, trimmed to the tables Lite keeps.
/// </summary>
public partial class LiteDbContext(DbContextOptions<AppDbContext> options) : AppDbContext(options)
{
    // StudentBill's concurrency token, under the xmin name. SQLite has no transaction-id column,
    // so Lite supplies its own local monotonic value.
    private const string RowVersionColumn = "xmin";

    public DbSet<LiteUser> LiteUsers => Set<LiteUser>();
    public DbSet<LiteAuditEntry> LiteAuditEntries => Set<LiteAuditEntry>();
    public DbSet<LiteInstallation> LiteInstallations => Set<LiteInstallation>();
    public DbSet<LiteTeacherAssignment> LiteTeacherAssignments => Set<LiteTeacherAssignment>();

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // The base model is built first, so TrimToScope sees every server entity and the Lite
        // entities configured below.
        base.OnModelCreating(builder);

        builder.Entity<LiteUser>(u =>
        {
            u.Property(x => x.Username).HasMaxLength(40).IsRequired();
            u.Property(x => x.UsernameKey).HasMaxLength(40).IsRequired();
            u.Property(x => x.Template).HasMaxLength(40);
            // Unique across the school. It is matched on UsernameKey so
            // trailing whitespace and case can never fork one account into two.
            u.HasIndex(x => x.UsernameKey).IsUnique();
            // One account per SchoolUser at most.
            u.HasIndex(x => x.SchoolUserId).IsUnique();
            // Keep the relationship explicit instead of letting EF invent a shadow foreign key.
            u.HasOne(x => x.SchoolUser).WithMany()
                .HasForeignKey(x => x.SchoolUserId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        builder.Entity<LiteAuditEntry>(a =>
        {
            a.Property(x => x.ActorName).HasMaxLength(200).IsRequired();
            a.Property(x => x.Action).HasMaxLength(80).IsRequired();
            a.Property(x => x.Detail).HasMaxLength(2000);
            a.Property(x => x.PreviousHash).HasMaxLength(64).IsRequired();
            a.Property(x => x.Hash).HasMaxLength(64).IsRequired();
            // The sequence is the chain's order whatever the rows are sorted by.
            a.HasIndex(x => x.Sequence).IsUnique();
        });

        builder.Entity<LiteInstallation>(i =>
        {
            i.Property(x => x.AppVersion).HasMaxLength(40);
        });

        builder.Entity<LiteTeacherAssignment>(a =>
        {
            a.Property(x => x.Kind).HasMaxLength(20).IsRequired();
            a.HasIndex(x => x.SchoolUserId);
            // Deleting the teacher, class or subject removes its assignments with it.
            a.HasOne<SchoolUser>().WithMany().HasForeignKey(x => x.SchoolUserId).OnDelete(DeleteBehavior.Cascade);
            // With cascades from class and subject as well as from the teacher, deleting any one
            // of them removes the matching assignment rows.
            a.HasOne<ClassRoom>().WithMany().HasForeignKey(x => x.ClassRoomId).OnDelete(DeleteBehavior.Cascade);
            a.HasOne<Subject>().WithMany().HasForeignKey(x => x.SubjectId).OnDelete(DeleteBehavior.Cascade);
        });

        // ── billing row version ──────────────────────────────────────────
        // RowVersion is a NON-GENERATED property the APPLICATION bumps, not a database-stamped xmin:
        // 1 on insert, +1 on every save.
        builder.Entity<StudentBill>()
            .Property<uint>(RowVersionColumn)
            .IsConcurrencyToken()
            .ValueGeneratedNever();

        // ── scope exclusion ──────────────────────────────────────────────
        TrimToScope(builder);
    }

    /// <summary>Stamps the billing row version before every save, so every save path is covered.</summary>
    private void BumpRowVersions()
    {
        // Only StudentBill entries are stamped. Unchanged or deleted bills keep their version, so
        // a delete is still checked against the version that was loaded.
        foreach (var entry in ChangeTracker.Entries<StudentBill>())
        {
            if (entry.State == EntityState.Added)
                entry.Property(RowVersionColumn).CurrentValue = 1u;
            else if (entry.State == EntityState.Modified)
                entry.Property(RowVersionColumn).CurrentValue = (uint)entry.Property(RowVersionColumn).OriginalValue + 1u;
        }
    }

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        // Both sync and async save entry points stamp versions, because both go through these
        // overrides.
        BumpRowVersions();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        BumpRowVersions();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    private static void TrimToScope(ModelBuilder builder)
    {
        var model = builder.Model;

        // The roots are the scope plus the Lite-owned tables.
        var roots = LiteModelScope.Current.Concat(new[]
        {
            typeof(LiteUser), typeof(LiteAuditEntry), typeof(LiteInstallation), typeof(LiteTeacherAssignment),
        });

        // Keep every root and every principal reachable from it through foreign keys.
        var keep = new HashSet<IMutableEntityType>();
        var work = new Queue<IMutableEntityType>();
        foreach (var clr in roots)
        {
            // A listed type missing from the model fails the model build at once instead of
            // dropping the table silently.
            var e = model.FindEntityType(clr) ?? throw new InvalidOperationException($"{clr.Name} is listed for Lite but is not in the model.");
            if (keep.Add(e)) work.Enqueue(e);
        }
        while (work.Count > 0)
        {
            var e = work.Dequeue();
            // Only principals are followed, never dependents. A kept table keeps what it points
            // to, but tables that point at it are dropped unless they are reached some other way.
            foreach (var fk in e.GetForeignKeys())
                if (keep.Add(fk.PrincipalEntityType)) work.Enqueue(fk.PrincipalEntityType);
        }

        // Everything else leaves the model.
        foreach (var drop in model.GetEntityTypes().Where(t => !keep.Contains(t)).Select(t => t.ClrType).ToList())
            builder.Ignore(drop);
    }

    /// <summary>Every DateTimeOffset property is stored through <c>UtcTicksConverter</c>.</summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        base.ConfigureConventions(configurationBuilder);

        // Stores every DateTimeOffset through one converter, so every such column is read and
        // written in the same way.
        configurationBuilder.Properties<DateTimeOffset>().HaveConversion<UtcTicksConverter>();
    }
}
