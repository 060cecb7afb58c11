/*
 * Adds two SQLite tables. ClassReportCardBulkJobs holds a class, year and term, who asked, a
 * status, student counts and a file link with an expiry. Certificates holds a titled award per
 * student with signatories, layout, an approval trail and an optional number and verification
 * token. Guids are stored as TEXT and booleans as INTEGER. Every timestamp is a long INTEGER, the
 * UTC tick count UtcTicksConverter writes, so times sort and compare as numbers. Down drops both
 * tables together with their indexes and keys.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenbeZo.Core.Data;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    public partial class LiteReportCardJobs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only SchoolId carries a foreign key in this table. ClassRoomId, AcademicYearId,
            // TermId and RequestedByUserId are plain TEXT values the database does not check, so
            // deleting a class or a term leaves job rows in place.
            migrationBuilder.CreateTable(
                name: "ClassReportCardBulkJobs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "TEXT", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TermId = table.Column<Guid>(type: "TEXT", nullable: false),
                    RequestedByUserId = table.Column<Guid>(type: "TEXT", nullable: false),
                    RequestedByName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    FileProxyUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ExpiresAt = table.Column<long>(type: "INTEGER", nullable: true),
                    TotalStudents = table.Column<int>(type: "INTEGER", nullable: false),
                    IncludedCount = table.Column<int>(type: "INTEGER", nullable: false),
                    NotReadyJson = table.Column<string>(type: "TEXT", nullable: true),
                    CompletedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    FailureReason = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ClassReportCardBulkJobs", x => x.Id);
                    // Deleting a school deletes its bulk job rows.
                    table.ForeignKey(
                        name: "FK_ClassReportCardBulkJobs_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // TermId is the one nullable Guid reference here, so a certificate can name an
            // academic year without naming a term.
            migrationBuilder.CreateTable(
                name: "Certificates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StudentId = table.Column<Guid>(type: "TEXT", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TermId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    AchievementText = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: false),
                    Signatory1Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Signatory1Title = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Signatory1UseElectronicSignature = table.Column<bool>(type: "INTEGER", nullable: false),
                    Signatory2Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Signatory2Title = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Signatory2UseElectronicSignature = table.Column<bool>(type: "INTEGER", nullable: false),
                    PaperSize = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    PrimaryColor = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true),
                    SecondaryColor = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true),
                    BatchId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    SubmittedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    SubmittedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ApprovedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    ApprovedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ReturnedReason = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    CreatedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    Type = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false),
                    CertificateNumber = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    VerificationToken = table.Column<string>(type: "TEXT", maxLength: 32, nullable: true),
                    FileUrl = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Certificates", x => x.Id);
                    // Restrict means an academic year cannot be deleted while any certificate
                    // names it.
                    table.ForeignKey(
                        name: "FK_Certificates_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a school deletes its certificates.
                    table.ForeignKey(
                        name: "FK_Certificates_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a student deletes that student's certificates, so certificates
                    // never block a student delete.
                    table.ForeignKey(
                        name: "FK_Certificates_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict applies only to rows whose TermId is set. A null TermId references
                    // nothing and never blocks a term delete.
                    table.ForeignKey(
                        name: "FK_Certificates_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Certificates_AcademicYearId",
                table: "Certificates",
                column: "AcademicYearId");

            // BatchId is indexed but has no foreign key, so certificates sharing a BatchId can be
            // found together without a batch table.
            migrationBuilder.CreateIndex(
                name: "IX_Certificates_BatchId",
                table: "Certificates",
                column: "BatchId");

            // Unique only among non-null values: any number of certificates can have no
            // CertificateNumber, but two with the same number are rejected. SQLite builds this as
            // a partial index.
            migrationBuilder.CreateIndex(
                name: "IX_Certificates_CertificateNumber",
                table: "Certificates",
                column: "CertificateNumber",
                unique: true,
                filter: "\"CertificateNumber\" IS NOT NULL");

            // Column order matters here. The index serves lookups by SchoolId alone or by SchoolId
            // with Status, but not by Status alone.
            migrationBuilder.CreateIndex(
                name: "IX_Certificates_SchoolId_Status",
                table: "Certificates",
                columns: new[] { "SchoolId", "Status" });

            migrationBuilder.CreateIndex(
                name: "IX_Certificates_StudentId",
                table: "Certificates",
                column: "StudentId");

            migrationBuilder.CreateIndex(
                name: "IX_Certificates_TermId",
                table: "Certificates",
                column: "TermId");

            // Same rule as the certificate number: each non-null VerificationToken may appear only
            // once, and any number of rows may leave it null.
            migrationBuilder.CreateIndex(
                name: "IX_Certificates_VerificationToken",
                table: "Certificates",
                column: "VerificationToken",
                unique: true,
                filter: "\"VerificationToken\" IS NOT NULL");

            // Lets one school's job rows be filtered by Status without scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_ClassReportCardBulkJobs_SchoolId_Status",
                table: "ClassReportCardBulkJobs",
                columns: new[] { "SchoolId", "Status" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Neither table references the other, so they can be dropped in either order. Their
            // indexes and foreign keys go with them, and so do all their rows.
            migrationBuilder.DropTable(
                name: "ClassReportCardBulkJobs");

            migrationBuilder.DropTable(
                name: "Certificates");
        }
    }
}
