/*
 * Seeds setup templates. Up creates SubjectTemplates and inserts two grading systems, nine score
 * bands for each, and eleven subjects. Down deletes those grading rows by Id and drops
 * SubjectTemplates along with its rows. The systems go in before their scale rows, which name them
 * through GradingSystemTemplateId. Down removes the scale rows before the systems, so no scale row
 * is ever left naming a removed system. Every seeded row carries the same CreatedAt tick value and
 * a null UpdatedAt.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    /// <inheritdoc />
    public partial class LiteSetupTemplates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Name is required and Code is optional. Nothing here makes either one unique, so two
            // subject templates may share a name or a code.
            migrationBuilder.CreateTable(
                name: "SubjectTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Code = table.Column<string>(type: "TEXT", nullable: true),
                    IsCore = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SubjectTemplates", x => x.Id);
                });

            // IsSystem is true on both rows, but IsDefault is true only on the BECE row, which
            // makes BECE the one default among the seeded systems. Config is left null on both.
            migrationBuilder.InsertData(
                table: "GradingSystemTemplates",
                columns: new[] { "Id", "Config", "CreatedAt", "Description", "IsDefault", "IsSystem", "Name", "Type", "UpdatedAt" },
                columnTypes: new[] { "TEXT", "TEXT", "INTEGER", "TEXT", "INTEGER", "INTEGER", "TEXT", "TEXT", "INTEGER" },
                values: new object[,]
                {
                    { new Guid("a0000000-0000-0000-0000-000000000001"), null, 639028224000000000L, "West African Senior School Certificate Examination grading (A1-F9).", false, true, "WASSCE Grading", "WASSCE", null },
                    { new Guid("b0000000-0000-0000-0000-000000000001"), null, 639028224000000000L, "Basic Education Certificate Examination grading (grades 1-9).", true, true, "BECE Grading", "BECE", null }
                });

            // Each system gets nine bands ordered from the top, with Order 1 holding the highest
            // range. Both systems use the same ranges: 80–100, 70–79, 65–69, 60–64, 55–59, 50–54,
            // 45–49, 40–44 and 0–39. For example, a score of 67 falls between MinScore 65 and
            // MaxScore 69, which gives B3 under WASSCE and 3 under BECE. MinScore and MaxScore are
            // decimal values, and EF Core's SQLite provider stores decimals as TEXT, as the column
            // types show.
            migrationBuilder.InsertData(
                table: "GradingScaleTemplates",
                columns: new[] { "Id", "CreatedAt", "Grade", "GradingSystemTemplateId", "Interpretation", "MaxScore", "MinScore", "Order", "Remark", "UpdatedAt" },
                columnTypes: new[] { "TEXT", "INTEGER", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT", "INTEGER", "TEXT", "INTEGER" },
                values: new object[,]
                {
                    { new Guid("a0000000-0000-0000-0000-000000000101"), 639028224000000000L, "A1", new Guid("a0000000-0000-0000-0000-000000000001"), "Distinction", 100m, 80m, 1, "Excellent", null },
                    { new Guid("a0000000-0000-0000-0000-000000000102"), 639028224000000000L, "B2", new Guid("a0000000-0000-0000-0000-000000000001"), "Higher Credit", 79m, 70m, 2, "Very Good", null },
                    { new Guid("a0000000-0000-0000-0000-000000000103"), 639028224000000000L, "B3", new Guid("a0000000-0000-0000-0000-000000000001"), "Higher Credit", 69m, 65m, 3, "Good", null },
                    { new Guid("a0000000-0000-0000-0000-000000000104"), 639028224000000000L, "C4", new Guid("a0000000-0000-0000-0000-000000000001"), "Credit", 64m, 60m, 4, "Credit", null },
                    { new Guid("a0000000-0000-0000-0000-000000000105"), 639028224000000000L, "C5", new Guid("a0000000-0000-0000-0000-000000000001"), "Credit", 59m, 55m, 5, "Credit", null },
                    { new Guid("a0000000-0000-0000-0000-000000000106"), 639028224000000000L, "C6", new Guid("a0000000-0000-0000-0000-000000000001"), "Credit", 54m, 50m, 6, "Credit", null },
                    { new Guid("a0000000-0000-0000-0000-000000000107"), 639028224000000000L, "D7", new Guid("a0000000-0000-0000-0000-000000000001"), "Pass", 49m, 45m, 7, "Pass", null },
                    { new Guid("a0000000-0000-0000-0000-000000000108"), 639028224000000000L, "E8", new Guid("a0000000-0000-0000-0000-000000000001"), "Pass", 44m, 40m, 8, "Pass", null },
                    { new Guid("a0000000-0000-0000-0000-000000000109"), 639028224000000000L, "F9", new Guid("a0000000-0000-0000-0000-000000000001"), "Fail", 39m, 0m, 9, "Fail", null },
                    { new Guid("b0000000-0000-0000-0000-000000000101"), 639028224000000000L, "1", new Guid("b0000000-0000-0000-0000-000000000001"), "Excellent", 100m, 80m, 1, "Highest", null },
                    { new Guid("b0000000-0000-0000-0000-000000000102"), 639028224000000000L, "2", new Guid("b0000000-0000-0000-0000-000000000001"), "Very Good", 79m, 70m, 2, "Higher", null },
                    { new Guid("b0000000-0000-0000-0000-000000000103"), 639028224000000000L, "3", new Guid("b0000000-0000-0000-0000-000000000001"), "Good", 69m, 65m, 3, "High", null },
                    { new Guid("b0000000-0000-0000-0000-000000000104"), 639028224000000000L, "4", new Guid("b0000000-0000-0000-0000-000000000001"), "Credit", 64m, 60m, 4, "High Average", null },
                    { new Guid("b0000000-0000-0000-0000-000000000105"), 639028224000000000L, "5", new Guid("b0000000-0000-0000-0000-000000000001"), "Credit", 59m, 55m, 5, "Average", null },
                    { new Guid("b0000000-0000-0000-0000-000000000106"), 639028224000000000L, "6", new Guid("b0000000-0000-0000-0000-000000000001"), "Credit", 54m, 50m, 6, "Low Average", null },
                    { new Guid("b0000000-0000-0000-0000-000000000107"), 639028224000000000L, "7", new Guid("b0000000-0000-0000-0000-000000000001"), "Pass", 49m, 45m, 7, "Low", null },
                    { new Guid("b0000000-0000-0000-0000-000000000108"), 639028224000000000L, "8", new Guid("b0000000-0000-0000-0000-000000000001"), "Pass", 44m, 40m, 8, "Lower", null },
                    { new Guid("b0000000-0000-0000-0000-000000000109"), 639028224000000000L, "9", new Guid("b0000000-0000-0000-0000-000000000001"), "Fail", 39m, 0m, 9, "Lowest", null }
                });

            // Four subjects are marked core (English Language, Mathematics, Science and Social
            // Studies); the other seven are not. This insert relies on the CreateTable earlier in
            // the same Up, since the table must exist first.
            migrationBuilder.InsertData(
                table: "SubjectTemplates",
                columns: new[] { "Id", "Name", "Code", "IsCore", "CreatedAt", "UpdatedAt" },
                columnTypes: new[] { "TEXT", "TEXT", "TEXT", "INTEGER", "INTEGER", "INTEGER" },
                values: new object[,]
                {
                    { new Guid("c0000000-0000-0000-0000-000000000001"), "English Language", "ENG", true, 639028224000000000L, null },
                    { new Guid("c0000000-0000-0000-0000-000000000002"), "Mathematics", "MATH", true, 639028224000000000L, null },
                    { new Guid("c0000000-0000-0000-0000-000000000003"), "Science", "SCI", true, 639028224000000000L, null },
                    { new Guid("c0000000-0000-0000-0000-000000000004"), "Social Studies", "SOC", true, 639028224000000000L, null },
                    { new Guid("c0000000-0000-0000-0000-000000000005"), "Religious and Moral Education", "RME", false, 639028224000000000L, null },
                    { new Guid("c0000000-0000-0000-0000-000000000006"), "Computing", "COMP", false, 639028224000000000L, null },
                    { new Guid("c0000000-0000-0000-0000-000000000007"), "Career Technology", "CT", false, 639028224000000000L, null },
                    { new Guid("c0000000-0000-0000-0000-000000000008"), "Creative Arts and Design", "CAD", false, 639028224000000000L, null },
                    { new Guid("c0000000-0000-0000-0000-000000000009"), "Ghanaian Language", "GHL", false, 639028224000000000L, null },
                    { new Guid("c0000000-0000-0000-0000-000000000010"), "French", "FRE", false, 639028224000000000L, null },
                    { new Guid("c0000000-0000-0000-0000-000000000011"), "Physical and Health Education", "PHE", false, 639028224000000000L, null },
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Deletes the eighteen seeded scale rows, naming each by Id, before their systems are
            // removed. Scale rows with any other Id are left untouched.
            migrationBuilder.DeleteData(
                table: "GradingScaleTemplates",
                keyColumn: "Id",
                keyColumnType: "TEXT",
                keyValues: new object[]
                {
                    new Guid("a0000000-0000-0000-0000-000000000101"),
                    new Guid("a0000000-0000-0000-0000-000000000102"),
                    new Guid("a0000000-0000-0000-0000-000000000103"),
                    new Guid("a0000000-0000-0000-0000-000000000104"),
                    new Guid("a0000000-0000-0000-0000-000000000105"),
                    new Guid("a0000000-0000-0000-0000-000000000106"),
                    new Guid("a0000000-0000-0000-0000-000000000107"),
                    new Guid("a0000000-0000-0000-0000-000000000108"),
                    new Guid("a0000000-0000-0000-0000-000000000109"),
                    new Guid("b0000000-0000-0000-0000-000000000101"),
                    new Guid("b0000000-0000-0000-0000-000000000102"),
                    new Guid("b0000000-0000-0000-0000-000000000103"),
                    new Guid("b0000000-0000-0000-0000-000000000104"),
                    new Guid("b0000000-0000-0000-0000-000000000105"),
                    new Guid("b0000000-0000-0000-0000-000000000106"),
                    new Guid("b0000000-0000-0000-0000-000000000107"),
                    new Guid("b0000000-0000-0000-0000-000000000108"),
                    new Guid("b0000000-0000-0000-0000-000000000109"),
                });

            // Removes the two seeded systems. The GradingSystemTemplates and GradingScaleTemplates
            // tables themselves stay, since this migration only added rows to them.
            migrationBuilder.DeleteData(
                table: "GradingSystemTemplates",
                keyColumn: "Id",
                keyColumnType: "TEXT",
                keyValues: new object[]
                {
                    new Guid("a0000000-0000-0000-0000-000000000001"),
                    new Guid("b0000000-0000-0000-0000-000000000001"),
                });

            // No DeleteData is needed for the subjects: dropping the table removes the eleven
            // seeded rows and any rows added since.
            migrationBuilder.DropTable(
                name: "SubjectTemplates");
        }
    }
}
