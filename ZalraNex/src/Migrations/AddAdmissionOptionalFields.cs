/*
 * Adds a required setting of up to 150 characters to Schools and three optional free-text columns
 * to AdmissionApplications, and Down removes all four again.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddAdmissionOptionalFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Schools that already exist receive an empty string through this default, which is
            // what lets a NOT NULL column be added to a table that already holds rows.
            migrationBuilder.AddColumn<string>(
                name: "AdmissionOptionalFields",
                table: "Schools",
                type: "character varying(150)",
                maxLength: 150,
                nullable: false,
                defaultValue: "");

            // Nullable, so applications already stored simply hold null here; like the next two
            // columns it is plain text with no length limit.
            migrationBuilder.AddColumn<string>(
                name: "Religion",
                table: "AdmissionApplications",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PreviousSchool",
                table: "AdmissionApplications",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "BloodGroup",
                table: "AdmissionApplications",
                type: "text",
                nullable: true);

            // Runs only after the column exists and has been filled; once the default is gone,
            // inserts into Schools must give this column a value themselves.
            migrationBuilder.DropBackfillDefaults("Schools", "AdmissionOptionalFields");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "AdmissionOptionalFields",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "Religion",
                table: "AdmissionApplications");

            migrationBuilder.DropColumn(
                name: "PreviousSchool",
                table: "AdmissionApplications");

            migrationBuilder.DropColumn(
                name: "BloodGroup",
                table: "AdmissionApplications");
        }
    }
}
