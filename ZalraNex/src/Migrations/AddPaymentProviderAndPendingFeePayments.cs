using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260815100000_AddPaymentProviderAndPendingFeePayments")]
    public partial class AddPaymentProviderAndPendingFeePayments : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // There are no foreign keys or indexes, so SchoolId and StudentBillId are not checked
            // by the database. ReferenceNo is unbounded text with no uniqueness rule. ConsumedAt
            // stays null until the payment is consumed.
            migrationBuilder.CreateTable(
                name: "PendingFeePayments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    StudentBillId = table.Column<Guid>(type: "uuid", nullable: false),
                    AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    ReferenceNo = table.Column<string>(type: "text", nullable: false),
                    Provider = table.Column<int>(type: "integer", nullable: false),
                    ConsumedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PendingFeePayments", x => x.Id);
                });

            // Every existing school gets provider 0, whichever provider that number maps to.
            // Renumbering the mapping would change it for all of them.
            migrationBuilder.AddColumn<int>(
                name: "PaymentProvider",
                table: "Schools",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Must follow AddColumn, as it names PaymentProvider.
            migrationBuilder.DropBackfillDefaults("Schools", "PaymentProvider");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "PendingFeePayments");

            migrationBuilder.DropColumn(
                name: "PaymentProvider",
                table: "Schools");
        }
    }
}
