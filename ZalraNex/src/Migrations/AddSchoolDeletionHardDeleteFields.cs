/*
 * Schema migration that EF Core applies to AppDbContext's PostgreSQL database, where Up and Down
 * are exact inverses so a rollback restores the previous table shape.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <summary>
    /// Adds the nullable HardDeleteRequestedAt (timestamp with time zone) and
    /// HardDeleteRequestedByAdminId (uuid) columns to SchoolDeletionRequests.
    /// Down() drops both columns again.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20260907193224_AddSchoolDeletionHardDeleteFields")]
    public partial class AddSchoolDeletionHardDeleteFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, rows that already exist receive NULL and the ALTER
            // needs no default value.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "HardDeleteRequestedAt",
                table: "SchoolDeletionRequests",
                type: "timestamp with time zone",
                nullable: true);

            // No foreign key is declared, so the database does not check this id against any other
            // table.
            migrationBuilder.AddColumn<Guid>(
                name: "HardDeleteRequestedByAdminId",
                table: "SchoolDeletionRequests",
                type: "uuid",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards stored values, and re-running Up brings the columns back empty.
            migrationBuilder.DropColumn(
                name: "HardDeleteRequestedAt",
                table: "SchoolDeletionRequests");

            migrationBuilder.DropColumn(
                name: "HardDeleteRequestedByAdminId",
                table: "SchoolDeletionRequests");
        }
    }
}
