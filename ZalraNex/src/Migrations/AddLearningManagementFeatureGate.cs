/*
 * Adds a learning-management feature flag to plans and a nullable per-school override of it, and
 * the rollback drops both columns.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261005211607_AddLearningManagementFeatureGate")]
    public partial class AddLearningManagementFeatureGate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing school rows need no value and get NULL.
            migrationBuilder.AddColumn<bool>(
                name: "LearningManagementEnabledOverride",
                table: "Schools",
                type: "boolean",
                nullable: true);

            // The column is non-nullable, so the default of false is what fills it in for every
            // existing plan row.
            migrationBuilder.AddColumn<bool>(
                name: "LearningManagementEnabled",
                table: "Plans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Comes after the AddColumn call because it names the column that call creates.
            migrationBuilder.DropBackfillDefaults("Plans", "LearningManagementEnabled");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns also discards any values stored in them, so rolling back loses
            // them.
            migrationBuilder.DropColumn(
                name: "LearningManagementEnabledOverride",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "LearningManagementEnabled",
                table: "Plans");
        }
    }
}
