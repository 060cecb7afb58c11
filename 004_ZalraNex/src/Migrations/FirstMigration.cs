using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class FirstMigration : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops every table this migration created, so rolling back leaves none of its schema
            // behind. The order matters: a table is dropped only after every table that refers to
            // it is gone. PostgreSQL refuses to drop a table that a remaining foreign key still
            // points at, so moving a drop earlier can make the rollback fail partway.
            migrationBuilder.DropTable(
                name: "ActivityLogs");

            migrationBuilder.DropTable(
                name: "Alerts");

            migrationBuilder.DropTable(
                name: "Announcements");

            migrationBuilder.DropTable(
                name: "AppInformation");

            migrationBuilder.DropTable(
                name: "AssessmentWeights");

            migrationBuilder.DropTable(
                name: "AttendanceRecords");

            migrationBuilder.DropTable(
                name: "AttendanceSubmissions");

            migrationBuilder.DropTable(
                name: "AuthSessions");

            migrationBuilder.DropTable(
                name: "ClassSubjects");

            migrationBuilder.DropTable(
                name: "FeeAuditLogs");

            migrationBuilder.DropTable(
                name: "FeePayments");

            migrationBuilder.DropTable(
                name: "FeeProblems");

            migrationBuilder.DropTable(
                name: "FeeTemplateClasses");

            migrationBuilder.DropTable(
                name: "GradingScales");

            migrationBuilder.DropTable(
                name: "GradingScaleTemplates");

            migrationBuilder.DropTable(
                name: "ImpersonationAudits");

            migrationBuilder.DropTable(
                name: "Invoices");

            migrationBuilder.DropTable(
                name: "ParentClaimRequests");

            migrationBuilder.DropTable(
                name: "ParentOtpRequests");

            migrationBuilder.DropTable(
                name: "ParentStudents");

            migrationBuilder.DropTable(
                name: "PasswordResetRequests");

            migrationBuilder.DropTable(
                name: "PlatformNotifications");

            migrationBuilder.DropTable(
                name: "PlatformUsers");

            migrationBuilder.DropTable(
                name: "SchoolOnboardingRequests");

            migrationBuilder.DropTable(
                name: "SchoolPaystackSubaccounts");

            migrationBuilder.DropTable(
                name: "SmsTopupPurchases");

            migrationBuilder.DropTable(
                name: "Staff");

            migrationBuilder.DropTable(
                name: "StoredFiles");

            migrationBuilder.DropTable(
                name: "StudentAssessments");

            migrationBuilder.DropTable(
                name: "StudentRemarks");

            migrationBuilder.DropTable(
                name: "SubjectTemplates");

            migrationBuilder.DropTable(
                name: "SubscriptionPayments");

            migrationBuilder.DropTable(
                name: "TermAttendanceClosures");

            migrationBuilder.DropTable(
                name: "Testimonials");

            migrationBuilder.DropTable(
                name: "WorkerRuns");

            // From here on, each table is referred to by tables dropped above it. These must stay
            // after all of their dependents. New tables that reference any of them belong above
            // this point.
            migrationBuilder.DropTable(
                name: "StudentBills");

            migrationBuilder.DropTable(
                name: "GradingSystems");

            migrationBuilder.DropTable(
                name: "GradingSystemTemplates");

            migrationBuilder.DropTable(
                name: "Parents");

            migrationBuilder.DropTable(
                name: "Subjects");

            migrationBuilder.DropTable(
                name: "SchoolUsers");

            migrationBuilder.DropTable(
                name: "Enrollments");

            migrationBuilder.DropTable(
                name: "FeeTemplates");

            // Students comes after Enrollments, ParentStudents and the other student-linked tables
            // dropped above, so no reference to it remains.
            migrationBuilder.DropTable(
                name: "Students");

            migrationBuilder.DropTable(
                name: "FeeCategories");

            migrationBuilder.DropTable(
                name: "Terms");

            // ClassRooms, AcademicYears and Terms are dropped near the end because class, term and
            // attendance tables above refer to them.
            migrationBuilder.DropTable(
                name: "ClassRooms");

            migrationBuilder.DropTable(
                name: "AcademicYears");

            // Schools and Plans are dropped last because most other tables depend on them,
            // directly or through the tables above.
            migrationBuilder.DropTable(
                name: "Schools");

            migrationBuilder.DropTable(
                name: "Plans");
        }

    }
}
