using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20260921190000_AddHubtelSavedRecipients")]
public partial class AddHubtelSavedRecipients : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Deleting a school deletes its saved recipients. AccountName is the only optional detail;
        // channel and account number are required.
        migrationBuilder.CreateTable(
            name: "HubtelSavedRecipients",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                Kind = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                Label = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                Channel = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                ChannelName = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                AccountNumber = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                AccountName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                CreatedByActor = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_HubtelSavedRecipients", x => x.Id);
                table.ForeignKey(
                    name: "FK_HubtelSavedRecipients_Schools_SchoolId",
                    column: x => x.SchoolId,
                    principalTable: "Schools",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // The index is not unique, so the same school can save the same kind, label or account
        // more than once.
        migrationBuilder.CreateIndex(
            name: "IX_HubtelSavedRecipients_SchoolId_Kind",
            table: "HubtelSavedRecipients",
            columns: new[] { "SchoolId", "Kind" });
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rolling back discards every saved recipient.
        migrationBuilder.DropTable(
            name: "HubtelSavedRecipients");
    }
}
