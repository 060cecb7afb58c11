/*
 * Adds a nullable boolean column to Schools and a required boolean column to Plans, then runs a
 * helper on the Plans column; rolling back drops both.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260920113449_AddAiDraftingFeatureGate")]
    public partial class AddAiDraftingFeatureGate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because it is nullable, existing school rows get null and no default is needed.
            migrationBuilder.AddColumn<bool>(
                name: "AiDraftingEnabledOverride",
                table: "Schools",
                type: "boolean",
                nullable: true);

            // Being non-nullable, the column needs a value for rows already in Plans, so each gets
            // false.
            migrationBuilder.AddColumn<bool>(
                name: "AiDraftingEnabled",
                table: "Plans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // This runs after the AddColumn above because it names the column that call creates.
            migrationBuilder.DropBackfillDefaults("Plans", "AiDraftingEnabled");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any values stored in them.
            migrationBuilder.DropColumn(
                name: "AiDraftingEnabledOverride",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "AiDraftingEnabled",
                table: "Plans");
        }
    }
}
