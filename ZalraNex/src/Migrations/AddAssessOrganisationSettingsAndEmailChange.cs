#pragma warning disable CS8618
#pragma warning disable CS8619

using ZalraNex.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261007230548_AddAssessOrganisationSettingsAndEmailChange")]
    public partial class AddAssessOrganisationSettingsAndEmailChange : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // AssessOrgUserId gets an index but no foreign key here, so the database does not
            // check it against AssessOrgUsers. FailedAttempts has no default, so every insert must
            // supply it.
            migrationBuilder.CreateTable(
                name: "AssessEmailChangeRequests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    AssessOrgUserId = table.Column<Guid>(type: "uuid", nullable: false),
                    NewEmail = table.Column<string>(type: "text", nullable: false),
                    CodeHash = table.Column<string>(type: "text", nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    FailedAttempts = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessEmailChangeRequests", x => x.Id);
                });

            // LogoUrl, BannerUrl and SlugChangedAt are all nullable, so existing organizations get
            // null in each and need no backfill.
            migrationBuilder.AddColumn<string>(
                name: "LogoUrl",
                table: "AssessOrganizations",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "BannerUrl",
                table: "AssessOrganizations",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "SlugChangedAt",
                table: "AssessOrganizations",
                type: "timestamp with time zone",
                nullable: true);

            // The index is not unique, so one org user can hold several requests at once.
            migrationBuilder.CreateIndex(
                name: "IX_AssessEmailChangeRequests_AssessOrgUserId",
                table: "AssessEmailChangeRequests",
                column: "AssessOrgUserId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops any pending requests; running Up again starts with an empty table.
            migrationBuilder.DropTable(
                name: "AssessEmailChangeRequests");

            migrationBuilder.DropColumn(
                name: "LogoUrl",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "BannerUrl",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "SlugChangedAt",
                table: "AssessOrganizations");
        }
    }
}
