namespace ZalraNex.Migrations {
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class WidenPayrollActionCodeRequestActionColumn : Migration {
    }
}
