/*
 * Adds the database schema for AI credits. Up creates a pack catalogue table and a
 * per-organization usage ledger, then adds nullable credit and pack columns to invoices, an AI
 * flag to plans, and a balance plus two nullable overrides to organizations. Down removes the same
 * tables and columns. Column types such as uuid, character varying and timestamp with time zone
 * are PostgreSQL types.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261008213816_AddAssessAiCredits")]
    public partial class AddAssessAiCredits : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // PriceMajor is numeric(10,2), so it allows at most 8 digits before the point and 2
            // after; the largest value is 99999999.99. Only the primary key is declared here, so
            // Name and Credits have no uniqueness or range check in the database.
            migrationBuilder.CreateTable(
                name: "AssessAiPacks",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Credits = table.Column<int>(type: "integer", nullable: false),
                    PriceMajor = table.Column<decimal>(type: "numeric(10,2)", precision: 10, scale: 2, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    IsHighlighted = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessAiPacks", x => x.Id);
                });

            // Source is capped at 10 characters and Feature at 40. UserId is nullable, so a usage
            // row can be stored without a user. RefundedAt stays null until a value is written to
            // it.
            migrationBuilder.CreateTable(
                name: "AssessAiUsages",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Source = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: true),
                    Feature = table.Column<string>(type: "character varying(40)", maxLength: 40, nullable: false),
                    Credits = table.Column<int>(type: "integer", nullable: false),
                    RefundedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessAiUsages", x => x.Id);
                    // With Cascade, deleting a row in AssessOrganizations also deletes every usage
                    // row whose OrganizationId points to it.
                    table.ForeignKey(
                        name: "FK_AssessAiUsages_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Nullable, so existing invoices stay valid and read null for this column.
            migrationBuilder.AddColumn<int>(
                name: "AssessAiCredits",
                table: "Invoices",
                type: "integer",
                nullable: true);

            // The column is added without a foreign key constraint, so the database does not check
            // its values against AssessAiPacks.Id.
            migrationBuilder.AddColumn<Guid>(
                name: "AssessAiPackId",
                table: "Invoices",
                type: "uuid",
                nullable: true);

            // Non-null with a default of false, so every existing plan row receives false when the
            // column is added.
            migrationBuilder.AddColumn<bool>(
                name: "AiEnabled",
                table: "AssessPlans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Same approach as AiEnabled: existing organizations start with a balance of 0.
            migrationBuilder.AddColumn<int>(
                name: "AiCreditBalance",
                table: "AssessOrganizations",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Nullable, so existing organizations read null here until a value is set.
            migrationBuilder.AddColumn<bool>(
                name: "AiEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "AiMonthlyCreditsOverride",
                table: "AssessOrganizations",
                type: "integer",
                nullable: true);

            // OrganizationId is the leading column, so queries that filter by organization and
            // filter or sort by CreatedAt can use this index. It also covers lookups on the
            // foreign key column alone.
            migrationBuilder.CreateIndex(
                name: "IX_AssessAiUsages_OrganizationId_CreatedAt",
                table: "AssessAiUsages",
                columns: new[] { "OrganizationId", "CreatedAt" });

            // These two calls run after the columns exist and name exactly the two columns added
            // with a defaultValue. No other column in Up has a default.
            migrationBuilder.DropBackfillDefaults("AssessOrganizations", "AiCreditBalance");
            migrationBuilder.DropBackfillDefaults("AssessPlans", "AiEnabled");
        }

        /// <summary>
        /// Reverses the AI credit schema: drops both AI tables, then the AI columns on invoices,
        /// plans and organizations. Every value stored in them is discarded.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Packs are dropped before the Invoices.AssessAiPackId column, so any key between them
            // goes with the table first.
            migrationBuilder.DropTable(
                name: "AssessAiPacks");

            // Dropping the table also removes its foreign key and the OrganizationId/CreatedAt
            // index, so neither needs its own drop call.
            migrationBuilder.DropTable(
                name: "AssessAiUsages");

            migrationBuilder.DropColumn(
                name: "AssessAiCredits",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "AssessAiPackId",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "AiEnabled",
                table: "AssessPlans");

            // Every stored balance is lost. Running Up again resets each organization to 0.
            migrationBuilder.DropColumn(
                name: "AiCreditBalance",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "AiEnabledOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "AiMonthlyCreditsOverride",
                table: "AssessOrganizations");
        }
    }
}
