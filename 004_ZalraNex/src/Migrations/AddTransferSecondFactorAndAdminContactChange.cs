#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddTransferSecondFactorAndAdminContactChange : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes every stored pending contact change and authorization;
            // reapplying the migration recreates empty tables.
            migrationBuilder.DropTable(
                name: "PendingSchoolAdminContactChanges");

            migrationBuilder.DropTable(
                name: "SchoolAdminContactChangeAuthorizations");

            // Stored payload hashes are discarded with the column and are not restored on reapply.
            migrationBuilder.DropColumn(
                name: "PayloadHash",
                table: "PayrollActionCodeRequests");
        }
    }
}
