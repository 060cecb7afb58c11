/*
 * Creates WhatsAppSessions, keyed by phone number and optionally linked to a parent and an active
 * student, with an index on each of those three columns; Down drops the table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddWhatsAppSessions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only PhoneNumber, LastMessageAt and the creation time are required, so a session can
            // exist before it is linked to a parent or student.
            migrationBuilder.CreateTable(
                name: "WhatsAppSessions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    PhoneNumber = table.Column<string>(type: "text", nullable: false),
                    ParentId = table.Column<Guid>(type: "uuid", nullable: true),
                    ActiveStudentId = table.Column<Guid>(type: "uuid", nullable: true),
                    PendingAction = table.Column<string>(type: "text", nullable: true),
                    LastMessageAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WhatsAppSessions", x => x.Id);
                    // SetNull: deleting a parent keeps its sessions and clears their ParentId
                    // instead of deleting them.
                    table.ForeignKey(
                        name: "FK_WhatsAppSessions_Parents_ParentId",
                        column: x => x.ParentId,
                        principalTable: "Parents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Same rule for students: deleting the active student leaves the session in
                    // place with a null ActiveStudentId.
                    table.ForeignKey(
                        name: "FK_WhatsAppSessions_Students_ActiveStudentId",
                        column: x => x.ActiveStudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Indexes on the two foreign key columns let PostgreSQL find the sessions to update
            // when a parent or student is deleted, and serve lookups by either one.
            migrationBuilder.CreateIndex(
                name: "IX_WhatsAppSessions_ActiveStudentId",
                table: "WhatsAppSessions",
                column: "ActiveStudentId");

            migrationBuilder.CreateIndex(
                name: "IX_WhatsAppSessions_ParentId",
                table: "WhatsAppSessions",
                column: "ParentId");

            // Unique on the exact stored text, so there is one session per phone number string;
            // the same number written in two formats would count as two sessions.
            migrationBuilder.CreateIndex(
                name: "IX_WhatsAppSessions_PhoneNumber",
                table: "WhatsAppSessions",
                column: "PhoneNumber",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "WhatsAppSessions");
        }
    }
}
