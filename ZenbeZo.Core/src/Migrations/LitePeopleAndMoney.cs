/*
 * Builds the database tables for monthly payroll runs and payslips, staff payroll profiles and
 * loans, statutory rates and statutory payments, per-school payout settings and payment-provider
 * accounts, and school expenses, and seeds one default row of statutory rates. Up creates thirteen
 * tables, each keyed by a Guid Id and carrying an integer CreatedAt and a nullable integer
 * UpdatedAt. It creates every table before any table whose foreign keys point at it, then inserts
 * the seed row, then adds the indexes, several of them unique to allow only one row per school,
 * staff member or period. Down drops the same thirteen tables, removing each dependent table
 * before the table it references. Foreign keys here also point at Schools and Staff, which Up does
 * not create, so both must already exist when it runs.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenbeZo.Core.Data;

#nullable disable

namespace ZenbeZo.Core.Migrations;

public partial class LitePeopleAndMoney : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
            // One row per school per payroll month, unique on (SchoolId, Year, Month). The four
            // *TotalMinor columns are 64-bit integers rather than decimals, so adding up payslip
            // amounts gives exact results. No foreign key is declared on SchoolId, so deleting a
            // school does not cascade into this table through this migration.
            migrationBuilder.CreateTable(
                name: "PayrollRuns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Year = table.Column<int>(type: "INTEGER", nullable: false),
                    Month = table.Column<int>(type: "INTEGER", nullable: false),
                    PayDate = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    ApprovedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ApprovedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    GrossTotalMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    NetTotalMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    SsnitEmployerTotalMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    PayeTotalMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    LastReminderSentAt = table.Column<long>(type: "INTEGER", nullable: true),
                    AutoDisburseSkipped = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // PayrollRuns has to exist before PayslipLines, because
                    // FK_PayslipLines_PayrollRuns_PayrollRunId points at this key.
                    table.PrimaryKey("PK_PayrollRuns", x => x.Id);
                });

            // Per-school set of the same three rate-percent columns and PAYE band JSON as
            // StatutoryRateTables, without EffectiveFrom or SourceNote. The unique index on
            // SchoolId allows at most one row per school. Precision 6 with scale 3 allows three
            // digits before the point and three after, so the seeded 0.5 fits as 0.500 and 13 as
            // 13.000.
            migrationBuilder.CreateTable(
                name: "SchoolStatutoryRates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    SsnitEmployeeTier1RatePercent = table.Column<decimal>(type: "TEXT", precision: 6, scale: 3, nullable: false),
                    Tier2EmployeeRatePercent = table.Column<decimal>(type: "TEXT", precision: 6, scale: 3, nullable: false),
                    SsnitEmployerRatePercent = table.Column<decimal>(type: "TEXT", precision: 6, scale: 3, nullable: false),
                    PayeBandsJson = table.Column<string>(type: "jsonb", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // No foreign key is declared on SchoolId here, so only the unique index links
                    // these rows to a school.
                    table.PrimaryKey("PK_SchoolStatutoryRates", x => x.Id);
                });

            // Logs one statutory payment per row, holding the amount as an integer minor value
            // plus the receipt reference and paid date. Both of those are required, so a payment
            // can't be recorded without them.
            migrationBuilder.CreateTable(
                name: "StatutoryPaymentRecords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    PaymentType = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    AmountPaidMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    ReceiptReference = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    PaidDate = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    SubmittedByActor = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Like PayrollRuns, this table has SchoolId but no foreign key to Schools, so
                    // deleting a school leaves these rows in place.
                    table.PrimaryKey("PK_StatutoryPaymentRecords", x => x.Id);
                });

            // Holds the shared rate tables, which have no SchoolId. Each row is told apart by its
            // EffectiveFrom date, and the unique index created last allows only one row per date.
            // The seed row inserted further down is the only data this migration adds to any
            // table.
            migrationBuilder.CreateTable(
                name: "StatutoryRateTables",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SsnitEmployeeTier1RatePercent = table.Column<decimal>(type: "TEXT", precision: 6, scale: 3, nullable: false),
                    Tier2EmployeeRatePercent = table.Column<decimal>(type: "TEXT", precision: 6, scale: 3, nullable: false),
                    SsnitEmployerRatePercent = table.Column<decimal>(type: "TEXT", precision: 6, scale: 3, nullable: false),
                    PayeBandsJson = table.Column<string>(type: "jsonb", nullable: false),
                    EffectiveFrom = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    SourceNote = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Nothing in this migration references this key. Down can therefore drop the
                    // table at any point in its order.
                    table.PrimaryKey("PK_StatutoryRateTables", x => x.Id);
                });

            // Expense categories belong to a school. The unique index on (SchoolId, Name) stops a
            // school from having two categories with the same name, and a duplicate insert fails
            // at the database.
            migrationBuilder.CreateTable(
                name: "ExpenseCategories",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // ExpenseCategories is created before Expenses because
                    // FK_Expenses_ExpenseCategories_ExpenseCategoryId needs this key to exist.
                    table.PrimaryKey("PK_ExpenseCategories", x => x.Id);
                    // Cascade means deleting a school deletes its categories. Expenses in those
                    // categories are also deleted by their own cascade on SchoolId.
                    table.ForeignKey(
                        name: "FK_ExpenseCategories_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Stores one pending action request per row. It keeps CodeHash and an optional
            // PayloadHash, each capped at 64 characters, and not the values they were made from.
            // ExpiresAt is a required integer timestamp, and TargetId is nullable for actions that
            // have no target row.
            migrationBuilder.CreateTable(
                name: "PayrollActionCodeRequests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Action = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false),
                    TargetId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CodeHash = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    PayloadHash = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    ExpiresAt = table.Column<long>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // The primary key is the only unique rule on this table.
                    // IX_PayrollActionCodeRequests_SchoolId is non-unique, so a school can hold
                    // several requests at once.
                    table.PrimaryKey("PK_PayrollActionCodeRequests", x => x.Id);
                    // Cascade removes a school's pending requests when that school is deleted.
                    table.ForeignKey(
                        name: "FK_PayrollActionCodeRequests_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Payroll schedule and auto-disbursement settings, limited to one row per school by
            // the unique SchoolId index. ConsentGivenByActor and ConsentGivenAt are nullable so a
            // row can exist before consent is recorded. LowBalanceAlertThresholdMajor is a
            // decimal(10,2), unlike the integer *Minor amounts used elsewhere, so it holds a value
            // with two decimal places, such as 1500.00.
            migrationBuilder.CreateTable(
                name: "PayrollScheduleSettings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    PayDayOfMonth = table.Column<int>(type: "INTEGER", nullable: false),
                    ReminderLeadDays = table.Column<int>(type: "INTEGER", nullable: false),
                    AutoDisburseEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    ConsentGivenByActor = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ConsentGivenAt = table.Column<long>(type: "INTEGER", nullable: true),
                    LowBalanceAlertThresholdMajor = table.Column<decimal>(type: "TEXT", precision: 10, scale: 2, nullable: true),
                    LowBalanceAlertSent = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // The bool columns are stored as SQLite-style INTEGER. The integer form is
                    // what the stored data holds, so raw SQL against this table has to use that
                    // form.
                    table.PrimaryKey("PK_PayrollScheduleSettings", x => x.Id);
                    // Cascade deletes a school's schedule settings along with the school.
                    table.ForeignKey(
                        name: "FK_PayrollScheduleSettings_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One payment-provider onboarding record per school, unique on SchoolId. The
            // certificate and logo file fields and the team contact fields are required, while
            // ApiKey, MerchantAccount, DisbursementAccountNumber and EncryptedApiSecret are
            // nullable, so a row can be saved before those are filled in. Status is an integer
            // column, unlike the string Status columns on PayrollRuns and StaffLoans.
            migrationBuilder.CreateTable(
                name: "SchoolHubtelAccounts",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    SchoolCertificateFileUrl = table.Column<string>(type: "TEXT", nullable: false),
                    SchoolCertificateContentType = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    SchoolCertificateFileName = table.Column<string>(type: "TEXT", maxLength: 260, nullable: false),
                    GraCertificateFileUrl = table.Column<string>(type: "TEXT", nullable: false),
                    GraCertificateContentType = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    GraCertificateFileName = table.Column<string>(type: "TEXT", maxLength: 260, nullable: false),
                    LogoFileUrl = table.Column<string>(type: "TEXT", nullable: false),
                    LogoContentType = table.Column<string>(type: "TEXT", nullable: false),
                    LogoFileName = table.Column<string>(type: "TEXT", nullable: false),
                    HubtelTeamEmail = table.Column<string>(type: "TEXT", nullable: false),
                    HubtelTeamPhone = table.Column<string>(type: "TEXT", nullable: false),
                    ApiKey = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    MerchantAccount = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    DisbursementAccountNumber = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    EncryptedApiSecret = table.Column<string>(type: "TEXT", nullable: true),
                    SubmittedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    SubmittedByActor = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    RejectedReason = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    ReviewedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    ReviewedByActor = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // The SchoolId index created below is unique, so a second account row for the
                    // same school fails on insert.
                    table.PrimaryKey("PK_SchoolHubtelAccounts", x => x.Id);
                    // Cascade removes the school's account record, including its stored secret
                    // column, when the school is deleted.
                    table.ForeignKey(
                        name: "FK_SchoolHubtelAccounts_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Single expense entries. Each points at both a school and a category, and AmountMinor
            // holds the amount as an integer. IX_Expenses_SchoolId_ExpenseDate orders rows by
            // school, then date, which suits date-range queries within one school.
            migrationBuilder.CreateTable(
                name: "Expenses",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ExpenseCategoryId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    AmountMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    ExpenseDate = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Vendor = table.Column<string>(type: "TEXT", maxLength: 150, nullable: true),
                    PaymentMethod = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    ReceiptUrl = table.Column<string>(type: "TEXT", nullable: true),
                    RecordedByActor = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    Notes = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Expenses is created after both ExpenseCategories and Schools, because its
                    // two foreign keys need their target keys to exist.
                    table.PrimaryKey("PK_Expenses", x => x.Id);
                    // Restrict blocks deleting a category that still has expenses. The expenses
                    // must be moved or deleted first, or the delete fails.
                    table.ForeignKey(
                        name: "FK_Expenses_ExpenseCategories_ExpenseCategoryId",
                        column: x => x.ExpenseCategoryId,
                        principalTable: "ExpenseCategories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // This cascade on SchoolId is how a school's expenses are removed when the
                    // school is deleted. The category Restrict above does not stop that delete.
                    table.ForeignKey(
                        name: "FK_Expenses_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One payslip per staff member per run, unique on (PayrollRunId, StaffId). The
            // *Snapshot columns copy the staff name, employee number and payout details onto the
            // line, so the line keeps the values as they were even if the profile changes later.
            // All money parts are 64-bit integer minor values. DisbursementStatus is required,
            // while the transfer reference, transaction id and failure reason stay nullable until
            // a payout attempt fills them.
            migrationBuilder.CreateTable(
                name: "PayslipLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    PayrollRunId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StaffId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StaffNameSnapshot = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    EmployeeNumberSnapshot = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    BasicSalaryMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    AllowancesJson = table.Column<string>(type: "jsonb", nullable: false),
                    DeductionsJson = table.Column<string>(type: "jsonb", nullable: false),
                    GrossMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    SsnitEmployeeTier1Minor = table.Column<long>(type: "INTEGER", nullable: false),
                    Tier2EmployeeMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    SsnitEmployerMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    PayeMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    NetPayMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    PaymentMethod = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    PaidAt = table.Column<long>(type: "INTEGER", nullable: true),
                    PayoutChannelSnapshot = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    MomoNetworkSnapshot = table.Column<string>(type: "TEXT", maxLength: 30, nullable: true),
                    MomoNumberSnapshot = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    BankCodeSnapshot = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    BankAccountNumberSnapshot = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    ResolvedAccountNameSnapshot = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    DisbursementStatus = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    DisbursementClientReference = table.Column<string>(type: "TEXT", maxLength: 36, nullable: true),
                    HubtelTransactionId = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    DisbursementFailureReason = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    PayslipSentAt = table.Column<long>(type: "INTEGER", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // PayslipLines must exist before StaffLoanRepayments, whose PayslipLineId
                    // foreign key points here.
                    table.PrimaryKey("PK_PayslipLines", x => x.Id);
                    // Deleting a payroll run cascades to all of its payslip lines. Those deletes
                    // then set PayslipLineId to null on any loan repayments that referenced the
                    // lines.
                    table.ForeignKey(
                        name: "FK_PayslipLines_PayrollRuns_PayrollRunId",
                        column: x => x.PayrollRunId,
                        principalTable: "PayrollRuns",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a Staff row also deletes that person's payslip lines in every run,
                    // which changes past runs.
                    table.ForeignKey(
                        name: "FK_PayslipLines_Staff_StaffId",
                        column: x => x.StaffId,
                        principalTable: "Staff",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A loan issued to a staff member. It keeps the original PrincipalAmountMinor next to
            // a separate RemainingBalanceMinor, so the outstanding balance is stored rather than
            // recomputed. DeductionValue is a decimal(10,2), and how it is read depends on the
            // DeductionType string. SchoolId has only a non-unique index and no foreign key.
            migrationBuilder.CreateTable(
                name: "StaffLoans",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StaffId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 500, nullable: false),
                    PrincipalAmountMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    RemainingBalanceMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    DeductionType = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false),
                    DeductionValue = table.Column<decimal>(type: "TEXT", precision: 10, scale: 2, nullable: false),
                    SettlementMode = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    IssuedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    IssuedDate = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // StaffLoans is created before StaffLoanRepayments because
                    // FK_StaffLoanRepayments_StaffLoans_StaffLoanId points at this key.
                    table.PrimaryKey("PK_StaffLoans", x => x.Id);
                    // Cascade from Staff removes a person's loans. The cascade from StaffLoans
                    // then removes those loans' repayments too.
                    table.ForeignKey(
                        name: "FK_StaffLoans_Staff_StaffId",
                        column: x => x.StaffId,
                        principalTable: "Staff",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Per-staff payroll profile, one per staff member through the unique StaffId index.
            // The basic salary is an integer minor value. AllowancesJson and DeductionsJson are
            // nullable here but required on PayslipLines, so whatever builds a line must supply a
            // value when the profile has none. PayoutChannel is required, while the mobile-money
            // and bank fields are all nullable.
            migrationBuilder.CreateTable(
                name: "StaffPayrollProfiles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StaffId = table.Column<Guid>(type: "TEXT", nullable: false),
                    BasicSalaryMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    SsnitNumber = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    TinNumber = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    AllowancesJson = table.Column<string>(type: "jsonb", nullable: true),
                    DeductionsJson = table.Column<string>(type: "jsonb", nullable: true),
                    PayoutChannel = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    MomoNetwork = table.Column<string>(type: "TEXT", maxLength: 30, nullable: true),
                    MomoNumber = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    BankCode = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    BankAccountNumber = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    ResolvedAccountName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // The SchoolId index on this table is non-unique, since many staff profiles
                    // belong to one school.
                    table.PrimaryKey("PK_StaffPayrollProfiles", x => x.Id);
                    // Deleting a Staff row cascades to the profile, so a staff member can't keep a
                    // profile without a Staff record.
                    table.ForeignKey(
                        name: "FK_StaffPayrollProfiles_Staff_StaffId",
                        column: x => x.StaffId,
                        principalTable: "Staff",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Repayments against a loan. Each row can optionally point at the payslip line it was
            // taken from through PayslipLineId, and Source is a short required string. The table
            // is created last because it references both PayslipLines and StaffLoans.
            migrationBuilder.CreateTable(
                name: "StaffLoanRepayments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    StaffLoanId = table.Column<Guid>(type: "TEXT", nullable: false),
                    AmountMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    RepaidAt = table.Column<long>(type: "INTEGER", nullable: false),
                    Source = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Notes = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    PayslipLineId = table.Column<Guid>(type: "TEXT", nullable: true),
                    RecordedByActor = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Both foreign keys below point at tables created earlier in Up, which is why
                    // this table comes at the end of the sequence.
                    table.PrimaryKey("PK_StaffLoanRepayments", x => x.Id);
                    // SetNull keeps a repayment when its payslip line is deleted and only clears
                    // the link. The repayment row and its amount stay in place.
                    table.ForeignKey(
                        name: "FK_StaffLoanRepayments_PayslipLines_PayslipLineId",
                        column: x => x.PayslipLineId,
                        principalTable: "PayslipLines",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Cascade removes all of a loan's repayments when the loan itself is deleted.
                    table.ForeignKey(
                        name: "FK_StaffLoanRepayments_StaffLoans_StaffLoanId",
                        column: x => x.StaffLoanId,
                        principalTable: "StaffLoans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Seeds the single shared rate table. The values are matched to the columns list by
            // position, so 0.5 goes to SsnitEmployeeTier1RatePercent, 13 to
            // SsnitEmployerRatePercent, 5 to Tier2EmployeeRatePercent, and null to UpdatedAt. The
            // PAYE bands are contiguous: each band's "to" equals the next band's "from", and the
            // last band has "to": null as its open upper end. The rates rise 0, 5, 10, 17.5, 25,
            // 30, 35. Reordering the columns array without reordering the values would put numbers
            // in the wrong columns.
            migrationBuilder.InsertData(
                table: "StatutoryRateTables",
                columns: new[] { "Id", "CreatedAt", "EffectiveFrom", "PayeBandsJson", "SourceNote", "SsnitEmployeeTier1RatePercent", "SsnitEmployerRatePercent", "Tier2EmployeeRatePercent", "UpdatedAt" },
                columnTypes: new[] { "TEXT", "INTEGER", "TEXT", "jsonb", "TEXT", "TEXT", "TEXT", "TEXT", "INTEGER" },
                values: new object[] { new Guid("e0000000-0000-0000-0000-000000000001"), 639252000000000000L, new DateOnly(2026, 1, 1), "[{\"from\":0,\"to\":49000,\"rate\":0},{\"from\":49000,\"to\":60000,\"rate\":5},{\"from\":60000,\"to\":73000,\"rate\":10},{\"from\":73000,\"to\":389667,\"rate\":17.5},{\"from\":389667,\"to\":1989667,\"rate\":25},{\"from\":1989667,\"to\":5041667,\"rate\":30},{\"from\":5041667,\"to\":null,\"rate\":35}]", "Seeded 2026-09-17 from published Ghana payroll guides (SSNIT 18.5% total = 13% employer + 5.5% employee, Tier 2's 5% carved out of that 5.5%; 2026 monthly PAYE bands). Not yet confirmed against a live GRA/SSNIT circular or signed off by an accountant - verify before the first real run.", 0.5m, 13m, 5m, null });

            // Unique on (SchoolId, Name). Two schools may use the same category name, but one
            // school may not use it twice.
            migrationBuilder.CreateIndex(
                name: "IX_ExpenseCategories_SchoolId_Name",
                table: "ExpenseCategories",
                columns: new[] { "SchoolId", "Name" },
                unique: true);

            // Non-unique index on the category foreign key. It supports the Restrict check and
            // lookups of expenses by category.
            migrationBuilder.CreateIndex(
                name: "IX_Expenses_ExpenseCategoryId",
                table: "Expenses",
                column: "ExpenseCategoryId");

            // Composite index with SchoolId first. Queries filtering on ExpenseDate alone gain
            // less from it than queries that also filter by school.
            migrationBuilder.CreateIndex(
                name: "IX_Expenses_SchoolId_ExpenseDate",
                table: "Expenses",
                columns: new[] { "SchoolId", "ExpenseDate" });

            // Non-unique. A school may have many pending action requests at the same time.
            migrationBuilder.CreateIndex(
                name: "IX_PayrollActionCodeRequests_SchoolId",
                table: "PayrollActionCodeRequests",
                column: "SchoolId");

            // Unique per school and month. Creating a second run for the same Year and Month of
            // one school fails. For example, two runs with Year 2025 and Month 3 for one school
            // conflict, while Month 3 at two different schools does not.
            migrationBuilder.CreateIndex(
                name: "IX_PayrollRuns_SchoolId_Year_Month",
                table: "PayrollRuns",
                columns: new[] { "SchoolId", "Year", "Month" },
                unique: true);

            // Unique, which enforces at most one schedule-settings row per school.
            migrationBuilder.CreateIndex(
                name: "IX_PayrollScheduleSettings_SchoolId",
                table: "PayrollScheduleSettings",
                column: "SchoolId",
                unique: true);

            // Non-unique index for finding a payslip line by its disbursement client reference.
            // Because it is not unique, the database itself does not stop two lines from sharing a
            // reference.
            migrationBuilder.CreateIndex(
                name: "IX_PayslipLines_DisbursementClientReference",
                table: "PayslipLines",
                column: "DisbursementClientReference");

            // Unique on (PayrollRunId, StaffId), so the same person can't be added twice to one
            // run. Inserting a duplicate line fails.
            migrationBuilder.CreateIndex(
                name: "IX_PayslipLines_PayrollRunId_StaffId",
                table: "PayslipLines",
                columns: new[] { "PayrollRunId", "StaffId" },
                unique: true);

            // Separate StaffId index for lookups across runs, since StaffId is the second column
            // of the composite index above.
            migrationBuilder.CreateIndex(
                name: "IX_PayslipLines_StaffId",
                table: "PayslipLines",
                column: "StaffId");

            // Unique, so each school has at most one payment-provider account row.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolHubtelAccounts_SchoolId",
                table: "SchoolHubtelAccounts",
                column: "SchoolId",
                unique: true);

            // Unique, so each school has at most one row of its own statutory rates.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolStatutoryRates_SchoolId",
                table: "SchoolStatutoryRates",
                column: "SchoolId",
                unique: true);

            // Non-unique, because several repayments may point at the same payslip line, and many
            // have a null link.
            migrationBuilder.CreateIndex(
                name: "IX_StaffLoanRepayments_PayslipLineId",
                table: "StaffLoanRepayments",
                column: "PayslipLineId");

            // Indexes the loan foreign key used to list a loan's repayments and by the cascade
            // delete.
            migrationBuilder.CreateIndex(
                name: "IX_StaffLoanRepayments_StaffLoanId",
                table: "StaffLoanRepayments",
                column: "StaffLoanId");

            // Non-unique school lookup for loans, since no foreign key on SchoolId is declared for
            // this table.
            migrationBuilder.CreateIndex(
                name: "IX_StaffLoans_SchoolId",
                table: "StaffLoans",
                column: "SchoolId");

            // Non-unique: one staff member can hold several loans.
            migrationBuilder.CreateIndex(
                name: "IX_StaffLoans_StaffId",
                table: "StaffLoans",
                column: "StaffId");

            // Non-unique school lookup for profiles. Uniqueness is enforced on StaffId instead.
            migrationBuilder.CreateIndex(
                name: "IX_StaffPayrollProfiles_SchoolId",
                table: "StaffPayrollProfiles",
                column: "SchoolId");

            // Unique on StaffId, which limits each staff member to one payroll profile.
            migrationBuilder.CreateIndex(
                name: "IX_StaffPayrollProfiles_StaffId",
                table: "StaffPayrollProfiles",
                column: "StaffId",
                unique: true);

            // Non-unique school lookup for statutory payment records.
            migrationBuilder.CreateIndex(
                name: "IX_StatutoryPaymentRecords_SchoolId",
                table: "StatutoryPaymentRecords",
                column: "SchoolId");

            // Unique on EffectiveFrom. A new rate table needs a date different from the seeded
            // row's, or the insert fails.
            migrationBuilder.CreateIndex(
                name: "IX_StatutoryRateTables_EffectiveFrom",
                table: "StatutoryRateTables",
                column: "EffectiveFrom",
                unique: true);
    }

    /// <summary>
    /// Reverses Up by dropping its thirteen tables. It drops no indexes or seed data separately,
    /// because dropping a table removes its indexes and rows with it.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Expenses goes before ExpenseCategories because its Restrict foreign key would otherwise
        // refer to a dropped table.
        migrationBuilder.DropTable("Expenses");

        // These tables reference only Schools, which stays in place, so their position in the drop
        // order is free.
        migrationBuilder.DropTable("PayrollActionCodeRequests");

        // Same as above: only a foreign key to Schools, which this migration leaves alone.
        migrationBuilder.DropTable("PayrollScheduleSettings");

        // Dropping this table also removes any stored provider credentials held in its rows.
        migrationBuilder.DropTable("SchoolHubtelAccounts");

        // Nothing in this migration references SchoolStatutoryRates, so it can be dropped at any
        // point.
        migrationBuilder.DropTable("SchoolStatutoryRates");

        // StaffLoanRepayments has to be dropped before both PayslipLines and StaffLoans, which its
        // two foreign keys reference.
        migrationBuilder.DropTable("StaffLoanRepayments");

        // Only references Staff, which is not dropped here.
        migrationBuilder.DropTable("StaffPayrollProfiles");

        // No foreign keys in or out within this migration, so its position is free.
        migrationBuilder.DropTable("StatutoryPaymentRecords");

        // Dropping the table also discards the seeded rate row inserted in Up.
        migrationBuilder.DropTable("StatutoryRateTables");

        // Safe to drop only now that Expenses, the one table referencing it, is gone.
        migrationBuilder.DropTable("ExpenseCategories");

        // PayslipLines goes before PayrollRuns, and after StaffLoanRepayments, which pointed at
        // it.
        migrationBuilder.DropTable("PayslipLines");

        // After StaffLoanRepayments, whose StaffLoanId foreign key referenced this table.
        migrationBuilder.DropTable("StaffLoans");

        // Dropped last, because PayslipLines referenced it and is already gone.
        migrationBuilder.DropTable("PayrollRuns");
    }
}
