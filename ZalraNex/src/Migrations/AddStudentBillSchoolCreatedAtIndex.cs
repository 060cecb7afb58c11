/*
 * Adds a composite index on StudentBills with SchoolId as the leading column and CreatedAt second,
 * so lookups that filter by school and then order or range over creation time can use one index.
 * Down reverses the change.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260828221450_AddStudentBillSchoolCreatedAtIndex")]
    public partial class AddStudentBillSchoolCreatedAtIndex : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Índice compuesto por SchoolId y CreatedAt
            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_SchoolId_CreatedAt",
                table: "StudentBills",
                columns: new[] { "SchoolId", "CreatedAt" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The name must match the one given in Up. Only the index is dropped, so the table and
            // its data stay unchanged.
            migrationBuilder.DropIndex(
                name: "IX_StudentBills_SchoolId_CreatedAt",
                table: "StudentBills");
        }
    }
}
