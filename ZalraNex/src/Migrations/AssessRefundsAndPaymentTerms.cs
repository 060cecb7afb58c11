/*
 * Changes the schema for refunds, payment terms and candidate revocation. Up adds three nullable
 * refund columns to AssessPayments, two nullable payment-terms acceptance columns to
 * AssessOrganizations and a non-null IsRevoked flag to AssessCandidates. Down drops the same six
 * columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261010090629_AssessRefundsAndPaymentTerms")]
    public partial class AssessRefundsAndPaymentTerms : Migration
    {
        /// <summary>
        /// Every added column except IsRevoked is nullable, so existing rows need no value and
        /// simply read as null until the application fills them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "RefundReturnReference",
                table: "AssessPayments",
                type: "character varying(100)",
                maxLength: 100,
                nullable: true);

            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "RefundReturnedAt",
                table: "AssessPayments",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RefundedByName",
                table: "AssessPayments",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "PaymentTermsAcceptedAt",
                table: "AssessOrganizations",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PaymentTermsAcceptedBy",
                table: "AssessOrganizations",
                type: "text",
                nullable: true);

            // The column is non-nullable, so defaultValue false gives each existing candidate row
            // a value as the column is added; without a default, PostgreSQL rejects a NOT NULL
            // column on a table that already has rows.
            migrationBuilder.AddColumn<bool>(
                name: "IsRevoked",
                table: "AssessCandidates",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // This call comes after the AddColumn above because it names the IsRevoked column,
            // which must already exist.
            migrationBuilder.DropBackfillDefaults("AssessCandidates", "IsRevoked");
        }

        /// <summary>
        /// Dropping these columns on rollback discards any refund, payment-terms or revocation data
        /// written since Up ran.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "RefundReturnReference",
                table: "AssessPayments");

            migrationBuilder.DropColumn(
                name: "RefundReturnedAt",
                table: "AssessPayments");

            migrationBuilder.DropColumn(
                name: "RefundedByName",
                table: "AssessPayments");

            migrationBuilder.DropColumn(
                name: "PaymentTermsAcceptedAt",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "PaymentTermsAcceptedBy",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "IsRevoked",
                table: "AssessCandidates");
        }
    }
}
