using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261008161614_AddAssessOrgDefaultRequireSingleTab")]
    public partial class AddAssessOrgDefaultRequireSingleTab : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable column needs a default so existing rows can be filled; they all get
            // false, meaning no single-tab rule applies until an organisation changes it.
            migrationBuilder.AddColumn<bool>(
                name: "RequireSingleTab",
                table: "org_assessment_default_caps",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }
    }
}
