/*
 * Adds a unique filtered index on AcademicYears.SchoolId that covers only rows where IsCurrent is
 * true, so each school can hold at most one current academic year; Down removes it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260830133413_AddSingleCurrentAcademicYearPerSchoolIndex")]
    public partial class AddSingleCurrentAcademicYearPerSchoolIndex : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Uniqueness applies only to rows matching the filter: school 5 may keep many past
            // years, but inserting a second IsCurrent row for school 5 fails.
            migrationBuilder.CreateIndex(
                name: "IX_AcademicYears_SchoolId",
                table: "AcademicYears",
                column: "SchoolId",
                unique: true,
                filter: "\"IsCurrent\" = true");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The name must match the one created in Up.
            migrationBuilder.DropIndex(
                name: "IX_AcademicYears_SchoolId",
                table: "AcademicYears");
        }

        public AddSingleCurrentAcademicYearPerSchoolIndex()
        {
        }
    }
}
