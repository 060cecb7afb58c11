/*
 * Changes the ExamCandidates schema: Up adds an optional Notes column capped at 2000 characters
 * and a unique index on school, academic year, exam type and index number, and Down removes both
 * in reverse order.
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
    [Migration("20260926134414_AddExamCandidateNotesAndUniqueIndexNumber")]
    public partial class AddExamCandidateNotesAndUniqueIndexNumber : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing rows simply get NULL and need no default.
            migrationBuilder.AddColumn<string>(
                name: "Notes",
                table: "ExamCandidates",
                type: "character varying(2000)",
                maxLength: 2000,
                nullable: true);

            // The filter makes the index partial, so uniqueness applies only to candidates with an
            // IndexNumber; creation fails if existing rows already share all four values.
            migrationBuilder.CreateIndex(
                name: "IX_ExamCandidates_SchoolId_AcademicYearId_ExamType_IndexNumber",
                table: "ExamCandidates",
                columns: new[] { "SchoolId", "AcademicYearId", "ExamType", "IndexNumber" },
                unique: true,
                filter: "\"IndexNumber\" IS NOT NULL");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_ExamCandidates_SchoolId_AcademicYearId_ExamType_IndexNumber",
                table: "ExamCandidates");

            migrationBuilder.DropColumn(
                name: "Notes",
                table: "ExamCandidates");
        }
    }
}
