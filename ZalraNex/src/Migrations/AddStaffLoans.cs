/*
 * Creates, and in Down removes, two PostgreSQL tables through an EF Core migration: one row per
 * staff loan and one row per repayment against a loan. Up builds the loan table first, then the
 * repayment table whose foreign key points at it, then indexes on the lookup columns. Down drops
 * them in the reverse order. The Staff and PayslipLines tables must already exist, because the new
 * foreign keys reference their Id columns.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260918000832_AddStaffLoans")]
    public partial class AddStaffLoans : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Amount columns are bigint, so balances hold whole numbers only. DeductionValue is
            // numeric(10,2), which keeps two decimal places and at most eight digits before the
            // point, up to 99999999.99. Text columns such as DeductionType, SettlementMode and
            // Status are capped, for example at 30 or 20 characters, and writes longer than that
            // fail in the database.
            migrationBuilder.CreateTable(
                name: "StaffLoans",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    StaffId = table.Column<Guid>(type: "uuid", nullable: false),
                    Description = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: false),
                    PrincipalAmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    RemainingBalanceMinor = table.Column<long>(type: "bigint", nullable: false),
                    DeductionType = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    DeductionValue = table.Column<decimal>(type: "numeric(10,2)", precision: 10, scale: 2, nullable: false),
                    SettlementMode = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    IssuedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    IssuedDate = table.Column<DateOnly>(type: "date", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // SchoolId gets an index below but no foreign key here, so the database does
                    // not check its values against any other table.
                    table.PrimaryKey("PK_StaffLoans", x => x.Id);
                    // Cascade means deleting a Staff row deletes all of that person's loans.
                    // Through the repayment table's own cascade, it also deletes their repayments.
                    table.ForeignKey(
                        name: "FK_StaffLoans_Staff_StaffId",
                        column: x => x.StaffId,
                        principalTable: "Staff",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This table must be created after StaffLoans, since its foreign key needs the
            // principal table to exist already.
            migrationBuilder.CreateTable(
                name: "StaffLoanRepayments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    StaffLoanId = table.Column<Guid>(type: "uuid", nullable: false),
                    AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    RepaidAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    Source = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Notes = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    PayslipLineId = table.Column<Guid>(type: "uuid", nullable: true),
                    RecordedByActor = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StaffLoanRepayments", x => x.Id);
                    // SetNull keeps a repayment when its payslip line is deleted and only clears
                    // the link. That only works because PayslipLineId is declared nullable.
                    table.ForeignKey(
                        name: "FK_StaffLoanRepayments_PayslipLines_PayslipLineId",
                        column: x => x.PayslipLineId,
                        principalTable: "PayslipLines",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a loan removes every repayment recorded against it.
                    table.ForeignKey(
                        name: "FK_StaffLoanRepayments_StaffLoans_StaffLoanId",
                        column: x => x.StaffLoanId,
                        principalTable: "StaffLoans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL does not index the referencing side of a foreign key on its own. These
            // indexes speed up lookups by parent and the scans that cascade and set-null deletes
            // perform.
            migrationBuilder.CreateIndex(
                name: "IX_StaffLoanRepayments_PayslipLineId",
                table: "StaffLoanRepayments",
                column: "PayslipLineId");

            migrationBuilder.CreateIndex(
                name: "IX_StaffLoanRepayments_StaffLoanId",
                table: "StaffLoanRepayments",
                column: "StaffLoanId");

            migrationBuilder.CreateIndex(
                name: "IX_StaffLoans_SchoolId",
                table: "StaffLoans",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_StaffLoans_StaffId",
                table: "StaffLoans",
                column: "StaffId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Repayments are dropped first because their foreign key depends on StaffLoans.
            // PostgreSQL refuses to drop a table that another table's constraint still references.
            migrationBuilder.DropTable(
                name: "StaffLoanRepayments");

            migrationBuilder.DropTable(
                name: "StaffLoans");
        }
    }
}
