/*
 * Creates two PostgreSQL tables: transfer request headers tied to a school, and the individual
 * payout lines under each header, plus their foreign keys and lookup indexes. Money columns are
 * bigint whole numbers, so stored amounts carry no fractional rounding. A header may optionally
 * point at a payroll run, and a line may optionally point at a payslip line. Down removes the same
 * two tables in dependency order, children first.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddSchoolTransferRequests : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Kind and Status are free strings capped at 20 characters rather than database enums.
            // The executor, execution time, note and cancellation reason are nullable, so a row
            // can be inserted before any of them is known.
            migrationBuilder.CreateTable(
                name: "SchoolTransferRequests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Kind = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    TotalAmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    RequestedByActor = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    PayrollRunId = table.Column<Guid>(type: "uuid", nullable: true),
                    ExecutedByPlatformAdminActor = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ExecutedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ExecutionNote = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CancelledReason = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolTransferRequests", x => x.Id);
                    // SetNull means deleting a payroll run keeps its transfer requests but clears
                    // their PayrollRunId.
                    table.ForeignKey(
                        name: "FK_SchoolTransferRequests_PayrollRuns_PayrollRunId",
                        column: x => x.PayrollRunId,
                        principalTable: "PayrollRuns",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Cascade means deleting a school deletes its transfer requests, and through
                    // the line foreign key below, all their lines as well.
                    table.ForeignKey(
                        name: "FK_SchoolTransferRequests_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each row is one payout to a single recipient. PaystackReference is required and is
            // made unique below, while the recipient and transfer codes are nullable, so a line
            // can exist before those values are filled.
            migrationBuilder.CreateTable(
                name: "SchoolTransferRequestLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolTransferRequestId = table.Column<Guid>(type: "uuid", nullable: false),
                    RecipientName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    RecipientType = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    RecipientAccountNumber = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    RecipientBankOrMomoCode = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    Description = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: false),
                    PayslipLineId = table.Column<Guid>(type: "uuid", nullable: true),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    PaystackRecipientCode = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    PaystackTransferCode = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    PaystackReference = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    FailureReason = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolTransferRequestLines", x => x.Id);
                    // Deleting a payslip line leaves the transfer line in place and only nulls its
                    // PayslipLineId.
                    table.ForeignKey(
                        name: "FK_SchoolTransferRequestLines_PayslipLines_PayslipLineId",
                        column: x => x.PayslipLineId,
                        principalTable: "PayslipLines",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // The constraint name ends in "~" because PostgreSQL cuts identifiers at 63
                    // characters. Cascade removes every line when its parent request is deleted.
                    table.ForeignKey(
                        name: "FK_SchoolTransferRequestLines_SchoolTransferRequests_SchoolTra~",
                        column: x => x.SchoolTransferRequestId,
                        principalTable: "SchoolTransferRequests",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL does not create indexes for foreign key columns on its own. Without this
            // one, finding lines by payslip line, or nulling them when a payslip line is deleted,
            // scans the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolTransferRequestLines_PayslipLineId",
                table: "SchoolTransferRequestLines",
                column: "PayslipLineId");

            // Unique, so an insert or update that repeats an existing reference fails with a
            // constraint violation. No two lines can share one reference.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolTransferRequestLines_PaystackReference",
                table: "SchoolTransferRequestLines",
                column: "PaystackReference",
                unique: true);

            // Supports loading a request's lines and the cascade delete from the parent request.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolTransferRequestLines_SchoolTransferRequestId",
                table: "SchoolTransferRequestLines",
                column: "SchoolTransferRequestId");

            migrationBuilder.CreateIndex(
                name: "IX_SchoolTransferRequests_PayrollRunId",
                table: "SchoolTransferRequests",
                column: "PayrollRunId");

            // SchoolId is the leading column, so the index serves queries that filter by school
            // and then sort or range on CreatedAt. A query on CreatedAt alone cannot seek through
            // it efficiently.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolTransferRequests_SchoolId_CreatedAt",
                table: "SchoolTransferRequests",
                columns: new[] { "SchoolId", "CreatedAt" });

            // Lets queries select requests by a single Status value without reading every row.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolTransferRequests_Status",
                table: "SchoolTransferRequests",
                column: "Status");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Lines go first because their foreign key references SchoolTransferRequests. Dropping
            // the parent table first would fail while that constraint exists.
            migrationBuilder.DropTable(
                name: "SchoolTransferRequestLines");

            migrationBuilder.DropTable(
                name: "SchoolTransferRequests");
        }
    }
}
