using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace ZalraNex.Migrations
{
    /// <summary>
    /// Renames the two-level Learning Management gate to the two-level Assess gate:
    /// <c>Plans.LearningManagementEnabled</c> -> <c>Plans.AssessEnabled</c> and
    /// <c>Schools.LearningManagementEnabledOverride</c> -> <c>Schools.AssessEnabledOverride</c>.
    ///
    /// This is a column RENAME only, with no data transform. Values are carried across
    /// unchanged: a plan or school with a Learning Management value keeps exactly that value
    /// as its Assess value.
    ///
    /// Rename, not drop-and-add: dropping and re-adding the column loses every value.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ZalraNex.Database.AppDbContext))]
    [Migration("20261006091151_RenameLearningManagementGateToAssess")]
    public partial class RenameLearningManagementGateToAssess : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Preserve the per-school override values verbatim under their new name.
            migrationBuilder.RenameColumn(
                name: "LearningManagementEnabledOverride",
                table: "Schools",
                newName: "AssessEnabledOverride");

            // Preserve the plan gate values verbatim under their new name.
            migrationBuilder.RenameColumn(
                name: "LearningManagementEnabled",
                table: "Plans",
                newName: "AssessEnabled");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restore the original column names, again without disturbing any data.
            migrationBuilder.RenameColumn(
                name: "AssessEnabledOverride",
                table: "Schools",
                newName: "LearningManagementEnabledOverride");

            // The two renames are independent, so their order does not matter. Each name must
            // match what Up produced exactly; a mismatch fails the migration instead of silently
            // skipping it. In PostgreSQL a column rename keeps the column's type, nullability and
            // stored values, so Down returns every plan and school to the Learning Management
            // value it held before Up ran.
            migrationBuilder.RenameColumn(
                name: "AssessEnabled",
                table: "Plans",
                newName: "LearningManagementEnabled");
        }

        /// <summary>
        /// EF Core creates migrations through reflection, so this public parameterless constructor
        /// must stay and must not take arguments.
        /// </summary>
        public RenameLearningManagementGateToAssess()
        {
        }
    }
}
