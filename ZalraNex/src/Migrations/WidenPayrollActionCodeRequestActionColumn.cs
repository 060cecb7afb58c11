using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;
namespace ZalraNex.Migrations {
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(AppDbContext))]
    [Migration("20260925200000_WidenPayrollActionCodeRequestActionColumn")]
    public partial class WidenPayrollActionCodeRequestActionColumn : Migration {
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Widening from 20 to 30 characters keeps every existing value.
        migrationBuilder.AlterColumn<string>(
            name: "Action",
            table: "PayrollActionCodeRequests",
            type: "character varying(30)",
            maxLength: 30,
            nullable: false,
            oldClrType: typeof(string),
            oldType: "character varying(20)",
            oldMaxLength: 20);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Narrowing fails if any stored Action is longer than 20 characters. Those rows must be
        // shortened or removed before rolling back.
        migrationBuilder.AlterColumn<string>(
            name: "Action",
            table: "PayrollActionCodeRequests",
            type: "character varying(20)",
            maxLength: 20,
            nullable: false,
            oldClrType: typeof(string),
            oldType: "character varying(30)",
            oldMaxLength: 30);
    }
}
}
