/*
 * Adds a reserved 'verify' entry to the TenantSlugs table on upgrade and removes it on rollback,
 * using raw PostgreSQL.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20261011155549_ReserveVerifySlug")]
public partial class ReserveVerifySlug : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // ON CONFLICT ("Slug") needs a unique index on Slug; if any row already holds 'verify',
        // the insert is skipped instead of failing.
        migrationBuilder.Sql(
            """
            INSERT INTO "TenantSlugs" ("Id", "Slug", "Kind", "OwnerId", "CreatedAt")
            VALUES (gen_random_uuid(), 'verify', 'Reserved', '00000000-0000-0000-0000-000000000000'::uuid, now())
            ON CONFLICT ("Slug") DO NOTHING;
            """);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Matching on Kind = 'Reserved' leaves in place a non-reserved 'verify' row that blocked
        // the insert.
        migrationBuilder.Sql(
            """
            DELETE FROM "TenantSlugs" WHERE "Slug" = 'verify' AND "Kind" = 'Reserved';
            """);
    }
}
