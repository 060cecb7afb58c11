/*
 * Adds four PostgreSQL tables through Entity Framework Core: pending applications, one-time
 * handoff codes, organizations, and the users that belong to an organization. Up creates the
 * tables in dependency order, putting AssessOrganizations before AssessOrgUsers so the user
 * table's foreign key has a target, and adds the indexes only after every table exists.
 * AssessOrganizations also points at the AssessPlans and Schools tables, which must already be in
 * the database when Up runs, or creating those foreign keys fails. Down drops the tables again and
 * removes the dependent user table before the organization table it references.
 */
using Microsoft.EntityFrameworkCore.Migrations;
namespace ZalraNex.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class AddAssessOrganizationsAndAuth : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // AssessApplications has no foreign keys, so its rows can be inserted or deleted
            // without touching any other table. The varchar limits are enforced by PostgreSQL,
            // which rejects an over-long value instead of cutting it short, for example a
            // 201-character OrganisationName. FailedAttempts is non-null with no database default,
            // so every insert must supply it.
            migrationBuilder.CreateTable(
                name: "AssessApplications",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganisationName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Slug = table.Column<string>(type: "character varying(63)", maxLength: 63, nullable: false),
                    ContactName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    Phone = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    Usage = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    Details = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    CodeHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    FailedAttempts = table.Column<int>(type: "integer", nullable: false),
                    VerifiedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only key, and no unique index is added for Slug or Email in this
                    // table, so several applications may share the same slug or address.
                    table.PrimaryKey("PK_AssessApplications", x => x.Id);
                });

            // AssessOrgUserId is a plain uuid with no foreign key, so the database neither checks
            // it against AssessOrgUsers nor removes codes when that user is deleted.
            migrationBuilder.CreateTable(
                name: "AssessHandoffCodes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CodeHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    AssessOrgUserId = table.Column<Guid>(type: "uuid", nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UsedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessHandoffCodes", x => x.Id);
                });

            // Name and Slug are unbounded text here, unlike the varchar(200) and varchar(63)
            // columns in AssessApplications, so the database enforces no length limit on them. The
            // four varchar(20) settings and LinkFailedAttempts are non-null without defaults, so
            // each insert must supply them.
            migrationBuilder.CreateTable(
                name: "AssessOrganizations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Slug = table.Column<string>(type: "text", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: true),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    BillingSource = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    AssessPlanId = table.Column<Guid>(type: "uuid", nullable: true),
                    PreferredPlanCode = table.Column<string>(type: "text", nullable: true),
                    DefaultNavigationMode = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    DefaultResultsVisibility = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    DefaultBlockCopyPaste = table.Column<bool>(type: "boolean", nullable: false),
                    ContactName = table.Column<string>(type: "text", nullable: true),
                    ContactEmail = table.Column<string>(type: "text", nullable: true),
                    ContactPhone = table.Column<string>(type: "text", nullable: true),
                    Usage = table.Column<string>(type: "text", nullable: true),
                    Details = table.Column<string>(type: "text", nullable: true),
                    ReviewNote = table.Column<string>(type: "text", nullable: true),
                    ReviewedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ReviewedBy = table.Column<string>(type: "text", nullable: true),
                    LinkCodeHash = table.Column<string>(type: "text", nullable: true),
                    LinkCodeExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LinkFailedAttempts = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessOrganizations", x => x.Id);
                    // SetNull works because AssessPlanId is nullable: deleting a plan keeps its
                    // organizations and clears their AssessPlanId, instead of blocking the delete
                    // or removing the organizations.
                    table.ForeignKey(
                        name: "FK_AssessOrganizations_AssessPlans_AssessPlanId",
                        column: x => x.AssessPlanId,
                        principalTable: "AssessPlans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Schools follow the same rule: deleting a school clears SchoolId on linked
                    // organizations, and those organizations remain.
                    table.ForeignKey(
                        name: "FK_AssessOrganizations_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Only the two password columns have database defaults, and these apply only to
            // inserts that leave them out. SchoolUserId is a nullable uuid with no foreign key, so
            // nothing links it to another table here.
            migrationBuilder.CreateTable(
                name: "AssessOrgUsers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    Email = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Phone = table.Column<string>(type: "text", nullable: true),
                    Role = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    LastLoginAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    PasswordChangeRequired = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    PasswordHash = table.Column<string>(type: "text", nullable: false, defaultValue: "")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessOrgUsers", x => x.Id);
                    // Cascade means deleting an organization also deletes every one of its users.
                    // Because OrganizationId is non-null, each user row must belong to exactly one
                    // organization.
                    table.ForeignKey(
                        name: "FK_AssessOrgUsers_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Non-unique index, so lookups by Email can return several applications.
            migrationBuilder.CreateIndex(
                name: "IX_AssessApplications_Email",
                table: "AssessApplications",
                column: "Email");

            // Lets queries filter or sort applications by expiry without scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_AssessApplications_ExpiresAt",
                table: "AssessApplications",
                column: "ExpiresAt");

            // Because CodeHash is unique, a lookup by hash finds at most one handoff code, and
            // inserting a code whose hash already exists fails with a unique-constraint violation.
            migrationBuilder.CreateIndex(
                name: "IX_AssessHandoffCodes_CodeHash",
                table: "AssessHandoffCodes",
                column: "CodeHash",
                unique: true);

            // Supports queries that select handoff codes by expiry time.
            migrationBuilder.CreateIndex(
                name: "IX_AssessHandoffCodes_ExpiresAt",
                table: "AssessHandoffCodes",
                column: "ExpiresAt");

            // Indexing the SetNull foreign key columns lets PostgreSQL quickly find the
            // organizations it must update when a plan or school is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_AssessOrganizations_AssessPlanId",
                table: "AssessOrganizations",
                column: "AssessPlanId");

            migrationBuilder.CreateIndex(
                name: "IX_AssessOrganizations_SchoolId",
                table: "AssessOrganizations",
                column: "SchoolId");

            // Slug is unique across all organizations. PostgreSQL compares text case-sensitively,
            // so "abc" and "ABC" can both exist.
            migrationBuilder.CreateIndex(
                name: "IX_AssessOrganizations_Slug",
                table: "AssessOrganizations",
                column: "Slug",
                unique: true);

            // Email is unique across the whole table, not per organization, so one address can
            // belong to only one user in any organization. As with Slug, the comparison is
            // case-sensitive.
            migrationBuilder.CreateIndex(
                            name: "IX_AssessOrgUsers_Email",
                            table: "AssessOrgUsers",
                            column: "Email",
                            unique: true);

            // Speeds up listing an organization's users and finding the rows the cascade must
            // delete.
            migrationBuilder.CreateIndex(
                            name: "IX_AssessOrgUsers_OrganizationId",
                            table: "AssessOrgUsers",
                            column: "OrganizationId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The two tables without foreign keys can be dropped in either order, and dropping a
            // table also drops its indexes.
            migrationBuilder.DropTable(name: "AssessApplications");
            migrationBuilder.DropTable(name: "AssessHandoffCodes");
            // This must run before AssessOrganizations is dropped, because PostgreSQL refuses to
            // drop a table that another table's foreign key still references.
            migrationBuilder.DropTable(name: "AssessOrgUsers");
            // Dropping this table also removes its foreign keys to AssessPlans and Schools and
            // leaves those tables and their rows untouched.
            migrationBuilder.DropTable(name: "AssessOrganizations");
        }
    }
}
