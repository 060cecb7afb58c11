#nullable disable

namespace ZalraNex.Migrations;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

[DbContext(typeof(AppDbContext))]
[Migration("20261010130000_AddExpansionWaitlist")]
public partial class AddExpansionWaitlist : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The table has no foreign keys, so entries are not tied to any school and stay when
        // schools are deleted. Country holds at most two characters.
        migrationBuilder.CreateTable(
            name: "ExpansionWaitlistEntries",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                Email = table.Column<string>(type: "character varying(254)", maxLength: 254, nullable: false),
                Name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                Country = table.Column<string>(type: "character varying(2)", maxLength: 2, nullable: false),
                Organisation = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                Role = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                Phone = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                Notes = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                Source = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                ContactedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                ContactedBy = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                InternalNote = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ExpansionWaitlistEntries", x => x.Id);
            });

        // Country comes first, so one country's entries can be read in CreatedAt order.
        migrationBuilder.CreateIndex(
            name: "IX_ExpansionWaitlistEntries_Country_CreatedAt",
            table: "ExpansionWaitlistEntries",
            columns: new[] { "Country", "CreatedAt" });

        // The unique index allows one entry per Email value. The comparison is exact, so addresses
        // that differ only in letter case are stored as separate entries.
        migrationBuilder.CreateIndex(
            name: "IX_ExpansionWaitlistEntries_Email",
            table: "ExpansionWaitlistEntries",
            column: "Email",
            unique: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the table loses every waitlist entry, including contact notes.
        migrationBuilder.DropTable(
            name: "ExpansionWaitlistEntries");
    }
}
