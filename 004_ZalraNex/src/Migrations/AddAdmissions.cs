using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddAdmissions : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverts the AddAdmissions schema change, dropping both admission tables before
            // removing the two fee columns from Schools.
            migrationBuilder.DropTable("AdmissionApplications");

            migrationBuilder.DropTable("AdmissionFormPayments");

            // Dropping these columns discards every school's stored admission fee settings.
            migrationBuilder.DropColumn("AdmissionFormFee", "Schools");

            migrationBuilder.DropColumn("AdmissionFormFeePassToParent", "Schools");
        }
    }
}
