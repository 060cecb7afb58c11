/*
 * Adds a nullable CancelledByAdminId column to the SchoolDeletionRequests table when applied, and
 * removes it again when rolled back.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260828161646_AddSchoolDeletionRequestCancelledByAdmin")]
    public partial class AddSchoolDeletionRequestCancelledByAdmin : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing rows get null and need no default value.
            migrationBuilder.AddColumn<Guid>(
                name: "CancelledByAdminId",
                table: "SchoolDeletionRequests",
                type: "uuid",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes the column together with any IDs already stored in it.
            migrationBuilder.DropColumn(
                name: "CancelledByAdminId",
                table: "SchoolDeletionRequests");
        }
    }
}
