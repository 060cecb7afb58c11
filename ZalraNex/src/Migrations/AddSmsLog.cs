using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20260813154816_AddSmsLog")]

public partial class AddSmsLog : Migration {
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.CreateTable(
            name: "SmsLogs",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                SchoolId = table.Column<Guid>(type: "uuid", nullable: true),
                Recipient = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                MessageType = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                SentAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                IsBilledToSchool = table.Column<bool>(type: "boolean", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_SmsLogs", x => x.Id);
                // SetNull keeps SMS log rows when their school is deleted, with SchoolId cleared.
                // This only works because SchoolId is nullable.
                table.ForeignKey(
                    name: "FK_SmsLogs_Schools_SchoolId",
                    column: x => x.SchoolId,
                    principalTable: "Schools",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
            });

        // SchoolId leads this index, so it serves both foreign-key lookups and per-school queries
        // ranged or ordered by SentAt.
        migrationBuilder.CreateIndex(
            name: "IX_SmsLogs_SchoolId_SentAt",
            table: "SmsLogs",
            columns: new[] { "SchoolId", "SentAt" });
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rolling back discards every logged SMS.
        migrationBuilder.DropTable(
            name: "SmsLogs");
    }
}
