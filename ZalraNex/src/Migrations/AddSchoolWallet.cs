/*
 * Adds two PostgreSQL tables for Entity Framework Core, both keyed by uuid and tied to an existing
 * Schools table. One table holds a running balance per school, and the other holds a ledger of
 * entries that each record an amount and the balance after it. Up creates both tables, then their
 * indexes, and Down removes the tables again. The attributes bind the migration to AppDbContext
 * and give the id that orders it among other migrations.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260923192001_AddSchoolWallet")]
    public partial class AddSchoolWallet : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The ledger table. Direction and Reason are required strings of at most 20 and 30
            // characters, and ReferenceId is the only optional column besides UpdatedAt.
            migrationBuilder.CreateTable(
                name: "SchoolWalletEntries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Direction = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Reason = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    BalanceAfterMinor = table.Column<long>(type: "bigint", nullable: false),
                    ReferenceId = table.Column<Guid>(type: "uuid", nullable: true),
                    IdempotencyKey = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Description = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Entries are identified by their own Id, not by school and time.
                    table.PrimaryKey("PK_SchoolWalletEntries", x => x.Id);
                    // Cascade means deleting a school also deletes all of its ledger entries, and
                    // the Schools table must already exist when this runs.
                    table.ForeignKey(
                        name: "FK_SchoolWalletEntries_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The balance table links only to Schools and has no key to the ledger. LastEntryAt is
            // nullable, so a wallet row can exist before any entry is written.
            migrationBuilder.CreateTable(
                name: "SchoolWallets",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    BalanceMinor = table.Column<long>(type: "bigint", nullable: false),
                    LastEntryAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolWallets", x => x.Id);
                    // Deleting a school also deletes its wallet row.
                    table.ForeignKey(
                        name: "FK_SchoolWallets_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Unique across all schools, so a second insert with an existing key fails at the
            // database instead of adding a duplicate entry. The column is non-nullable, so every
            // entry must carry a key.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolWalletEntries_IdempotencyKey",
                table: "SchoolWalletEntries",
                column: "IdempotencyKey",
                unique: true);

            // Serves queries for one school's entries filtered or sorted by CreatedAt, with
            // SchoolId leading.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolWalletEntries_SchoolId_CreatedAt",
                table: "SchoolWalletEntries",
                columns: new[] { "SchoolId", "CreatedAt" });

            // Uniqueness allows at most one wallet row per school.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolWallets_SchoolId",
                table: "SchoolWallets",
                column: "SchoolId",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Neither table references the other, so the drop order is free, and dropping a table
            // removes its keys and indexes with it.
            migrationBuilder.DropTable(
                name: "SchoolWalletEntries");

            migrationBuilder.DropTable(
                name: "SchoolWallets");
        }
    }
}
