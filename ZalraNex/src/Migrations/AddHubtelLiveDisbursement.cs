/*
 * Adds schema for scheduled payroll disbursement through Hubtel and reverses it. Up creates a
 * per-school payroll schedule table and a transaction log table, then adds nullable and defaulted
 * columns to existing tables, then builds indexes. Down drops the two new tables, then the index,
 * then the added columns. Rolling back discards all data held in the dropped tables and columns.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260920140000_AddHubtelLiveDisbursement")]
    public partial class AddHubtelLiveDisbursement : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Schedule settings keyed by school; the unique index created further down limits each
            // school to one row. LowBalanceAlertThresholdMajor is numeric(10,2), so its largest
            // value is 99999999.99 and values are kept to two decimal places. The consent columns
            // are nullable, so a row can exist before consent is recorded.
            migrationBuilder.CreateTable(
                name: "PayrollScheduleSettings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    PayDayOfMonth = table.Column<int>(type: "integer", nullable: false),
                    ReminderLeadDays = table.Column<int>(type: "integer", nullable: false),
                    AutoDisburseEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    ConsentGivenByActor = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ConsentGivenAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LowBalanceAlertThresholdMajor = table.Column<decimal>(type: "numeric(10,2)", precision: 10, scale: 2, nullable: true),
                    LowBalanceAlertSent = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // The primary key is the row's own Id. SchoolId is not the key, so one
                    // settings row per school rests only on the unique index.
                    table.PrimaryKey("PK_PayrollScheduleSettings", x => x.Id);
                    // Cascade means deleting a school row also deletes its schedule settings row.
                    table.ForeignKey(
                        name: "FK_PayrollScheduleSettings_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Log of Hubtel transactions per school. AmountMinor is an integer bigint, and
            // ClientReference is required with a maximum of 36 characters. The recipient columns
            // are all nullable, so a row can carry mobile money fields, bank fields, or neither.
            migrationBuilder.CreateTable(
                name: "HubtelTransactions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Kind = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    ClientReference = table.Column<string>(type: "character varying(36)", maxLength: 36, nullable: false),
                    HubtelTransactionId = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    Description = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: false),
                    MomoNetwork = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    RecipientMsisdn = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: true),
                    BankCode = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: true),
                    BankAccountNumber = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    RecipientName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    DestinationAccountNumber = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    InitiatedByActor = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    FailureReason = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CompletedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    PayslipLineId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // The primary key is the row Id. ClientReference gets its own unique index
                    // below.
                    table.PrimaryKey("PK_HubtelTransactions", x => x.Id);
                    // SetNull keeps a transaction row when its payslip line is deleted and clears
                    // PayslipLineId. This works only because that column is declared nullable.
                    table.ForeignKey(
                        name: "FK_HubtelTransactions_PayslipLines_PayslipLineId",
                        column: x => x.PayslipLineId,
                        principalTable: "PayslipLines",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a school cascades to its transaction rows, unlike the payslip link
                    // above, which only nulls out.
                    table.ForeignKey(
                        name: "FK_HubtelTransactions_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Added as nullable with no default, so existing SchoolHubtelAccounts rows read NULL
            // after the migration.
            migrationBuilder.AddColumn<string>(
                name: "DisbursementAccountNumber",
                table: "SchoolHubtelAccounts",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);

            // Each snapshot column is nullable. Existing payslip lines get NULL and need no
            // backfill value.
            migrationBuilder.AddColumn<string>(
                name: "BankAccountNumberSnapshot",
                table: "PayslipLines",
                type: "character varying(50)",
                maxLength: 50,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "BankCodeSnapshot",
                table: "PayslipLines",
                type: "character varying(20)",
                maxLength: 20,
                nullable: true);

            // Its 36-character limit matches HubtelTransactions.ClientReference, so a reference
            // copied between the two tables fits both.
            migrationBuilder.AddColumn<string>(
                name: "DisbursementClientReference",
                table: "PayslipLines",
                type: "character varying(36)",
                maxLength: 36,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "DisbursementFailureReason",
                table: "PayslipLines",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true);

            // The only non-null column added to PayslipLines. Existing rows must get a value from
            // defaultValue, or the ALTER would fail on a table that already has rows.
            migrationBuilder.AddColumn<string>(
                name: "DisbursementStatus",
                table: "PayslipLines",
                type: "character varying(20)",
                maxLength: 20,
                nullable: false,
                defaultValue: "");

            // The 100-character limit matches the HubtelTransactionId column in
            // HubtelTransactions.
            migrationBuilder.AddColumn<string>(
                name: "HubtelTransactionId",
                table: "PayslipLines",
                type: "character varying(100)",
                maxLength: 100,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "MomoNetworkSnapshot",
                table: "PayslipLines",
                type: "character varying(30)",
                maxLength: 30,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "MomoNumberSnapshot",
                table: "PayslipLines",
                type: "character varying(20)",
                maxLength: 20,
                nullable: true);

            // Nullable like the other snapshots, with a 20-character limit.
            migrationBuilder.AddColumn<string>(
                name: "PayoutChannelSnapshot",
                table: "PayslipLines",
                type: "character varying(20)",
                maxLength: 20,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ResolvedAccountNameSnapshot",
                table: "PayslipLines",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);

            // Non-null on an existing table. The default of false fills every current PayrollRuns
            // row.
            migrationBuilder.AddColumn<bool>(
                name: "AutoDisburseSkipped",
                table: "PayrollRuns",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Nullable, so existing runs start with NULL.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "LastReminderSentAt",
                table: "PayrollRuns",
                type: "timestamp with time zone",
                nullable: true);

            // Unique index. Inserting a second transaction with a ClientReference already present
            // fails at the database, so each reference maps to at most one row.
            migrationBuilder.CreateIndex(
                name: "IX_HubtelTransactions_ClientReference",
                table: "HubtelTransactions",
                column: "ClientReference",
                unique: true);

            // Non-unique index on the nullable foreign key. It serves lookups by payslip line and
            // the SetNull action when a line is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_HubtelTransactions_PayslipLineId",
                table: "HubtelTransactions",
                column: "PayslipLineId");

            // Composite index with SchoolId first. It serves queries filtering on a school and
            // ordering or ranging on CreatedAt, but not queries on CreatedAt alone.
            migrationBuilder.CreateIndex(
                name: "IX_HubtelTransactions_SchoolId_CreatedAt",
                table: "HubtelTransactions",
                columns: new[] { "SchoolId", "CreatedAt" });

            // Unique on SchoolId. It enforces at most one PayrollScheduleSettings row per school.
            migrationBuilder.CreateIndex(
                name: "IX_PayrollScheduleSettings_SchoolId",
                table: "PayrollScheduleSettings",
                column: "SchoolId",
                unique: true);

            // Non-unique, unlike the ClientReference index on HubtelTransactions. Several payslip
            // lines may share a value, and many may hold NULL.
            migrationBuilder.CreateIndex(
                name: "IX_PayslipLines_DisbursementClientReference",
                table: "PayslipLines",
                column: "DisbursementClientReference");

            // Runs after every AddColumn, on exactly the two columns that were added with a
            // defaultValue.
            migrationBuilder.DropBackfillDefaults("PayrollRuns", "AutoDisburseSkipped");
            migrationBuilder.DropBackfillDefaults("PayslipLines", "DisbursementStatus");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // HubtelTransactions is dropped first. Its foreign keys to PayslipLines and Schools go
            // with it before any PayslipLines column is touched.
            migrationBuilder.DropTable(
                name: "HubtelTransactions");

            // The cascade key to Schools is dropped with this table.
            migrationBuilder.DropTable(
                name: "PayrollScheduleSettings");

            // The index is removed before the DisbursementClientReference column it covers is
            // dropped below.
            migrationBuilder.DropIndex(
                name: "IX_PayslipLines_DisbursementClientReference",
                table: "PayslipLines");

            // Dropping the column discards any disbursement account numbers stored on
            // SchoolHubtelAccounts.
            migrationBuilder.DropColumn(
                name: "DisbursementAccountNumber",
                table: "SchoolHubtelAccounts");

            // The PayslipLines drops that follow remove every column Up added to that table, along
            // with their stored values.
            migrationBuilder.DropColumn(
                name: "BankAccountNumberSnapshot",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "BankCodeSnapshot",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "DisbursementClientReference",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "DisbursementFailureReason",
                table: "PayslipLines");

            // Dropping DisbursementStatus also removes the non-null column and the values
            // backfilled or written into it.
            migrationBuilder.DropColumn(
                name: "DisbursementStatus",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "HubtelTransactionId",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "MomoNetworkSnapshot",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "MomoNumberSnapshot",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "PayoutChannelSnapshot",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "ResolvedAccountNameSnapshot",
                table: "PayslipLines");

            // Only the two PayrollRuns columns remain to remove after the PayslipLines columns.
            migrationBuilder.DropColumn(
                name: "AutoDisburseSkipped",
                table: "PayrollRuns");

            // Last step. After it, the Up additions to existing tables are gone.
            migrationBuilder.DropColumn(
                name: "LastReminderSentAt",
                table: "PayrollRuns");
        }
    }
}
