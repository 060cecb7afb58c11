/*
 * Creates the PostgreSQL table that records each student's exam registration, tied to a school, an
 * academic year and, optionally, a certificate. Up defines the columns and foreign keys in one
 * CreateTable call, then adds the indexes once the table exists. Down drops the table, and its
 * keys and indexes go with it. Subject choices are stored as uuid arrays on the row itself.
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
    [Migration("20260907135928_AddExamCandidates")]
    public partial class AddExamCandidates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // CoreSubjectIds and ElectiveSubjectIds are non-null uuid arrays, so a candidate with
            // no subjects needs an empty array rather than null. IndexNumber and CertificateId may
            // be null.
            migrationBuilder.CreateTable(
                name: "ExamCandidates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    StudentId = table.Column<Guid>(type: "uuid", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "uuid", nullable: false),
                    ExamType = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    IndexNumber = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    RegistrationStatus = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    CoreSubjectIds = table.Column<List<Guid>>(type: "uuid[]", nullable: false),
                    ElectiveSubjectIds = table.Column<List<Guid>>(type: "uuid[]", nullable: false),
                    CertificateId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExamCandidates", x => x.Id);
                    // Restrict means deleting an academic year that a candidate row still
                    // references fails instead of removing the candidate.
                    table.ForeignKey(
                        name: "FK_ExamCandidates_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Certificate is also Restrict, so a certificate linked to a candidate cannot
                    // be deleted while the link exists.
                    table.ForeignKey(
                        name: "FK_ExamCandidates_Certificates_CertificateId",
                        column: x => x.CertificateId,
                        principalTable: "Certificates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade means deleting a school deletes all of its candidate rows.
                    table.ForeignKey(
                        name: "FK_ExamCandidates_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a student likewise removes that student's candidate rows.
                    table.ForeignKey(
                        name: "FK_ExamCandidates_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Separate indexes on the foreign key columns speed up joins and the reference checks
            // made when a parent row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_ExamCandidates_AcademicYearId",
                table: "ExamCandidates",
                column: "AcademicYearId");

            migrationBuilder.CreateIndex(
                name: "IX_ExamCandidates_CertificateId",
                table: "ExamCandidates",
                column: "CertificateId");

            // Allows one row per school, student, academic year and exam type. For example, the
            // same student may hold two rows in one year only if their ExamType values differ.
            // SchoolId leads this index, so lookups by school can use it without an index of their
            // own.
            migrationBuilder.CreateIndex(
                name: "IX_ExamCandidates_SchoolId_StudentId_AcademicYearId_ExamType",
                table: "ExamCandidates",
                columns: new[] { "SchoolId", "StudentId", "AcademicYearId", "ExamType" },
                unique: true);

            // StudentId is second in the composite index, so searching by student alone needs this
            // index.
            migrationBuilder.CreateIndex(
                name: "IX_ExamCandidates_StudentId",
                table: "ExamCandidates",
                column: "StudentId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ExamCandidates");
        }
    }
}
