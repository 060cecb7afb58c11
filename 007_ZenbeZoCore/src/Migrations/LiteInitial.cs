using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    /// <summary>
    /// Initial EF migration for the Lite single-school database.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(
        typeof(ZenbeZo.Core.Data.LiteDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20261103120859_LiteInitial")]
    public partial class LiteInitial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped in reverse dependency order, so each referencing table goes
            // before the table it points to. With SQLite foreign keys enforced, moving a drop
            // earlier than its dependents can fail or remove rows through cascades.
            migrationBuilder.DropTable(name: "ActivityLogs");

            migrationBuilder.DropTable(name: "ClassSubjects");

            migrationBuilder.DropTable(name: "FeePayments");

            migrationBuilder.DropTable(name: "FeeTemplateClasses");

            migrationBuilder.DropTable(name: "LiteAuditEntries");

            migrationBuilder.DropTable(name: "LiteInstallations");

            migrationBuilder.DropTable(name: "LiteUsers");

            migrationBuilder.DropTable(name: "ParentStudents");

            migrationBuilder.DropTable(name: "StoredFiles");

            // Subjects goes only after ClassSubjects, which links it to classes.
            migrationBuilder.DropTable(name: "Subjects");

            migrationBuilder.DropTable(name: "StudentBills");

            migrationBuilder.DropTable(name: "SchoolUsers");

            migrationBuilder.DropTable(name: "Parents");

            migrationBuilder.DropTable(name: "Enrollments");

            migrationBuilder.DropTable(name: "FeeTemplates");

            migrationBuilder.DropTable(name: "Staff");

            // Students outlives bills, enrollments and parent links, which all point at it.
            migrationBuilder.DropTable(name: "Students");

            migrationBuilder.DropTable(name: "FeeCategories");

            migrationBuilder.DropTable(name: "Terms");

            migrationBuilder.DropTable(name: "ClassRooms");

            migrationBuilder.DropTable(name: "AcademicYears");

            migrationBuilder.DropTable(name: "TimetablePeriodGroups");

            // Schools, Plans and SchoolGroups come last because the other tables depend on them.
            migrationBuilder.DropTable(name: "Schools");

            migrationBuilder.DropTable(name: "Plans");

            migrationBuilder.DropTable(name: "SchoolGroups");
        }

    }
}
