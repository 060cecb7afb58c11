namespace ZalraNex.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

// Backfills the public slug namespace for a live database: registers each School's
// current slug and reserves the legacy segment names.
//
// Runs in one transaction: if it fails, the DB rolls back and the database is left unchanged.
[DbContext(typeof(AppDbContext))]
[Migration("20261006095248_BackfillTenantSlugRegistry")]
public partial class BackfillTenantSlugRegistry : Migration
{


    /// <summary>
    /// Deletes every School and Reserved row, including ones created after Up by the application,
    /// not just the rows this migration inserted.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder) =>
        migrationBuilder.Sql("DELETE FROM \"TenantSlugs\" WHERE \"Kind\" IN ('School', 'Reserved');");
    /// <summary>
    /// School slugs are inserted before reserved words, so a school already using a reserved word
    /// keeps it and the reserved insert skips that word. Slugs are lowercased; two schools
    /// differing only in case collapse to one row, the later skipped.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Idempotent: a retried/manual run must not fail on a row that already exists.
        migrationBuilder.Sql(
            """
            INSERT INTO "TenantSlugs" ("Id", "Slug", "Kind", "OwnerId", "CreatedAt")
            SELECT gen_random_uuid(), lower("Slug"), 'School', "Id", now()
            FROM "Schools"
            ON CONFLICT ("Slug") DO NOTHING;

            INSERT INTO "TenantSlugs" ("Id", "Slug", "Kind", "OwnerId", "CreatedAt")
            SELECT gen_random_uuid(), w, 'Reserved', '00000000-0000-0000-0000-000000000000'::uuid, now()
            FROM unnest(ARRAY[
                'www', 'api', 'app', 'admin', 'console', 'desk', 'portal', 'assess', 'assessment', 'status',
                'landing', 'mail', 'smtp', 'cdn', 'static', 'assets', 'docs', 'blog', 'ftp', 'hubs',
                'login', 'logout', 'signup', 'register', 'apply', 'onboard', 'auth', 'account', 'billing',
                'dashboard', 'settings', 'pricing', 'plans', 'help', 'support', 'about', 'contact', 'terms',
                'privacy', 'health', 'public', 'platform', 's', 'renvovex'
            ]) AS w
            ON CONFLICT ("Slug") DO NOTHING;
            """);
    }
}
