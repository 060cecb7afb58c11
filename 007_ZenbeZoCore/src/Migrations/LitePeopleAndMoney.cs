using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenbeZo.Core.Data;

#nullable disable

namespace ZenbeZo.Core.Migrations;

public partial class LitePeopleAndMoney : Migration
{
    /// <summary>
    /// Rolling back drops these tables with all their rows. Any table referencing another must be
    /// dropped before the one it references.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable("Expenses");

        migrationBuilder.DropTable("PayrollActionCodeRequests");

        migrationBuilder.DropTable("PayrollScheduleSettings");

        migrationBuilder.DropTable("SchoolHubtelAccounts");

        migrationBuilder.DropTable("SchoolStatutoryRates");

        migrationBuilder.DropTable("StaffLoanRepayments");

        migrationBuilder.DropTable("StaffPayrollProfiles");

        migrationBuilder.DropTable("StatutoryPaymentRecords");

        migrationBuilder.DropTable("StatutoryRateTables");

        // Expense categories go only after Expenses is dropped.
        migrationBuilder.DropTable("ExpenseCategories");

        migrationBuilder.DropTable("PayslipLines");

        migrationBuilder.DropTable("StaffLoans");

        // Payroll runs go last, after payslip lines and loan tables.
        migrationBuilder.DropTable("PayrollRuns");
    }
}
