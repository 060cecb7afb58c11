using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenbeZo.Core.Data;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    public partial class LiteReportCardJobs : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ClassReportCardBulkJobs");
        }
    }
}
