/*
 * Extends an EF Core schema on PostgreSQL. Up adds five columns across three existing tables and
 * creates a testimonials table. That table is tied to organizations and org users, indexed, and
 * then DropBackfillDefaults is called for the three non-null boolean columns. Down undoes it by
 * dropping the table and the five columns. The DbContext and Migration attributes bind the
 * migration to AppDbContext and set its place in the migration order through the id's leading
 * timestamp.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261009093108_AddAssessTestimonialsAndFormExtras")]
    public partial class AddAssessTestimonialsAndFormExtras : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so rows that already exist get NULL here rather than a
            // forced value.
            migrationBuilder.AddColumn<int>(
                name: "MaxResponses",
                table: "AssessSittings",
                type: "integer",
                nullable: true);

            // A non-null column needs a value for existing rows, so defaultValue false fills them
            // and every current sitting starts with the flag off.
            migrationBuilder.AddColumn<bool>(
                name: "SendConfirmationEmail",
                table: "AssessSittings",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "AsDropdown",
                table: "AssessQuestions",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Kept as plain text, so the schema enforces no format, and any parsing of the indexes
            // happens outside the database.
            migrationBuilder.AddColumn<string>(
                name: "ShowIfOptionIndexes",
                table: "AssessQuestions",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "ConfirmationEmailsEnabled",
                table: "AssessPlans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Status is capped at 20 characters, while Name and Message are unbounded but
            // required.
            migrationBuilder.CreateTable(
                name: "AssessTestimonials",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    AssessOrgUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: false),
                    OrganisationName = table.Column<string>(type: "text", nullable: true),
                    Message = table.Column<string>(type: "text", nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessTestimonials", x => x.Id);
                    // With SetNull, deleting an org user keeps the testimonial but clears its
                    // AssessOrgUserId, which is why that column is nullable.
                    table.ForeignKey(
                        name: "FK_AssessTestimonials_AssessOrgUsers_AssessOrgUserId",
                        column: x => x.AssessOrgUserId,
                        principalTable: "AssessOrgUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // With Cascade, deleting an organization also deletes every testimonial that
                    // points at it.
                    table.ForeignKey(
                        name: "FK_AssessTestimonials_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL does not index foreign key columns on its own, so these two indexes serve
            // lookups by parent and the checks run when a parent row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_AssessTestimonials_AssessOrgUserId",
                table: "AssessTestimonials",
                column: "AssessOrgUserId");

            migrationBuilder.CreateIndex(
                name: "IX_AssessTestimonials_OrganizationId",
                table: "AssessTestimonials",
                column: "OrganizationId");

            // Column order matters here: the index serves a filter on Status followed by ordering
            // or a range on CreatedAt, but does little for CreatedAt alone.
            migrationBuilder.CreateIndex(
                name: "IX_AssessTestimonials_Status_CreatedAt",
                table: "AssessTestimonials",
                columns: new[] { "Status", "CreatedAt" });

            // This must run after the AddColumn calls so the columns exist. It names exactly the
            // three columns added with defaultValue false, leaving out MaxResponses and
            // ShowIfOptionIndexes.
            migrationBuilder.DropBackfillDefaults("AssessPlans", "ConfirmationEmailsEnabled");
            migrationBuilder.DropBackfillDefaults("AssessQuestions", "AsDropdown");
            migrationBuilder.DropBackfillDefaults("AssessSittings", "SendConfirmationEmail");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its primary key, foreign keys and indexes, so no
            // separate DropIndex calls are needed.
            migrationBuilder.DropTable(
                name: "AssessTestimonials");

            // Dropping these columns discards their data. Running Up again refills the boolean
            // columns with false and leaves MaxResponses and ShowIfOptionIndexes null.
            migrationBuilder.DropColumn(
                name: "MaxResponses",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "SendConfirmationEmail",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "AsDropdown",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "ShowIfOptionIndexes",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "ConfirmationEmailsEnabled",
                table: "AssessPlans");
        }
    }
}
