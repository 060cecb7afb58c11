/*
 * Adds the schema for gate visitor tracking. Up creates a table of people allowed to collect a
 * given student and a table of visitor log entries, both tied to a school, and then adds their
 * indexes. Down drops both tables. The log table has a foreign key to the pickup-person table, so
 * the pickup table is created first and dropped last. Rows of either table are removed when their
 * school is deleted, but a log entry blocks deletion of the student or pickup person it
 * references.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260930100000_AddVisitorGateManagement")]
    public partial class AddVisitorGateManagement : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Created before VisitorLogEntries because that table's foreign key points here.
            migrationBuilder.CreateTable(
                name: "AuthorizedPickupPersons",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    StudentId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Relationship = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    PhoneNumber = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    PhotoUrl = table.Column<string>(type: "text", nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AuthorizedPickupPersons", x => x.Id);
                    // Cascade means deleting a school also deletes its pickup-person rows.
                    table.ForeignKey(
                        name: "FK_AuthorizedPickupPersons_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade means deleting a student removes their pickup persons, but only if
                    // no log entry references those persons, because of the Restrict key on the
                    // log table.
                    table.ForeignKey(
                        name: "FK_AuthorizedPickupPersons_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // StudentId and AuthorizedPickupPersonId are nullable, so an entry can be logged
            // without linking it to a student or a pickup person. CheckedOutAt stays null until a
            // value is written.
            migrationBuilder.CreateTable(
                name: "VisitorLogEntries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    EntryType = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    VisitorName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    VisitorPhone = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: true),
                    Purpose = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    PhotoUrl = table.Column<string>(type: "text", nullable: true),
                    CheckedInBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    CheckedInAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CheckedOutAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    StudentId = table.Column<Guid>(type: "uuid", nullable: true),
                    AuthorizedPickupPersonId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitorLogEntries", x => x.Id);
                    // The name ends in "~" because PostgreSQL limits identifiers to 63 characters
                    // and the full generated name is longer. Restrict makes the database reject
                    // deleting a pickup person while any log entry references them.
                    table.ForeignKey(
                        name: "FK_VisitorLogEntries_AuthorizedPickupPersons_AuthorizedPickupP~",
                        column: x => x.AuthorizedPickupPersonId,
                        principalTable: "AuthorizedPickupPersons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Log entries are deleted along with their school.
                    table.ForeignKey(
                        name: "FK_VisitorLogEntries_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A student referenced by any log entry cannot be deleted. This also blocks
                    // the student-to-pickup-person cascade from removing that student.
                    table.ForeignKey(
                        name: "FK_VisitorLogEntries_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // SchoolId leads this composite index, so it also serves lookups and the foreign key
            // on SchoolId alone. That is why no separate SchoolId index is created.
            migrationBuilder.CreateIndex(
                name: "IX_AuthorizedPickupPersons_SchoolId_StudentId",
                table: "AuthorizedPickupPersons",
                columns: new[] { "SchoolId", "StudentId" });

            // Needed as well as the composite index because a composite index leading with
            // SchoolId cannot serve lookups by StudentId alone, such as those the Students foreign
            // key uses.
            migrationBuilder.CreateIndex(
                name: "IX_AuthorizedPickupPersons_StudentId",
                table: "AuthorizedPickupPersons",
                column: "StudentId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitorLogEntries_AuthorizedPickupPersonId",
                table: "VisitorLogEntries",
                column: "AuthorizedPickupPersonId");

            // Serves queries for one school's entries over a time range, for example a single day
            // ordered by check-in time. It also covers the SchoolId foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_VisitorLogEntries_SchoolId_CheckedInAt",
                table: "VisitorLogEntries",
                columns: new[] { "SchoolId", "CheckedInAt" });

            // Supports the Restrict check on the Students key, which must find referencing log
            // entries whenever a student is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_VisitorLogEntries_StudentId",
                table: "VisitorLogEntries",
                column: "StudentId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped first because it holds the foreign key into AuthorizedPickupPersons.
            // Reversing the order would fail while that key exists.
            migrationBuilder.DropTable(
                name: "VisitorLogEntries");

            migrationBuilder.DropTable(
                name: "AuthorizedPickupPersons");
        }
    }
}
