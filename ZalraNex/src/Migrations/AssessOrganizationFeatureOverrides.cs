/*
 * Adds twelve nullable columns to the AssessOrganizations table in PostgreSQL: seven boolean and
 * five integer. Down removes the same twelve columns. EF Core runs Up when the database is brought
 * forward past this migration, and Down when it is rolled back before it. The DbContext attribute
 * ties the migration to AppDbContext, and the Migration attribute's id sets its place in the
 * ordered migration history. The columns do not depend on each other, so their order inside each
 * method does not change the resulting schema.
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
    [Migration("20261010075903_AssessOrganizationFeatureOverrides")]
    public partial class AssessOrganizationFeatureOverrides : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each column has the PostgreSQL type "boolean" or "integer", is nullable and has no
            // default. Rows already in the table therefore hold NULL here, not false. A stored
            // NULL stays distinct from a stored false.
            migrationBuilder.AddColumn<bool>(
                name: "ConfirmationEmailsEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "CustomColourEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "ExcelExportEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "FileUploadsEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);

            // This is the first of the five integer columns. Like the booleans, it is nullable, so
            // existing rows hold NULL rather than 0 after the upgrade.
            migrationBuilder.AddColumn<int>(
                name: "IncludedSeatsPerMonthOverride",
                table: "AssessOrganizations",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "LogoEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MaxCandidatesPerSittingOverride",
                table: "AssessOrganizations",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MaxPapersOverride",
                table: "AssessOrganizations",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MaxSittingsOverride",
                table: "AssessOrganizations",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MaxStaffUsersOverride",
                table: "AssessOrganizations",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "PaperScoreGridEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);

            // This is the last of the twelve additions. Any column added to Up needs a matching
            // DropColumn in Down, or a rollback would leave it behind.
            migrationBuilder.AddColumn<bool>(
                name: "PrintedSlipsEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops exactly the twelve columns that Up added, on the same table. Any values
            // written into them after the upgrade are lost when the migration is rolled back.
            migrationBuilder.DropColumn(
                name: "ConfirmationEmailsEnabledOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "CustomColourEnabledOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "ExcelExportEnabledOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "FileUploadsEnabledOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "IncludedSeatsPerMonthOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "LogoEnabledOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "MaxCandidatesPerSittingOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "MaxPapersOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "MaxSittingsOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "MaxStaffUsersOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "PaperScoreGridEnabledOverride",
                table: "AssessOrganizations");

            // After this final drop, AssessOrganizations no longer has any of the columns that Up
            // added.
            migrationBuilder.DropColumn(
                name: "PrintedSlipsEnabledOverride",
                table: "AssessOrganizations");
        }
    }
}
