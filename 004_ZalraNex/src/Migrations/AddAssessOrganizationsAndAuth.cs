namespace ZalraNex.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class AddAssessOrganizationsAndAuth : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "AssessApplications");
            migrationBuilder.DropTable(name: "AssessHandoffCodes");
            migrationBuilder.DropTable(name: "AssessOrgUsers");
            // Organizations goes last because PostgreSQL refuses to drop a table that another
            // table's foreign key still references.
            migrationBuilder.DropTable(name: "AssessOrganizations");
        }
    }
}
