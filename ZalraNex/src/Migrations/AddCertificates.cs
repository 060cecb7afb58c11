using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ZalraNex.Database.AppDbContext))]
    [Migration("20260816131603_AddCertificates")]
    public partial class AddCertificates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This table references Schools, Students, AcademicYears and Terms, so all four must
            // already exist. BatchId has an index but no foreign key, so the database never checks
            // that a batch exists.
            migrationBuilder.CreateTable(
                name: "Certificates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    StudentId = table.Column<Guid>(type: "uuid", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "uuid", nullable: false),
                    TermId = table.Column<Guid>(type: "uuid", nullable: true),
                    Title = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    AchievementText = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: false),
                    Signatory1Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    Signatory1Title = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    Signatory1UseElectronicSignature = table.Column<bool>(type: "boolean", nullable: false),
                    Signatory2Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    Signatory2Title = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    Signatory2UseElectronicSignature = table.Column<bool>(type: "boolean", nullable: false),
                    PaperSize = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    PrimaryColor = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: true),
                    SecondaryColor = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: true),
                    BatchId = table.Column<Guid>(type: "uuid", nullable: true),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    SubmittedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    SubmittedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ApprovedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ApprovedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ReturnedReason = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CreatedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    Type = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    CertificateNumber = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    FileUrl = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Certificates", x => x.Id);
                    // Restrict blocks deleting an academic year while any certificate refers to
                    // it.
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
                    // Deleting a student deletes that student's certificates.
                    table.ForeignKey(
                        name: "FK_Certificates_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // TermId is nullable, so certificates without a term are not bound by this
                    // key. A term that certificates refer to cannot be deleted.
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

            // Several certificates may share one BatchId. This index serves lookups of a whole
            // batch.
            migrationBuilder.CreateIndex(
                name: "IX_Certificates_BatchId",
                table: "Certificates",
                column: "BatchId");

            // Certificate numbers must be unique once set. The filter keeps null numbers out of
            // the index, so any number of certificates can be unnumbered.
            migrationBuilder.CreateIndex(
                name: "IX_Certificates_CertificateNumber",
                table: "Certificates",
                column: "CertificateNumber",
                unique: true,
                filter: "\"CertificateNumber\" IS NOT NULL");

            // SchoolId leads this index, so it also serves lookups by school alone, and no
            // separate SchoolId index is created.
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
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards every certificate row, along with its indexes and
            // foreign keys.
            migrationBuilder.DropTable(
                name: "Certificates");
        }
    }
}
