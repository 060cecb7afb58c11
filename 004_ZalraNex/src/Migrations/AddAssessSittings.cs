#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddAssessSittings : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // AssessSittingFields is dropped before AssessSittings, so any foreign key it holds to
            // the parent table is gone before that table is dropped.
            migrationBuilder.DropTable(
                name: "AssessSittingFields");

            migrationBuilder.DropTable(
                name: "AssessSittings");
        }
    }
}
