/*
 * Adds an optional message of up to 1000 characters to both AssessSittings and AssessPapers, and
 * Down drops both columns again.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddAssessCompletionMessage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so existing sittings and papers are left with null;
            // PostgreSQL rejects a longer string rather than cutting it short.
            migrationBuilder.AddColumn<string>(
                name: "CompletionMessage",
                table: "AssessSittings",
                type: "character varying(1000)",
                maxLength: 1000,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CompletionMessage",
                table: "AssessPapers",
                type: "character varying(1000)",
                maxLength: 1000,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any messages stored in them.
            migrationBuilder.DropColumn(
                name: "CompletionMessage",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "CompletionMessage",
                table: "AssessPapers");
        }
    }
}
