/*
 * Builds the database schema for monthly payroll: a run table keyed by school and month that holds
 * summed totals, a payslip line table with one row per staff member per run, and a dated table of
 * statutory rates seeded with one row. Up creates PayrollRuns and StatutoryRateTables before
 * PayslipLines, because PayslipLines holds a foreign key to PayrollRuns and that table must
 * already exist. Down drops the tables in the reverse dependency order. All money columns are
 * bigint, so amounts are stored as whole integers and summing them introduces no rounding.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;
#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260917130000_AddPayrollRunsAndStatutoryRates")]
    public partial class AddPayrollRunsAndStatutoryRates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each row holds one payroll run's header and the bigint totals of its lines. PayDate,
            // ApprovedBy and ApprovedAt are nullable, so a run can be stored before those values
            // are known.
            migrationBuilder.CreateTable(
                name: "PayrollRuns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Year = table.Column<int>(type: "integer", nullable: false),
                    Month = table.Column<int>(type: "integer", nullable: false),
                    PayDate = table.Column<DateOnly>(type: "date", nullable: true),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    ApprovedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ApprovedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    GrossTotalMinor = table.Column<long>(type: "bigint", nullable: false),
                    NetTotalMinor = table.Column<long>(type: "bigint", nullable: false),
                    SsnitEmployerTotalMinor = table.Column<long>(type: "bigint", nullable: false),
                    PayeTotalMinor = table.Column<long>(type: "bigint", nullable: false),
                    CreatedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // The Guid primary key does not stop duplicate runs; the unique index on
                    // SchoolId, Year and Month below is what limits each school to one run per
                    // month.
                    table.PrimaryKey("PK_PayrollRuns", x => x.Id);
                });

            // Stores rates as percentages in numeric(6,3), which allows three decimal places and
            // values up to 999.999; for example, 17.5 is stored exactly as 17.500. PayeBandsJson
            // is jsonb, so the database only checks that the text is valid JSON, not that the band
            // objects have the right fields.
            migrationBuilder.CreateTable(
                name: "StatutoryRateTables",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SsnitEmployeeTier1RatePercent = table.Column<decimal>(type: "numeric(6,3)", precision: 6, scale: 3, nullable: false),
                    Tier2EmployeeRatePercent = table.Column<decimal>(type: "numeric(6,3)", precision: 6, scale: 3, nullable: false),
                    SsnitEmployerRatePercent = table.Column<decimal>(type: "numeric(6,3)", precision: 6, scale: 3, nullable: false),
                    PayeBandsJson = table.Column<string>(type: "jsonb", nullable: false),
                    EffectiveFrom = table.Column<DateOnly>(type: "date", nullable: false),
                    SourceNote = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StatutoryRateTables", x => x.Id);
                });

            // StaffNameSnapshot and EmployeeNumberSnapshot are stored on the line itself rather
            // than read through StaffId, so a saved payslip keeps its text if the staff row
            // changes later. Allowances and deductions are jsonb, while each computed figure has
            // its own bigint column.
            migrationBuilder.CreateTable(
                name: "PayslipLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    PayrollRunId = table.Column<Guid>(type: "uuid", nullable: false),
                    StaffId = table.Column<Guid>(type: "uuid", nullable: false),
                    StaffNameSnapshot = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    EmployeeNumberSnapshot = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    BasicSalaryMinor = table.Column<long>(type: "bigint", nullable: false),
                    AllowancesJson = table.Column<string>(type: "jsonb", nullable: false),
                    DeductionsJson = table.Column<string>(type: "jsonb", nullable: false),
                    GrossMinor = table.Column<long>(type: "bigint", nullable: false),
                    SsnitEmployeeTier1Minor = table.Column<long>(type: "bigint", nullable: false),
                    Tier2EmployeeMinor = table.Column<long>(type: "bigint", nullable: false),
                    SsnitEmployerMinor = table.Column<long>(type: "bigint", nullable: false),
                    PayeMinor = table.Column<long>(type: "bigint", nullable: false),
                    NetPayMinor = table.Column<long>(type: "bigint", nullable: false),
                    PaymentMethod = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: true),
                    PaidAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PayslipLines", x => x.Id);
                    // With cascade delete, deleting a payroll run also deletes every payslip line
                    // that belongs to it.
                    table.ForeignKey(
                        name: "FK_PayslipLines_PayrollRuns_PayrollRunId",
                        column: x => x.PayrollRunId,
                        principalTable: "PayrollRuns",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // This foreign key needs a Staff table with an Id key to exist when Up runs.
                    // It also cascades, so deleting a staff row removes all of that person's
                    // payslip lines across every run.
                    table.ForeignKey(
                        name: "FK_PayslipLines_Staff_StaffId",
                        column: x => x.StaffId,
                        principalTable: "Staff",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Enforces at most one run per school for each Year and Month pair; inserting a second
            // run for the same month fails.
            migrationBuilder.CreateIndex(
                name: "IX_PayrollRuns_SchoolId_Year_Month",
                table: "PayrollRuns",
                columns: new[] { "SchoolId", "Year", "Month" },
                unique: true);

            // Prevents the same staff member from appearing twice in one run. It also serves
            // lookups by PayrollRunId, because that is the leading column.
            migrationBuilder.CreateIndex(
                name: "IX_PayslipLines_PayrollRunId_StaffId",
                table: "PayslipLines",
                columns: new[] { "PayrollRunId", "StaffId" },
                unique: true);

            // The composite index above starts with PayrollRunId, so queries by StaffId alone, and
            // the cascade from Staff deletes, need this separate index.
            migrationBuilder.CreateIndex(
                name: "IX_PayslipLines_StaffId",
                table: "PayslipLines",
                column: "StaffId");

            // Allows only one rate table per EffectiveFrom date, so two rate sets cannot compete
            // for the same start date.
            migrationBuilder.CreateIndex(
                name: "IX_StatutoryRateTables_EffectiveFrom",
                table: "StatutoryRateTables",
                column: "EffectiveFrom",
                unique: true);

            // Values are matched to the columns list by position, not by the order in the table
            // definition: the employee tier 1 rate gets 0.5, the employer rate 13, and tier 2 gets
            // 5, so 0.5 + 5 gives the 5.5 employee share named in the note. In the band JSON, each
            // "from" equals the previous "to", and the last band's null "to" leaves the top band
            // open-ended.
            migrationBuilder.InsertData(
                table: "StatutoryRateTables",
                columns: new[] { "Id", "CreatedAt", "EffectiveFrom", "PayeBandsJson", "SourceNote", "SsnitEmployeeTier1RatePercent", "SsnitEmployerRatePercent", "Tier2EmployeeRatePercent", "UpdatedAt" },
                columnTypes: new[] { "uuid", "timestamp with time zone", "date", "jsonb", "character varying(500)", "numeric(6,3)", "numeric(6,3)", "numeric(6,3)", "timestamp with time zone" },
                values: new object[] { new Guid("e0000000-0000-0000-0000-000000000001"), new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new DateOnly(2026, 1, 1), "[{\"from\":0,\"to\":49000,\"rate\":0},{\"from\":49000,\"to\":60000,\"rate\":5},{\"from\":60000,\"to\":73000,\"rate\":10},{\"from\":73000,\"to\":389667,\"rate\":17.5},{\"from\":389667,\"to\":1989667,\"rate\":25},{\"from\":1989667,\"to\":5041667,\"rate\":30},{\"from\":5041667,\"to\":null,\"rate\":35}]", "Seeded 2026-09-17 from published Ghana payroll guides (SSNIT 18.5% total = 13% employer + 5.5% employee, Tier 2's 5% carved out of that 5.5%; 2026 monthly PAYE bands). Not yet confirmed against a live GRA/SSNIT circular or signed off by an accountant - verify before the first real run.", 0.5m, 13m, 5m, null });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // PayslipLines is dropped first because its foreign key references PayrollRuns, and
            // dropping the referenced table first would be refused.
            migrationBuilder.DropTable(
                name: "PayslipLines");

            // No other table references this one, so it can be dropped at any point in Down.
            migrationBuilder.DropTable(
                name: "StatutoryRateTables");

            // This is dropped last, once PayslipLines and its foreign key are gone.
            migrationBuilder.DropTable(
                name: "PayrollRuns");
        }
    }
}
