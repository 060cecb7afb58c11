/*
 * Schema migration for a PostgreSQL database that swaps several single-column indexes for
 * composite ones led by the same column, adds new indexes on Students, StudentBills, Staff and
 * AuthSessions, and adds a nullable Schools.SetupCompletedAt timestamp. Up drops the old indexes,
 * adds the column, fills it with raw SQL, then creates the new indexes. Down undoes this: it drops
 * the new indexes and the column, then recreates the old single-column indexes. The fill step
 * reads and writes the new column, so it must stay after AddColumn.
 */
#nullable disable
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;
#pragma warning restore CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260820204452_PerformanceIndexesAndSetupLatch")]
    public partial class PerformanceIndexesAndSetupLatch : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each index dropped here has a composite replacement below whose first column is the
            // same (SchoolId or ClassRoomId), so queries filtering on that column alone still have
            // an index to use.
            migrationBuilder.DropIndex(
                name: "IX_StudentRemarks_SchoolId",
                table: "StudentRemarks");

            migrationBuilder.DropIndex(
                name: "IX_StudentAssessments_SchoolId",
                table: "StudentAssessments");

            migrationBuilder.DropIndex(
                name: "IX_Enrollments_ClassRoomId",
                table: "Enrollments");

            migrationBuilder.DropIndex(
                name: "IX_Enrollments_SchoolId",
                table: "Enrollments");

            migrationBuilder.DropIndex(
                name: "IX_AttendanceRecords_SchoolId",
                table: "AttendanceRecords");

            // Nullable with no default, so every existing school starts with NULL and the update
            // below decides which rows get a value.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "SetupCompletedAt",
                table: "Schools",
                type: "timestamp with time zone",
                nullable: true);

            // Only schools that already have at least one row in Terms are marked as set up, using
            // their own CreatedAt. For example, a school with two terms gets SetupCompletedAt =
            // CreatedAt, and a school with no terms stays NULL. The IS NULL guard keeps an
            // existing value from being overwritten if this statement runs against rows that are
            // already filled.
            migrationBuilder.Sql(@"
                UPDATE ""Schools"" s
                SET ""SetupCompletedAt"" = s.""CreatedAt""
                WHERE s.""SetupCompletedAt"" IS NULL
                  AND EXISTS (SELECT 1 FROM ""Terms"" t WHERE t.""SchoolId"" = s.""Id"");");

            migrationBuilder.CreateIndex(
                name: "IX_Students_SchoolId_CurrentClassId",
                table: "Students",
                columns: ["SchoolId", "CurrentClassId"]);

            migrationBuilder.CreateIndex(
                name: "IX_Students_SchoolId_Status",
                table: "Students",
                columns: ["SchoolId", "Status"]);

            migrationBuilder.CreateIndex(
                name: "IX_StudentRemarks_SchoolId_Status",
                table: "StudentRemarks",
                columns: ["SchoolId", "Status"]);

            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_SchoolId_Status",
                table: "StudentBills",
                columns: ["SchoolId", "Status"]);

            migrationBuilder.CreateIndex(
                name: "IX_StudentAssessments_SchoolId_Status",
                table: "StudentAssessments",
                columns: ["SchoolId", "Status"]);

            migrationBuilder.CreateIndex(
                name: "IX_Staff_SchoolId_Status",
                table: "Staff",
                columns: ["SchoolId", "Status"]);

            // The leading ClassRoomId takes over for the dropped IX_Enrollments_ClassRoomId, and
            // the second column narrows lookups to one academic year.
            migrationBuilder.CreateIndex(
                name: "IX_Enrollments_ClassRoomId_AcademicYearId",
                table: "Enrollments",
                columns: ["ClassRoomId", "AcademicYearId"]);

            migrationBuilder.CreateIndex(
                name: "IX_Enrollments_SchoolId_AcademicYearId",
                table: "Enrollments",
                columns: ["SchoolId", "AcademicYearId"]);

            // Single-column index on ExpiresAt that is not scoped by SchoolId, so expiry-time
            // filters across all sessions can use it.
            migrationBuilder.CreateIndex(
                name: "IX_AuthSessions_ExpiresAt",
                table: "AuthSessions",
                column: "ExpiresAt");

            migrationBuilder.CreateIndex(
                name: "IX_AttendanceRecords_SchoolId_Date",
                table: "AttendanceRecords",
                columns: ["SchoolId", "Date"]);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops the ten indexes that Up created, by the same names and tables, before the
            // column is removed and the old indexes are restored.
            migrationBuilder.DropIndex(
                name: "IX_Students_SchoolId_CurrentClassId",
                table: "Students");

            migrationBuilder.DropIndex(
                name: "IX_Students_SchoolId_Status",
                table: "Students");

            migrationBuilder.DropIndex(
                name: "IX_StudentRemarks_SchoolId_Status",
                table: "StudentRemarks");

            migrationBuilder.DropIndex(
                name: "IX_StudentBills_SchoolId_Status",
                table: "StudentBills");

            migrationBuilder.DropIndex(
                name: "IX_StudentAssessments_SchoolId_Status",
                table: "StudentAssessments");

            migrationBuilder.DropIndex(
                name: "IX_Staff_SchoolId_Status",
                table: "Staff");

            migrationBuilder.DropIndex(
                name: "IX_Enrollments_ClassRoomId_AcademicYearId",
                table: "Enrollments");

            migrationBuilder.DropIndex(
                name: "IX_Enrollments_SchoolId_AcademicYearId",
                table: "Enrollments");

            migrationBuilder.DropIndex(
                name: "IX_AuthSessions_ExpiresAt",
                table: "AuthSessions");

            migrationBuilder.DropIndex(
                name: "IX_AttendanceRecords_SchoolId_Date",
                table: "AttendanceRecords");

            // Dropping the column discards every SetupCompletedAt value, including any written
            // after Up ran. Reapplying Up only recomputes the value from Terms and CreatedAt.
            migrationBuilder.DropColumn(
                name: "SetupCompletedAt",
                table: "Schools");

            // Recreates the five single-column indexes that Up dropped, with the same names,
            // tables and columns.
            migrationBuilder.CreateIndex(
                name: "IX_StudentRemarks_SchoolId",
                table: "StudentRemarks",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_StudentAssessments_SchoolId",
                table: "StudentAssessments",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_Enrollments_ClassRoomId",
                table: "Enrollments",
                column: "ClassRoomId");

            migrationBuilder.CreateIndex(
                name: "IX_Enrollments_SchoolId",
                table: "Enrollments",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_AttendanceRecords_SchoolId",
                table: "AttendanceRecords",
                column: "SchoolId");
        }

        /// <summary>
        /// Does no work, since every schema change happens in Up and Down.
        /// </summary>
        public PerformanceIndexesAndSetupLatch()
        {
        }
    }
}
