/*
 * Entity Framework Core migration that adds a table holding one record of facility data per school
 * and academic year, plus a nullable qualification column on Staff. Up creates the table with its
 * keys and indexes and then adds the column. Down removes both, discarding their data.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260928100000_AddGesCensusExport")]
    public partial class AddGesCensusExport : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Room and toilet counts are nullable, so an unknown count stays distinct from zero.
            // The four yes/no flags are not nullable and have no default here, so every insert
            // must supply them.
            migrationBuilder.CreateTable(
                name: "SchoolCensusSupplements",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClassroomCount = table.Column<int>(type: "integer", nullable: true),
                    ToiletCountBoys = table.Column<int>(type: "integer", nullable: true),
                    ToiletCountGirls = table.Column<int>(type: "integer", nullable: true),
                    HasLibrary = table.Column<bool>(type: "boolean", nullable: false),
                    HasComputerLab = table.Column<bool>(type: "boolean", nullable: false),
                    HasElectricity = table.Column<bool>(type: "boolean", nullable: false),
                    HasPotableWaterSource = table.Column<bool>(type: "boolean", nullable: false),
                    UpdatedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolCensusSupplements", x => x.Id);
                    // Restrict means deleting an academic year that still has rows in this table
                    // fails until those rows are removed.
                    table.ForeignKey(
                        name: "FK_SchoolCensusSupplements_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade means deleting a school also deletes all of its rows in this table.
                    table.ForeignKey(
                        name: "FK_SchoolCensusSupplements_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Nullable, so existing Staff rows need no value when the column is added.
            migrationBuilder.AddColumn<string>(
                name: "HighestQualification",
                table: "Staff",
                type: "character varying(100)",
                maxLength: 100,
                nullable: true);

            // The composite index below leads with SchoolId, so it cannot serve lookups on
            // AcademicYearId alone. This index covers those lookups, such as the foreign key check
            // when an academic year is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolCensusSupplements_AcademicYearId",
                table: "SchoolCensusSupplements",
                column: "AcademicYearId");

            // Unique, so each school has at most one row per academic year; a second insert for
            // the same pair fails.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolCensusSupplements_SchoolId_AcademicYearId",
                table: "SchoolCensusSupplements",
                columns: new[] { "SchoolId", "AcademicYearId" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also drops its indexes and foreign keys.
            migrationBuilder.DropTable(
                name: "SchoolCensusSupplements");

            // Any qualifications stored in this column are lost on rollback.
            migrationBuilder.DropColumn(
                name: "HighestQualification",
                table: "Staff");
        }
    }
}
