/*
 * Schema migration that adds a nullable boolean payroll override column to Schools and a required
 * boolean payroll flag to Plans, with Down removing both columns.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20260917121535_AddPayrollFeatureGate")]
public partial class AddPayrollFeatureGate : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing school rows receive null instead of a forced true or false.
        migrationBuilder.AddColumn<bool>(
            name: "PayrollEnabledOverride",
            table: "Schools",
            type: "boolean",
            nullable: true);

        // The column is non-nullable, so existing plan rows need a value when it is added;
        // defaultValue false supplies it.
        migrationBuilder.AddColumn<bool>(
            name: "PayrollEnabled",
            table: "Plans",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        migrationBuilder.DropBackfillDefaults("Plans", "PayrollEnabled");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the columns discards any stored flag values, so a later Up starts again from
        // null and false.
        migrationBuilder.DropColumn(
            name: "PayrollEnabledOverride",
            table: "Schools");

        migrationBuilder.DropColumn(
            name: "PayrollEnabled",
            table: "Plans");
    }
}
