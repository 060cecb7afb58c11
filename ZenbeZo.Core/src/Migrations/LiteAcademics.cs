/*
 * Creates the schema for grading systems and their scales, assessment weights, attendance, student
 * assessments and remarks: nine tables with their foreign keys and indexes. Down removes the same
 * nine tables. Up builds each table before any table in this migration that refers to it, so both
 * template and school grading-system tables come before their scale tables. Every index is added
 * only after all nine tables exist. The tables also point at Schools, ClassRooms, Terms,
 * Enrollments and Subjects, which this migration does not create. Down drops the dependent tables
 * first and the two grading-system tables last.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using ZenbeZo.Core.Data;

namespace ZenbeZo.Core.Migrations
{
    public partial class LiteAcademics : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Grading-system rows that belong to no school: there is no SchoolId column and no
            // foreign key, so deleting a school never touches them. Guid keys are stored as TEXT,
            // booleans as INTEGER, and CreatedAt/UpdatedAt as long integers; every table below
            // uses the same storage pattern. Config is unbounded, nullable TEXT.
            migrationBuilder.CreateTable(
                name: "GradingSystemTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Type = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Description = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSystem = table.Column<bool>(type: "INTEGER", nullable: false),
                    Config = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GradingSystemTemplates", x => x.Id);
                });

            // Scale rows for a template. Precision 6 with scale 2 declares up to four digits
            // before the point and two after, so the widest MinScore or MaxScore is 9999.99. Order
            // is a required integer with no index or uniqueness, so two rows of one template may
            // share an Order value.
            migrationBuilder.CreateTable(
                name: "GradingScaleTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    GradingSystemTemplateId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Grade = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    MinScore = table.Column<decimal>(type: "TEXT", precision: 6, scale: 2, nullable: false),
                    MaxScore = table.Column<decimal>(type: "TEXT", precision: 6, scale: 2, nullable: false),
                    Remark = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Interpretation = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Order = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GradingScaleTemplates", x => x.Id);
                    // Cascade means deleting a GradingSystemTemplates row removes all of its scale
                    // rows in the same delete. The template's scales do not have to be cleared
                    // first.
                    table.ForeignKey(
                        name: "FK_GradingScaleTemplates_GradingSystemTemplates_GradingSystemTemplateId",
                        column: x => x.GradingSystemTemplateId,
                        principalTable: "GradingSystemTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Weight rows per school. The SchoolId index created later is not unique, so the
            // schema alone allows several weight rows for one school. ClassScore and ExamScore
            // declare no precision or scale, unlike the score columns in the scale and assessment
            // tables.
            migrationBuilder.CreateTable(
                name: "AssessmentWeights",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ClassScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    ExamScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessmentWeights", x => x.Id);
                    // Every SchoolId key in this migration cascades the same way. Deleting one
                    // Schools row makes the database remove that school's weights, grading
                    // systems, scales, attendance submissions and records, assessments and
                    // remarks.
                    table.ForeignKey(
                        name: "FK_AssessmentWeights_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Same columns and length limits as GradingSystemTemplates, plus SchoolId. The unique
            // (SchoolId, Name) index created later lets two schools each own a system with the
            // same name, but stops one school from holding two systems with that name.
            migrationBuilder.CreateTable(
                name: "GradingSystems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Type = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Description = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSystem = table.Column<bool>(type: "INTEGER", nullable: false),
                    Config = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GradingSystems", x => x.Id);
                    table.ForeignKey(
                        name: "FK_GradingSystems_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Scale rows with two cascading parents, a grading system and a school. Deleting a
            // school can reach a scale row directly or through the school's grading system, and
            // either path removes it.
            migrationBuilder.CreateTable(
                name: "GradingScales",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    GradingSystemId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Grade = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    MinScore = table.Column<decimal>(type: "TEXT", precision: 6, scale: 2, nullable: false),
                    MaxScore = table.Column<decimal>(type: "TEXT", precision: 6, scale: 2, nullable: false),
                    Remark = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Interpretation = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Order = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GradingScales", x => x.Id);
                    table.ForeignKey(
                        name: "FK_GradingScales_GradingSystems_GradingSystemId",
                        column: x => x.GradingSystemId,
                        principalTable: "GradingSystems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_GradingScales_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // At most one submission per classroom per date, enforced by the unique (ClassRoomId,
            // Date) index created later. A second submission for the same classroom and day fails
            // on insert. SubmittedBy is required, up to 256 characters.
            migrationBuilder.CreateTable(
                name: "AttendanceSubmissions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TermId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Date = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    SubmittedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    SubmittedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AttendanceSubmissions", x => x.Id);
                    // Deleting a classroom removes all of its submissions.
                    table.ForeignKey(
                        name: "FK_AttendanceSubmissions_ClassRooms_ClassRoomId",
                        column: x => x.ClassRoomId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AttendanceSubmissions_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // No onDelete is passed here, so the builder's default, NoAction, applies. The
                    // other three Terms keys in this migration use Restrict instead.
                    table.ForeignKey(
                        name: "FK_AttendanceSubmissions_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id");
                });

            // Per-enrollment attendance for one day. The unique (EnrollmentId, Date) index allows
            // one row per enrollment per date, so marking the same enrollment twice for one day
            // fails on the second insert. Status is a required string of up to 20 characters; Note
            // is optional, up to 500.
            migrationBuilder.CreateTable(
                name: "AttendanceRecords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    EnrollmentId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TermId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Date = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Note = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    MarkedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    MarkedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AttendanceRecords", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AttendanceRecords_Enrollments_EnrollmentId",
                        column: x => x.EnrollmentId,
                        principalTable: "Enrollments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AttendanceRecords_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict makes deleting a Terms row fail while any attendance record still
                    // references it. The records must be removed before the term can be deleted.
                    table.ForeignKey(
                        name: "FK_AttendanceRecords_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // One row per enrollment, subject and term, enforced by the unique index on those
            // three columns created later. ClassWork, Exam and TotalScore are all nullable, so a
            // row can exist before any score is entered. The Submitted, Approved and Closed At/By
            // pairs and ReturnedReason are nullable, and no constraint ties them to Status.
            migrationBuilder.CreateTable(
                name: "StudentAssessments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    EnrollmentId = table.Column<Guid>(type: "TEXT", nullable: false),
                    SubjectId = table.Column<Guid>(type: "TEXT", nullable: false),
                    SubjectNameSnapshot = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    TermId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ClassWork = table.Column<decimal>(type: "TEXT", precision: 6, scale: 2, nullable: true),
                    Exam = table.Column<decimal>(type: "TEXT", precision: 6, scale: 2, nullable: true),
                    TotalScore = table.Column<decimal>(type: "TEXT", precision: 6, scale: 2, nullable: true),
                    AssessedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    SubmittedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    SubmittedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ApprovedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    ApprovedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ReturnedReason = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    ClosedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    ClosedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StudentAssessments", x => x.Id);
                    // Deleting an enrollment removes its assessments, just as it removes its
                    // attendance records and remarks through their own cascading keys.
                    table.ForeignKey(
                        name: "FK_StudentAssessments_Enrollments_EnrollmentId",
                        column: x => x.EnrollmentId,
                        principalTable: "Enrollments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_StudentAssessments_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict means a subject with any assessment row cannot be deleted; the
                    // delete fails instead of removing the scores.
                    table.ForeignKey(
                        name: "FK_StudentAssessments_Subjects_SubjectId",
                        column: x => x.SubjectId,
                        principalTable: "Subjects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_StudentAssessments_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // One remarks row per enrollment and term, enforced by the unique (EnrollmentId,
            // TermId) index created later. The status and workflow columns have the same names and
            // limits as in StudentAssessments. TeachersRemarks allows 1000 characters, twice the
            // limit on Conduct, Interest and Attitude. DaysPresent is a nullable integer that no
            // key links to AttendanceRecords.
            migrationBuilder.CreateTable(
                name: "StudentRemarks",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    EnrollmentId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TermId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Conduct = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    Interest = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    Attitude = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    TeachersRemarks = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    DaysPresent = table.Column<int>(type: "INTEGER", nullable: true),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    SubmittedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    SubmittedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ApprovedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    ApprovedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ReturnedReason = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    ClosedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    ClosedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StudentRemarks", x => x.Id);
                    table.ForeignKey(
                        name: "FK_StudentRemarks_Enrollments_EnrollmentId",
                        column: x => x.EnrollmentId,
                        principalTable: "Enrollments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_StudentRemarks_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_StudentRemarks_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Indexes start here, after all tables exist. Taken together, every foreign-key column
            // in this migration is the first column of at least one index, either alone or leading
            // a composite. Joins and cascading deletes can therefore find dependent rows through
            // an index.
            migrationBuilder.CreateIndex(
                name: "IX_AssessmentWeights_SchoolId",
                table: "AssessmentWeights",
                column: "SchoolId");

            // EnrollmentId is the first column, so this index also serves lookups by enrollment
            // alone and no separate EnrollmentId index is needed. The composite indexes on
            // StudentAssessments, StudentRemarks, GradingScales, GradingScaleTemplates and
            // AttendanceSubmissions cover their first column the same way.
            migrationBuilder.CreateIndex(
                name: "IX_AttendanceRecords_EnrollmentId_Date",
                table: "AttendanceRecords",
                columns: new[] { "EnrollmentId", "Date" },
                unique: true);

            // Non-unique, because many enrollments in one school share the same date. It also
            // covers lookups by SchoolId alone.
            migrationBuilder.CreateIndex(
                name: "IX_AttendanceRecords_SchoolId_Date",
                table: "AttendanceRecords",
                columns: new[] { "SchoolId", "Date" });

            migrationBuilder.CreateIndex(
                name: "IX_AttendanceRecords_TermId",
                table: "AttendanceRecords",
                column: "TermId");

            migrationBuilder.CreateIndex(
                name: "IX_AttendanceSubmissions_ClassRoomId_Date",
                table: "AttendanceSubmissions",
                columns: new[] { "ClassRoomId", "Date" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AttendanceSubmissions_SchoolId",
                table: "AttendanceSubmissions",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_AttendanceSubmissions_TermId",
                table: "AttendanceSubmissions",
                column: "TermId");

            // A grade is unique within one system, not across systems. Two systems may each have
            // grade "A", but one system cannot list "A" twice.
            migrationBuilder.CreateIndex(
                name: "IX_GradingScales_GradingSystemId_Grade",
                table: "GradingScales",
                columns: new[] { "GradingSystemId", "Grade" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_GradingScales_SchoolId",
                table: "GradingScales",
                column: "SchoolId");

            // Applies the same per-system grade rule to template scales: one Grade value per
            // template.
            migrationBuilder.CreateIndex(
                name: "IX_GradingScaleTemplates_GradingSystemTemplateId_Grade",
                table: "GradingScaleTemplates",
                columns: new[] { "GradingSystemTemplateId", "Grade" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_GradingSystems_SchoolId_Name",
                table: "GradingSystems",
                columns: new[] { "SchoolId", "Name" },
                unique: true);

            // Template names are unique across the whole table, unlike GradingSystems names, which
            // are unique only within one school.
            migrationBuilder.CreateIndex(
                name: "IX_GradingSystemTemplates_Name",
                table: "GradingSystemTemplates",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_StudentAssessments_EnrollmentId_SubjectId_TermId",
                table: "StudentAssessments",
                columns: new[] { "EnrollmentId", "SubjectId", "TermId" },
                unique: true);

            // Non-unique (SchoolId, Status) index for finding a school's assessments in a given
            // status. Its leading column also covers SchoolId lookups, the same as the matching
            // index on StudentRemarks.
            migrationBuilder.CreateIndex(
                name: "IX_StudentAssessments_SchoolId_Status",
                table: "StudentAssessments",
                columns: new[] { "SchoolId", "Status" });

            migrationBuilder.CreateIndex(
                name: "IX_StudentAssessments_SubjectId",
                table: "StudentAssessments",
                column: "SubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_StudentAssessments_TermId",
                table: "StudentAssessments",
                column: "TermId");

            migrationBuilder.CreateIndex(
                name: "IX_StudentRemarks_EnrollmentId_TermId",
                table: "StudentRemarks",
                columns: new[] { "EnrollmentId", "TermId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_StudentRemarks_SchoolId_Status",
                table: "StudentRemarks",
                columns: new[] { "SchoolId", "Status" });

            migrationBuilder.CreateIndex(
                name: "IX_StudentRemarks_TermId",
                table: "StudentRemarks",
                column: "TermId");
        }

        /// <summary>
        /// Reverts this migration by dropping every academic table it creates, which deletes all
        /// grading, assessment, remark and attendance data.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table also drops its indexes and keys, so Down needs no DropIndex or
            // DropForeignKey calls.
            migrationBuilder.DropTable(
                name: "AssessmentWeights");

            migrationBuilder.DropTable(
                name: "AttendanceRecords");

            migrationBuilder.DropTable(
                name: "AttendanceSubmissions");

            migrationBuilder.DropTable(
                name: "GradingScales");

            migrationBuilder.DropTable(
                name: "GradingScaleTemplates");

            // Down leaves Schools, Enrollments, Subjects, Terms and ClassRooms in place. Only rows
            // in the tables named in this method are lost.
            migrationBuilder.DropTable(
                name: "StudentAssessments");

            migrationBuilder.DropTable(
                name: "StudentRemarks");

            // GradingSystems and GradingSystemTemplates go last. Keep them after the tables
            // dropped above so that any table referring to them is removed first.
            migrationBuilder.DropTable(
                name: "GradingSystems");

            migrationBuilder.DropTable(
                name: "GradingSystemTemplates");
        }
    }
}
