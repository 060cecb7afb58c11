/*
 * Creates SchoolStatutoryRates, one row per school holding three percentage rates and a JSON
 * document, and Down drops the table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddSchoolStatutoryRates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // numeric(6,3) keeps three decimals and three integer digits: 5.5 is stored as 5.500,
            // 5.5555 is rounded to 5.556 and 1000 is rejected. PayeBandsJson is jsonb, so
            // PostgreSQL refuses any text that is not valid JSON.
            migrationBuilder.CreateTable(
                name: "SchoolStatutoryRates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    SsnitEmployeeTier1RatePercent = table.Column<decimal>(type: "numeric(6,3)", precision: 6, scale: 3, nullable: false),
                    Tier2EmployeeRatePercent = table.Column<decimal>(type: "numeric(6,3)", precision: 6, scale: 3, nullable: false),
                    SsnitEmployerRatePercent = table.Column<decimal>(type: "numeric(6,3)", precision: 6, scale: 3, nullable: false),
                    PayeBandsJson = table.Column<string>(type: "jsonb", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolStatutoryRates", x => x.Id);
                });

            // Unique on SchoolId, so inserting a second rates row for the same school fails;
            // changing a school's rates means updating its existing row.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolStatutoryRates_SchoolId",
                table: "SchoolStatutoryRates",
                column: "SchoolId",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also drops its index.
            migrationBuilder.DropTable(
                name: "SchoolStatutoryRates");
        }
    }
}
