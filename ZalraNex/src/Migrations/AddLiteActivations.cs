#nullable disable
#pragma warning disable CA1861

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261104152416_AddLiteActivations")]
    public partial class AddLiteActivations : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // LicenceId is a plain uuid column. The database does not check it against
            // LiteLicences, and nothing cascades from a deleted licence.
            migrationBuilder.CreateTable(
                name: "LiteActivations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    LicenceId = table.Column<Guid>(type: "uuid", nullable: false),
                    InstallationId = table.Column<Guid>(type: "uuid", nullable: false),
                    FingerprintHash = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    AppVersion = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: true),
                    LastCheckInAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    DeactivatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LiteActivations", x => x.Id);
                });

            // Status is text of at most 16 characters, so a longer status name fails on insert.
            // Currency holds at most three characters, and AmountMinor is in minor units.
            migrationBuilder.CreateTable(
                name: "LiteLicences",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Reference = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    LicenceKey = table.Column<string>(type: "character varying(40)", maxLength: 40, nullable: true),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    BuyerName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    SchoolName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Phone = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: true),
                    AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    Currency = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: false),
                    Status = table.Column<string>(type: "character varying(16)", maxLength: 16, nullable: false),
                    PaidAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    KeyEmailedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LiteLicences", x => x.Id);
                });

            // Not unique, so the same licence and installation pair may appear in several rows.
            // The leading LicenceId also serves lookups by licence alone.
            migrationBuilder.CreateIndex(
                name: "IX_LiteActivations_LicenceId_InstallationId",
                table: "LiteActivations",
                columns: new[] { "LicenceId", "InstallationId" });

            // Not unique, so one email may own several licences.
            migrationBuilder.CreateIndex(
                name: "IX_LiteLicences_Email",
                table: "LiteLicences",
                column: "Email");

            // Unique yet nullable. PostgreSQL treats NULLs as distinct, so any number of licences
            // can lack a key, while an issued key cannot repeat.
            migrationBuilder.CreateIndex(
                name: "IX_LiteLicences_LicenceKey",
                table: "LiteLicences",
                column: "LicenceKey",
                unique: true);

            // Reference is required, and no two licences may share it.
            migrationBuilder.CreateIndex(
                name: "IX_LiteLicences_Reference",
                table: "LiteLicences",
                column: "Reference",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No foreign key links the two tables, so either drop order works.
            migrationBuilder.DropTable(
                name: "LiteLicences");

            migrationBuilder.DropTable(
                name: "LiteActivations");
        }
    }
}
