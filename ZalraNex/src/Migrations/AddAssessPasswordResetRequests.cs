/*
 * Entity Framework Core migration that creates the AssessPasswordResetRequests table and removes
 * it on rollback. Up builds the table, its primary key and two indexes, and Down drops the whole
 * table. The attributes bind the migration to AppDbContext and give it the id that sets its place
 * among the other migrations.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261007210155_AddAssessPasswordResetRequests")]
public partial class AddAssessPasswordResetRequests : Migration {
    public AddAssessPasswordResetRequests() {
    }

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // UpdatedAt is the only nullable column, so a new row may leave it unset; CodeHash is
        // limited to 64 characters.
        migrationBuilder.CreateTable(
            name: "AssessPasswordResetRequests",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                AssessOrgUserId = table.Column<Guid>(type: "uuid", nullable: false),
                CodeHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AssessPasswordResetRequests", x => x.Id);
            });

        // This index is not unique, so one AssessOrgUserId may have several request rows, and
        // lookups by user can use the index.
        migrationBuilder.CreateIndex(
            name: "IX_AssessPasswordResetRequests_AssessOrgUserId",
            table: "AssessPasswordResetRequests",
            column: "AssessOrgUserId");

        // Because the index is unique, the database rejects an insert whose CodeHash matches an
        // existing row.
        migrationBuilder.CreateIndex(
            name: "IX_AssessPasswordResetRequests_CodeHash",
            table: "AssessPasswordResetRequests",
            column: "CodeHash",
            unique: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the table also removes its primary key and both indexes, so Down needs no
        // separate DropIndex calls.
        migrationBuilder.DropTable(
            name: "AssessPasswordResetRequests");
    }
}
