/*
 * Creates TwoFactorCredentials, one row per owner and scheme holding an optional encrypted secret,
 * two required flags and an array of recovery code hashes; Down drops the table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddTwoFactorCredentials : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // OwnerId has no foreign key, so the database ties it to no particular table.
            // RecoveryCodeHashes is a PostgreSQL text array and NOT NULL, so a row without codes
            // holds an empty array.
            migrationBuilder.CreateTable(
                name: "TwoFactorCredentials",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Scheme = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    OwnerId = table.Column<Guid>(type: "uuid", nullable: false),
                    SecretEncrypted = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    Required = table.Column<bool>(type: "boolean", nullable: false),
                    RecoveryCodeHashes = table.Column<string[]>(type: "text[]", nullable: false),
                    EnabledAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TwoFactorCredentials", x => x.Id);
                });

            // Unique over the pair: one owner may have rows under two different schemes, but a
            // second row with the same scheme and owner is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_TwoFactorCredentials_Scheme_OwnerId",
                table: "TwoFactorCredentials",
                columns: new[] { "Scheme", "OwnerId" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "TwoFactorCredentials");
        }
    }
}
