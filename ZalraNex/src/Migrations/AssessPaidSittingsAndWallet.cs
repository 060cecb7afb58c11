/*
 * Extends the schema so sittings can be paid for and each organization can hold a balance that is
 * paid out to a bank account. Up creates four new tables (payments, wallet entries, withdrawals
 * and payout accounts) and adds payment columns to existing sittings, plans, organizations,
 * candidates and attempts. It then builds the indexes and, last of all, calls DropBackfillDefaults
 * for the two boolean columns that were added with a default. Down drops the new tables first,
 * then the added index and columns, which discards every row stored in those tables. Money amounts
 * are kept as bigint counts of minor units rather than decimals.
 */
#pragma warning disable CS1591

#nullable disable

namespace ZalraNex.Migrations;

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20261010083304_AssessPaidSittingsAndWallet")]
public partial class AssessPaidSittingsAndWallet : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Holds the payout destination of an organization. The unique index on OrganizationId,
        // created further down, allows at most one row per organization, so a second insert for
        // the same organization fails. The bank fields are required, while DestinationChangedAt
        // and UpdatedAt are nullable and can be left unset.
        migrationBuilder.CreateTable(
            name: "AssessPayoutAccounts",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                Kind = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                BankCode = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                BankName = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                AccountNumber = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                AccountName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                DestinationChangedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AssessPayoutAccounts", x => x.Id);
            });

        // Stores wallet entries per organization. AmountMinor is a bigint of minor units, and
        // every row needs an AvailableAt time. PaymentId and WithdrawalId are optional uuid
        // columns with no foreign key here, so the database does not check that they match
        // existing rows. IdempotencyKey is required and is made unique below.
        migrationBuilder.CreateTable(
            name: "AssessWalletEntries",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                Kind = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                AvailableAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                PaymentId = table.Column<Guid>(type: "uuid", nullable: true),
                WithdrawalId = table.Column<Guid>(type: "uuid", nullable: true),
                IdempotencyKey = table.Column<string>(type: "text", nullable: false),
                Description = table.Column<string>(type: "text", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AssessWalletEntries", x => x.Id);
            });

        // Holds withdrawal requests per organization. Status is required text of at most 12
        // characters and gets its own index below. The requester, reviewer and note columns are
        // all nullable, so a row can be inserted without any of them.
        migrationBuilder.CreateTable(
            name: "AssessWithdrawals",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                RequestedByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                RequestedByName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                ReviewedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                ReviewedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                Note = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AssessWithdrawals", x => x.Id);
            });

        // Holds payment records. Only SittingId gets a foreign key; OrganizationId, CandidateId
        // and AttemptId are plain uuid columns. Reference and ReceiptTokenHash are required, and
        // each is unique through the indexes below. ExpiresAt must always be set, while PaidAt and
        // RefundedAt are nullable.
        migrationBuilder.CreateTable(
            name: "AssessPayments",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                SittingId = table.Column<Guid>(type: "uuid", nullable: true),
                Mode = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                CandidateId = table.Column<Guid>(type: "uuid", nullable: true),
                AttemptId = table.Column<Guid>(type: "uuid", nullable: true),
                AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                FeeMinor = table.Column<long>(type: "bigint", nullable: false),
                TotalMinor = table.Column<long>(type: "bigint", nullable: false),
                Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                Currency = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: false),
                PaymentUrl = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                Phone = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                Reference = table.Column<string>(type: "character varying(80)", maxLength: 80, nullable: false),
                ReceiptTokenHash = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                PaidAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                RefundedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                AmountMismatch = table.Column<bool>(type: "boolean", nullable: false),
                PaidAfterClosing = table.Column<bool>(type: "boolean", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AssessPayments", x => x.Id);
                // SetNull means that deleting a sitting keeps its payments and clears their
                // SittingId. This works only because SittingId is declared nullable above.
                // AssessSittings must already exist when this statement runs.
                table.ForeignKey(
                    name: "FK_AssessPayments_AssessSittings_SittingId",
                    column: x => x.SittingId,
                    principalTable: "AssessSittings",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
            });

        // The column is non-nullable, so existing sittings are backfilled with the default. For
        // example, a sitting created before this migration reads PaymentMode = "None" afterwards.
        migrationBuilder.AddColumn<string>(
            name: "PaymentMode",
            table: "AssessSittings",
            type: "character varying(12)",
            maxLength: 12,
            nullable: false,
            defaultValue: "None");

        // Nullable with no default, so existing sittings end up with a null price rather than
        // zero.
        migrationBuilder.AddColumn<long>(
            name: "PriceMinor",
            table: "AssessSittings",
            type: "bigint",
            nullable: true);

        // Non-nullable with a default of false, so every existing plan reads PaymentsEnabled =
        // false after the migration.
        migrationBuilder.AddColumn<bool>(
            name: "PaymentsEnabled",
            table: "AssessPlans",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        // Nullable with no default, so existing organizations get null rather than true or false,
        // and the three states stay distinct.
        migrationBuilder.AddColumn<bool>(
            name: "PaymentsEnabledOverride",
            table: "AssessOrganizations",
            type: "boolean",
            nullable: true);

        // Nullable, so existing candidates keep no payment link. Uniqueness comes from the
        // filtered index below, not from a foreign key.
        migrationBuilder.AddColumn<Guid>(
            name: "PaymentId",
            table: "AssessCandidates",
            type: "uuid",
            nullable: true);

        migrationBuilder.AddColumn<string>(
            name: "Phone",
            table: "AssessCandidates",
            type: "character varying(20)",
            maxLength: 20,
            nullable: true);

        // Non-nullable with a default of false, so every existing attempt starts with
        // AwaitingPayment = false, while AwaitingPaymentSince below stays null.
        migrationBuilder.AddColumn<bool>(
            name: "AwaitingPayment",
            table: "AssessAttempts",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        migrationBuilder.AddColumn<DateTimeOffset>(
            name: "AwaitingPaymentSince",
            table: "AssessAttempts",
            type: "timestamp with time zone",
            nullable: true);

        // The uniqueness applies only to rows that have a PaymentId. Many candidates can have
        // none, while a given payment id can appear on at most one candidate.
        migrationBuilder.CreateIndex(
            name: "IX_AssessCandidates_PaymentId",
            table: "AssessCandidates",
            column: "PaymentId",
            unique: true,
            filter: "\"PaymentId\" IS NOT NULL");

        // Serves queries that filter by organization and then sort or range over CreatedAt. The
        // wallet-entry and withdrawal tables get the same pair of columns below.
        migrationBuilder.CreateIndex(
            name: "IX_AssessPayments_OrganizationId_CreatedAt",
            table: "AssessPayments",
            columns: new[] { "OrganizationId", "CreatedAt" });

        // Two payments can never share a receipt token hash, so a lookup by this hash yields at
        // most one payment.
        migrationBuilder.CreateIndex(
            name: "IX_AssessPayments_ReceiptTokenHash",
            table: "AssessPayments",
            column: "ReceiptTokenHash",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_AssessPayments_Reference",
            table: "AssessPayments",
            column: "Reference",
            unique: true);

        // SittingId leads the key, so this index also serves lookups by sitting alone, not only by
        // sitting and status together.
        migrationBuilder.CreateIndex(
            name: "IX_AssessPayments_SittingId_Status",
            table: "AssessPayments",
            columns: new[] { "SittingId", "Status" });

        migrationBuilder.CreateIndex(
            name: "IX_AssessPayoutAccounts_OrganizationId",
            table: "AssessPayoutAccounts",
            column: "OrganizationId",
            unique: true);

        // Inserting a second wallet entry with an existing IdempotencyKey fails with a unique
        // violation instead of adding a duplicate row.
        migrationBuilder.CreateIndex(
            name: "IX_AssessWalletEntries_IdempotencyKey",
            table: "AssessWalletEntries",
            column: "IdempotencyKey",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_AssessWalletEntries_OrganizationId_CreatedAt",
            table: "AssessWalletEntries",
            columns: new[] { "OrganizationId", "CreatedAt" });

        migrationBuilder.CreateIndex(
            name: "IX_AssessWithdrawals_OrganizationId_CreatedAt",
            table: "AssessWithdrawals",
            columns: new[] { "OrganizationId", "CreatedAt" });

        // Indexed by Status alone, without OrganizationId, so queries that select withdrawals by
        // status across all organizations can use it.
        migrationBuilder.CreateIndex(
            name: "IX_AssessWithdrawals_Status",
            table: "AssessWithdrawals",
            column: "Status");

        // This call names exactly the two columns that were added above with defaultValue: false.
        // It must stay after those AddColumn calls, because the columns it refers to exist only
        // once they have been added.
        migrationBuilder.DropBackfillDefaults("AssessAttempts", "AwaitingPayment");
        migrationBuilder.DropBackfillDefaults("AssessPlans", "PaymentsEnabled");
    }

    /// <summary>
    /// Reverses Up. Dropping AssessPayments also removes its foreign key to AssessSittings and its
    /// indexes, and all payment, wallet, withdrawal and payout rows are lost.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "AssessPayments");

        migrationBuilder.DropTable(
            name: "AssessPayoutAccounts");

        migrationBuilder.DropTable(
            name: "AssessWalletEntries");

        migrationBuilder.DropTable(
            name: "AssessWithdrawals");

        // The filtered unique index is dropped before the PaymentId column it covers.
        migrationBuilder.DropIndex(
            name: "IX_AssessCandidates_PaymentId",
            table: "AssessCandidates");

        // The sitting price and payment mode values are discarded here and are not restored if Up
        // runs again; PaymentMode is backfilled to "None".
        migrationBuilder.DropColumn(
            name: "PaymentMode",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "PriceMinor",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "PaymentsEnabled",
            table: "AssessPlans");

        migrationBuilder.DropColumn(
            name: "PaymentsEnabledOverride",
            table: "AssessOrganizations");

        migrationBuilder.DropColumn(
            name: "PaymentId",
            table: "AssessCandidates");

        migrationBuilder.DropColumn(
            name: "Phone",
            table: "AssessCandidates");

        // Dropping these columns discards any awaiting-payment state recorded on attempts.
        migrationBuilder.DropColumn(
            name: "AwaitingPayment",
            table: "AssessAttempts");

        migrationBuilder.DropColumn(
            name: "AwaitingPaymentSince",
            table: "AssessAttempts");
    }
}
