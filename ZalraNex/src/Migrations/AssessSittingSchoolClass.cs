using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261013093352_AssessSittingSchoolClass")]
    public partial class AssessSittingSchoolClass : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so sittings that already exist get null. No foreign key or index is
            // created, so the database does not check that a value names an existing class.
            migrationBuilder.AddColumn<Guid>(
                name: "SchoolClassId",
                table: "AssessSittings",
                type: "uuid",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "SchoolClassId",
                table: "AssessSittings");
        }
    }
}
