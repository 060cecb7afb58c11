/*
 * Adds a required boolean column ShowQuestionNumbers to the AssessSittings table when applied, and
 * removes it when rolled back, so that the database schema matches AppDbContext.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261007221015_AddAssessShowQuestionNumbers")]
    public partial class AddAssessShowQuestionNumbers : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows need a value; defaultValue fills every
            // existing row with false.
            migrationBuilder.AddColumn<bool>(
                name: "ShowQuestionNumbers",
                table: "AssessSittings",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.DropBackfillDefaults("AssessSittings", "ShowQuestionNumbers");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops the column, and any values stored in it are lost.
            migrationBuilder.DropColumn(
                name: "ShowQuestionNumbers",
                table: "AssessSittings");
        }
    }
}
