/*
 * Adds a nullable VerificationToken column of at most 32 characters to Certificates, with a unique
 * index covering only rows where it is set. Down undoes both steps in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261019144140_CertificateVerificationToken")]
    public partial class CertificateVerificationToken : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing certificate rows need no value when the migration runs.
            migrationBuilder.AddColumn<string>(
                name: "VerificationToken",
                table: "Certificates",
                type: "character varying(32)",
                maxLength: 32,
                nullable: true);

            // The filter leaves NULLs out of the index, so any number of rows may lack a token
            // while no two set tokens may be equal.
            migrationBuilder.CreateIndex(
                name: "IX_Certificates_VerificationToken",
                table: "Certificates",
                column: "VerificationToken",
                unique: true,
                filter: "\"VerificationToken\" IS NOT NULL");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is dropped before the column it covers.
            migrationBuilder.DropIndex(
                name: "IX_Certificates_VerificationToken",
                table: "Certificates");

            // Dropping the column discards every stored token.
            migrationBuilder.DropColumn(
                name: "VerificationToken",
                table: "Certificates");
        }
    }
}
