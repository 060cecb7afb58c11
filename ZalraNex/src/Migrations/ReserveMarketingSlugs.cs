/*
 * Reserves five marketing slugs in the TenantSlugs table when the migration is applied, and
 * removes those reserved rows when it is rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261011152107_ReserveMarketingSlugs")]
    public partial class ReserveMarketingSlugs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ON CONFLICT skips any slug already in the table, whatever its Kind or owner, so
            // existing rows stay and the insert does not fail on the unique Slug key.
            migrationBuilder.Sql(@"INSERT INTO ""TenantSlugs"" (""Id"", ""Slug"", ""Kind"", ""OwnerId"", ""CreatedAt"")
SELECT gen_random_uuid(), slug, 'Reserved', '00000000-0000-0000-0000-000000000000'::uuid, now()
FROM (VALUES ('templates'), ('template'), ('use-cases'), ('testimonials'), ('try')) AS s(slug)
ON CONFLICT (""Slug"") DO NOTHING;");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The Kind 'Reserved' filter leaves any non-reserved row holding one of these slugs in
            // place.
            migrationBuilder.Sql(@"DELETE FROM ""TenantSlugs""
WHERE ""Kind"" = 'Reserved'
  AND ""Slug"" IN ('templates', 'template', 'use-cases', 'testimonials', 'try');");
        }

        public ReserveMarketingSlugs() {}
    }
}
