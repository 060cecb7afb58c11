/*
 * Adds a required boolean IsBookingFee column to the AssessBookingLines table in Up and removes it
 * in Down. Up calls DropBackfillDefaults only after the column exists.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261017135051_AssessBookingLineIsBookingFee")]
    public partial class AssessBookingLineIsBookingFee : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills existing rows, so the NOT NULL column can be added to a
            // table that already holds data.
            migrationBuilder.AddColumn<bool>(
                name: "IsBookingFee",
                table: "AssessBookingLines",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.DropBackfillDefaults("AssessBookingLines", "IsBookingFee");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored flag; running Up again brings each row
            // back as false.
            migrationBuilder.DropColumn(
                name: "IsBookingFee",
                table: "AssessBookingLines");
        }

	public AssessBookingLineIsBookingFee() { }
    }
}
