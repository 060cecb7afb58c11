using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261103100855_AssessMoneyOutStepUp")]
    public partial class AssessMoneyOutStepUp : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Codes and payloads are stored only as hashes. Action is capped at 20 characters. No
            // foreign keys are declared, so rows stay if the organization or user is removed.
            migrationBuilder.CreateTable(
                name: "AssessStepUpCodes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    Action = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    PayloadHash = table.Column<string>(type: "text", nullable: false),
                    CodeHash = table.Column<string>(type: "text", nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    FailedAttempts = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessStepUpCodes", x => x.Id);
                });

            // Not unique, so a user may hold several codes in one organization at once. The index
            // serves lookups by organization first, not by user alone.
            migrationBuilder.CreateIndex(
                name: "IX_AssessStepUpCodes_OrganizationId_UserId",
                table: "AssessStepUpCodes",
                columns: new[] { "OrganizationId", "UserId" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Outstanding codes are lost.
            migrationBuilder.DropTable(
                name: "AssessStepUpCodes");
        }
    }
}
