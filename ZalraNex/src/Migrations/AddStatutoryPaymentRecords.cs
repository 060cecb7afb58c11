using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20260918003117_AddStatutoryPaymentRecords")]
public partial class AddStatutoryPaymentRecords : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // SchoolId has only an index and no foreign key, so it is not checked against Schools.
        // AmountPaidMinor is a whole number of minor currency units.
        migrationBuilder.CreateTable(
            name: "StatutoryPaymentRecords",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                PaymentType = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                AmountPaidMinor = table.Column<long>(type: "bigint", nullable: false),
                ReceiptReference = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                PaidDate = table.Column<DateOnly>(type: "date", nullable: false),
                Notes = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                SubmittedByActor = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_StatutoryPaymentRecords", x => x.Id);
            });

        // This is a link table: one payment record can cover several payroll runs, and one run can
        // appear in several records.
        migrationBuilder.CreateTable(
            name: "StatutoryPaymentRecordRuns",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                StatutoryPaymentRecordId = table.Column<Guid>(type: "uuid", nullable: false),
                PayrollRunId = table.Column<Guid>(type: "uuid", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_StatutoryPaymentRecordRuns", x => x.Id);
                // Restrict blocks deleting a payroll run while any payment record is linked to it.
                // The links must be removed first.
                table.ForeignKey(
                    name: "FK_StatutoryPaymentRecordRuns_PayrollRuns_PayrollRunId",
                    column: x => x.PayrollRunId,
                    principalTable: "PayrollRuns",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // Deleting a payment record removes its run links, and that in turn lifts the
                // Restrict block on those runs.
                table.ForeignKey(
                    name: "FK_StatutoryPaymentRecordRuns_StatutoryPaymentRecords_Statutor~",
                    column: x => x.StatutoryPaymentRecordId,
                    principalTable: "StatutoryPaymentRecords",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        migrationBuilder.CreateIndex(
            name: "IX_StatutoryPaymentRecordRuns_PayrollRunId",
            table: "StatutoryPaymentRecordRuns",
            column: "PayrollRunId");

        // The name is shortened with "~" to fit PostgreSQL's 63-character limit. The unique pair
        // stops linking the same run to one record twice. Its leading column also covers lookups
        // by record.
        migrationBuilder.CreateIndex(
            name: "IX_StatutoryPaymentRecordRuns_StatutoryPaymentRecordId_Payroll~",
            table: "StatutoryPaymentRecordRuns",
            columns: new[] { "StatutoryPaymentRecordId", "PayrollRunId" },
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_StatutoryPaymentRecords_SchoolId",
            table: "StatutoryPaymentRecords",
            column: "SchoolId");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The link table is dropped first because it references StatutoryPaymentRecords.
        migrationBuilder.DropTable(
            name: "StatutoryPaymentRecordRuns");

        migrationBuilder.DropTable(
            name: "StatutoryPaymentRecords");
    }
}
