using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261010091602_AssessWithdrawalTransfers")]
    public partial class AssessWithdrawalTransfers : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each NOT NULL column here has a default so that rows already in AssessWithdrawals
            // can receive a value. The lengths 12, 30, 100, 30 and 200 are enforced by the column
            // types.
            migrationBuilder.AddColumn<string>(
                name: "Kind",
                table: "AssessWithdrawals",
                type: "character varying(12)",
                maxLength: 12,
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "BankCode",
                table: "AssessWithdrawals",
                type: "character varying(30)",
                maxLength: 30,
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "BankName",
                table: "AssessWithdrawals",
                type: "character varying(100)",
                maxLength: 100,
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "AccountNumber",
                table: "AssessWithdrawals",
                type: "character varying(30)",
                maxLength: 30,
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "AccountName",
                table: "AssessWithdrawals",
                type: "character varying(200)",
                maxLength: 200,
                nullable: false,
                defaultValue: "");

            // TransferReference and RecipientCode are nullable and need no default, so existing
            // withdrawals get null.
            migrationBuilder.AddColumn<string>(
                name: "TransferReference",
                table: "AssessWithdrawals",
                type: "character varying(60)",
                maxLength: 60,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RecipientCode",
                table: "AssessWithdrawals",
                type: "character varying(60)",
                maxLength: 60,
                nullable: true);

            // At most one withdrawal may carry a given TransferReference, and a second row with
            // the same reference fails with a unique violation. The filter keeps rows without a
            // reference out of the index, so any number of those may exist.
            migrationBuilder.CreateIndex(
                name: "IX_AssessWithdrawals_TransferReference",
                table: "AssessWithdrawals",
                column: "TransferReference",
                unique: true,
                filter: "\"TransferReference\" IS NOT NULL");

            // Called last so that every listed column already exists. It names only the five NOT
            // NULL columns added with a default; the two nullable columns are not listed.
            migrationBuilder.DropBackfillDefaults("AssessWithdrawals", "AccountName", "AccountNumber", "BankCode", "BankName", "Kind");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is dropped before the column it is built on.
            migrationBuilder.DropIndex(
                name: "IX_AssessWithdrawals_TransferReference",
                table: "AssessWithdrawals");

            migrationBuilder.DropColumn(
                name: "Kind",
                table: "AssessWithdrawals");

            migrationBuilder.DropColumn(
                name: "BankCode",
                table: "AssessWithdrawals");

            migrationBuilder.DropColumn(
                name: "BankName",
                table: "AssessWithdrawals");

            migrationBuilder.DropColumn(
                name: "AccountNumber",
                table: "AssessWithdrawals");

            migrationBuilder.DropColumn(
                name: "AccountName",
                table: "AssessWithdrawals");

            migrationBuilder.DropColumn(
                name: "TransferReference",
                table: "AssessWithdrawals");

            migrationBuilder.DropColumn(
                name: "RecipientCode",
                table: "AssessWithdrawals");
        }
    }
}
