/*
 * Adds a PostgreSQL table that holds one payroll profile per staff member: a base salary as an
 * integer amount, tax and social numbers, allowance and deduction lists as JSON, and payout
 * details for either a mobile-money or a bank channel. Up creates the table, links it to Staff and
 * indexes it. Down drops the table again.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260917125456_AddStaffPayrollProfile")]
    public partial class AddStaffPayrollProfile : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column types (uuid, jsonb, timestamp with time zone) are PostgreSQL-specific.
            // PayoutChannel is the only required payout field. The mobile-money and bank fields
            // are all nullable, so a row can leave the unused channel's fields empty.
            migrationBuilder.CreateTable(
                name: "StaffPayrollProfiles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    StaffId = table.Column<Guid>(type: "uuid", nullable: false),
                    BasicSalaryMinor = table.Column<long>(type: "bigint", nullable: false),
                    SsnitNumber = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    TinNumber = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    AllowancesJson = table.Column<string>(type: "jsonb", nullable: true),
                    DeductionsJson = table.Column<string>(type: "jsonb", nullable: true),
                    PayoutChannel = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    MomoNetwork = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    MomoNumber = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: true),
                    BankCode = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: true),
                    BankAccountNumber = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    ResolvedAccountName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // No database default is set for Id, so each inserted row must carry its own
                    // Guid.
                    table.PrimaryKey("PK_StaffPayrollProfiles", x => x.Id);
                    // With Cascade, deleting a Staff row also deletes its payroll profile. An
                    // insert whose StaffId has no matching Staff row is rejected.
                    table.ForeignKey(
                        name: "FK_StaffPayrollProfiles_Staff_StaffId",
                        column: x => x.StaffId,
                        principalTable: "Staff",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This index is non-unique and has no foreign key behind it, so it only speeds lookups
            // of a school's profiles.
            migrationBuilder.CreateIndex(
                name: "IX_StaffPayrollProfiles_SchoolId",
                table: "StaffPayrollProfiles",
                column: "SchoolId");

            // Being unique, this index allows at most one profile per staff member. A second
            // insert with the same StaffId fails.
            migrationBuilder.CreateIndex(
                name: "IX_StaffPayrollProfiles_StaffId",
                table: "StaffPayrollProfiles",
                column: "StaffId",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its indexes and foreign key, and any stored payroll
            // data is lost.
            migrationBuilder.DropTable(
                name: "StaffPayrollProfiles");
        }
    }
}
