/*
 * Creates AssessSeatPackPurchases, recording each seat pack bought by an organization with its
 * seat count, remaining seats, price, expiry and invoice; Down drops the table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AssessSeatPackPurchases : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // PackName, Currency and AmountMajor are kept on the row itself, and SeatPackId can be
            // null. numeric(12,2) holds up to 9999999999.99 with two decimals, so 49.5 is stored
            // as 49.50. No constraint ties SeatsRemaining to Seats.
            migrationBuilder.CreateTable(
                name: "AssessSeatPackPurchases",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    SeatPackId = table.Column<Guid>(type: "uuid", nullable: true),
                    PackName = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Currency = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: false),
                    Seats = table.Column<int>(type: "integer", nullable: false),
                    SeatsRemaining = table.Column<int>(type: "integer", nullable: false),
                    AmountMajor = table.Column<decimal>(type: "numeric(12,2)", precision: 12, scale: 2, nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    InvoiceId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessSeatPackPurchases", x => x.Id);
                });

            // Unique on InvoiceId: one invoice can back at most one purchase, and a second insert
            // with the same invoice fails.
            migrationBuilder.CreateIndex(
                name: "IX_AssessSeatPackPurchases_InvoiceId",
                table: "AssessSeatPackPurchases",
                column: "InvoiceId",
                unique: true);

            // Composite index for an organization's purchases filtered or ordered by expiry;
            // OrganizationId leads, so it also serves lookups by organization alone.
            migrationBuilder.CreateIndex(
                name: "IX_AssessSeatPackPurchases_OrganizationId_ExpiresAt",
                table: "AssessSeatPackPurchases",
                columns: new[] { "OrganizationId", "ExpiresAt" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table removes both of its indexes with it.
            migrationBuilder.DropTable(
                name: "AssessSeatPackPurchases");
        }
    }
}
