using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261006095218_AddTenantSlugRegistry")]
    public partial class AddTenantSlugRegistry : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Slugs for every owner share this one table. OwnerId has no foreign key, so it is not
            // checked against any table, and Kind is capped at 20 characters.
            migrationBuilder.CreateTable(
                name: "TenantSlugs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Slug = table.Column<string>(type: "text", nullable: false),
                    Kind = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    OwnerId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TenantSlugs", x => x.Id);
                });

            // With a unique index on Slug alone, a slug can be held once across all kinds and
            // owners, and a second insert of the same text is rejected. Plain text compares
            // case-sensitively.
            migrationBuilder.CreateIndex(
                name: "IX_TenantSlugs_Slug",
                table: "TenantSlugs",
                column: "Slug",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes the index and every registered slug.
            migrationBuilder.DropTable(
                name: "TenantSlugs");
        }
    }
}
