/*
 * Up adds timetabling to the schema. It creates three tables: periods of the school day, slots
 * that place a class subject in a class room for a term, day and period, and alert logs kept per
 * slot and date. It also adds links from ClassSubjects and SchoolUsers to Staff, a weekly
 * frequency, and two reminder flags on Schools. The new tables are created in dependency order,
 * then indexes, then the foreign keys to Staff. Down undoes this in reverse: constraints first,
 * then the tables from most dependent to least, then indexes and columns.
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
    [Migration("20260919185011_AddTimetabling")]
    public partial class AddTimetabling : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // TimetablePeriods comes first because TimetableSlots points at it. Order defaults to
            // 0 and IsTeachingPeriod defaults to true for inserts that leave them out.
            migrationBuilder.CreateTable(
                name: "TimetablePeriods",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    StartTime = table.Column<TimeOnly>(type: "time without time zone", nullable: false),
                    EndTime = table.Column<TimeOnly>(type: "time without time zone", nullable: false),
                    Order = table.Column<int>(type: "integer", nullable: false, defaultValue: 0),
                    IsTeachingPeriod = table.Column<bool>(type: "boolean", nullable: false, defaultValue: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TimetablePeriods", x => x.Id);
                    // Deleting a school deletes its periods through this cascade.
                    table.ForeignKey(
                        name: "FK_TimetablePeriods_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each slot ties together a school, term, class room, day, period and class subject,
            // with an optional room label of up to 100 characters.
            migrationBuilder.CreateTable(
                name: "TimetableSlots",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    TermId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "uuid", nullable: false),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    TimetablePeriodId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClassSubjectId = table.Column<Guid>(type: "uuid", nullable: false),
                    RoomLabel = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TimetableSlots", x => x.Id);
                    // Every reference except the one to TimetablePeriods cascades, so removing a
                    // class room, class subject, school or term also removes its slots.
                    table.ForeignKey(
                        name: "FK_TimetableSlots_ClassRooms_ClassRoomId",
                        column: x => x.ClassRoomId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TimetableSlots_ClassSubjects_ClassSubjectId",
                        column: x => x.ClassSubjectId,
                        principalTable: "ClassSubjects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TimetableSlots_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TimetableSlots_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict makes a period undeletable while any slot still uses it. The slots
                    // must be deleted or moved to another period first, otherwise the delete
                    // fails.
                    table.ForeignKey(
                        name: "FK_TimetableSlots_TimetablePeriods_TimetablePeriodId",
                        column: x => x.TimetablePeriodId,
                        principalTable: "TimetablePeriods",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Alert logs are created after TimetableSlots because they reference it. Deleting a
            // slot cascades to its logs.
            migrationBuilder.CreateTable(
                name: "TimetableSlotAlertLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    TimetableSlotId = table.Column<Guid>(type: "uuid", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TimetableSlotAlertLogs", x => x.Id);
                    table.ForeignKey(
                        name: "FK_TimetableSlotAlertLogs_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TimetableSlotAlertLogs_TimetableSlots_TimetableSlotId",
                        column: x => x.TimetableSlotId,
                        principalTable: "TimetableSlots",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // StaffId is nullable with no default, so existing SchoolUsers rows get null and stay
            // valid.
            migrationBuilder.AddColumn<Guid>(
                name: "StaffId",
                table: "SchoolUsers",
                type: "uuid",
                nullable: true);

            // The column is non-nullable, so defaultValue false fills every existing school and
            // reminders start switched off. The SMS flag below works the same way.
            migrationBuilder.AddColumn<bool>(
                name: "ClassReminderPushEnabled",
                table: "Schools",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "ClassReminderSmsEnabled",
                table: "Schools",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // TeacherId is nullable so that existing class subjects start with no teacher and the
            // SetNull rule added later has a legal value to write.
            migrationBuilder.AddColumn<Guid>(
                name: "TeacherId",
                table: "ClassSubjects",
                type: "uuid",
                nullable: true);

            // Existing ClassSubjects rows receive 0 here, because the column cannot be null.
            migrationBuilder.AddColumn<int>(
                name: "WeeklyFrequency",
                table: "ClassSubjects",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // PostgreSQL does not index foreign key columns by itself. Indexes like this one keep
            // joins and cascade or set-null updates on that column from scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_ClassSubjects_TeacherId",
                table: "ClassSubjects",
                column: "TeacherId");

            // The filter leaves null StaffId values out of the index. Any number of users can have
            // no staff link, but a given staff id can appear on at most one SchoolUsers row.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolUsers_StaffId",
                table: "SchoolUsers",
                column: "StaffId",
                unique: true,
                filter: "\"StaffId\" IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_TimetablePeriods_SchoolId",
                table: "TimetablePeriods",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_TimetableSlotAlertLogs_SchoolId",
                table: "TimetableSlotAlertLogs",
                column: "SchoolId");

            // This unique pair allows at most one log per slot per date. For example, a second row
            // for the same slot and date fails the insert. With TimetableSlotId leading, the index
            // also serves lookups by slot alone, which is why that column gets no separate index.
            migrationBuilder.CreateIndex(
                name: "IX_TimetableSlotAlertLogs_TimetableSlotId_Date",
                table: "TimetableSlotAlertLogs",
                columns: new[] { "TimetableSlotId", "Date" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_TimetableSlots_ClassRoomId",
                table: "TimetableSlots",
                column: "ClassRoomId");

            migrationBuilder.CreateIndex(
                name: "IX_TimetableSlots_ClassSubjectId",
                table: "TimetableSlots",
                column: "ClassSubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_TimetableSlots_SchoolId",
                table: "TimetableSlots",
                column: "SchoolId");

            // This index stops two slots in the same term from claiming the same class room on the
            // same day and period. A second insert with those four values fails. TermId leads, so
            // lookups by term use this index and TermId has no index of its own. The name string
            // must be kept exactly as written, including the trailing tilde, for anything that
            // later drops or renames the index.
            migrationBuilder.CreateIndex(
                name: "IX_TimetableSlots_TermId_ClassRoomId_DayOfWeek_TimetablePeriod~",
                table: "TimetableSlots",
                columns: new[] { "TermId", "ClassRoomId", "DayOfWeek", "TimetablePeriodId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_TimetableSlots_TimetablePeriodId",
                table: "TimetableSlots",
                column: "TimetablePeriodId");

            // Deleting a staff member sets TeacherId to null instead of deleting the class
            // subject. The foreign key is added only now, after the column and its index exist.
            migrationBuilder.AddForeignKey(
                name: "FK_ClassSubjects_Staff_TeacherId",
                table: "ClassSubjects",
                column: "TeacherId",
                principalTable: "Staff",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            // Likewise, deleting a staff member clears StaffId on the user row and keeps the user.
            migrationBuilder.AddForeignKey(
                name: "FK_SchoolUsers_Staff_StaffId",
                table: "SchoolUsers",
                column: "StaffId",
                principalTable: "Staff",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            // Runs last in Up, after the AddColumn calls that supplied defaultValue for
            // WeeklyFrequency and both reminder flags. It receives each table and the names of the
            // columns those calls added.
            migrationBuilder.DropBackfillDefaults("ClassSubjects", "WeeklyFrequency");
            migrationBuilder.DropBackfillDefaults("Schools", "ClassReminderPushEnabled", "ClassReminderSmsEnabled");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The Staff foreign keys are dropped before their indexes and columns, reversing the
            // last steps of Up.
            migrationBuilder.DropForeignKey(
                name: "FK_ClassSubjects_Staff_TeacherId",
                table: "ClassSubjects");

            migrationBuilder.DropForeignKey(
                name: "FK_SchoolUsers_Staff_StaffId",
                table: "SchoolUsers");

            // Tables are dropped from most dependent to least: alert logs reference slots, and
            // slots reference periods with Restrict.
            migrationBuilder.DropTable(
                name: "TimetableSlotAlertLogs");

            migrationBuilder.DropTable(
                name: "TimetableSlots");

            migrationBuilder.DropTable(
                name: "TimetablePeriods");

            // Indexes on the added columns are dropped before the columns they cover.
            migrationBuilder.DropIndex(
                name: "IX_SchoolUsers_StaffId",
                table: "SchoolUsers");

            migrationBuilder.DropIndex(
                name: "IX_ClassSubjects_TeacherId",
                table: "ClassSubjects");

            // Dropping these columns discards their data. Running Up again refills them with null,
            // false or 0, not with the earlier values.
            migrationBuilder.DropColumn(
                name: "StaffId",
                table: "SchoolUsers");

            migrationBuilder.DropColumn(
                name: "ClassReminderPushEnabled",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "ClassReminderSmsEnabled",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "TeacherId",
                table: "ClassSubjects");

            // This is the last column Up added to ClassSubjects, so the schema is back to its
            // prior shape once it is gone.
            migrationBuilder.DropColumn(
                name: "WeeklyFrequency",
                table: "ClassSubjects");

        }
    }
}
