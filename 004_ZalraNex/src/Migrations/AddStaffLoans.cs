using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddStaffLoans : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drop repayments first; they likely reference StaffLoans by foreign key, so dropping
            // loans first would fail.
            migrationBuilder.DropTable(
                name: "StaffLoanRepayments");

            migrationBuilder.DropTable(
                name: "StaffLoans");
        }
    }
}
