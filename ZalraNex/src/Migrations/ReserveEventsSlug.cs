/*
 * Reserves the slug 'events' in TenantSlugs when the migration is applied, and removes that
 * reservation when it is rolled back, using raw PostgreSQL.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    public partial class ReserveEventsSlug : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ON CONFLICT DO NOTHING keeps any existing 'events' row, so the insert does not fail
            // on a duplicate slug.
            migrationBuilder.Sql("INSERT INTO \"TenantSlugs\" (\"Id\", \"Slug\", \"Kind\", \"OwnerId\", \"CreatedAt\")\nVALUES (gen_random_uuid(), 'events', 'Reserved', '00000000-0000-0000-0000-000000000000'::uuid, now())\nON CONFLICT (\"Slug\") DO NOTHING;");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Matching Kind as well deletes only a Reserved row, leaving an 'events' slug of
            // another kind in place.
            migrationBuilder.Sql("DELETE FROM \"TenantSlugs\" WHERE \"Slug\" = 'events' AND \"Kind\" = 'Reserved';");
        }
    }
}
