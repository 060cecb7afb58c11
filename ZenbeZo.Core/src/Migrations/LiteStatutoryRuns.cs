using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    /// <inheritdoc />
    public partial class LiteStatutoryRuns : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Link table between statutory payment records and payroll runs, with one row per
            // linked pair.
            migrationBuilder.CreateTable(
                name: "StatutoryPaymentRecordRuns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    StatutoryPaymentRecordId = table.Column<Guid>(type: "TEXT", nullable: false),
                    PayrollRunId = table.Column<Guid>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StatutoryPaymentRecordRuns", x => x.Id);
                    // Restrict: a payroll run can't be deleted while any record is linked to it.
                    table.ForeignKey(
                        name: "FK_StatutoryPaymentRecordRuns_PayrollRuns_PayrollRunId",
                        column: x => x.PayrollRunId,
                        principalTable: "PayrollRuns",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a payment record deletes its links.
                    table.ForeignKey(
                        name: "FK_StatutoryPaymentRecordRuns_StatutoryPaymentRecords_StatutoryPaymentRecordId",
                        column: x => x.StatutoryPaymentRecordId,
                        principalTable: "StatutoryPaymentRecords",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_StatutoryPaymentRecordRuns_PayrollRunId",
                table: "StatutoryPaymentRecordRuns",
                column: "PayrollRunId");

            // Linking the same run to the same record twice fails. StatutoryPaymentRecordId leads
            // this index, so it also serves lookups by that column alone. Only PayrollRunId gets a
            // separate index.
            migrationBuilder.CreateIndex(
                name: "IX_StatutoryPaymentRecordRuns_StatutoryPaymentRecordId_PayrollRunId",
                table: "StatutoryPaymentRecordRuns",
                columns: new[] { "StatutoryPaymentRecordId", "PayrollRunId" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "StatutoryPaymentRecordRuns");
        }
    }
}
