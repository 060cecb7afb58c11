using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260917125456_AddStaffPayrollProfile")]
    public partial class AddStaffPayrollProfile : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops the whole table, so every stored staff payroll profile is lost;
            // the data comes back only from a backup.
            migrationBuilder.DropTable(
                name: "StaffPayrollProfiles");
        }
    }
}
