/*
 * Moves login credentials out of per-organization user rows into a separate account table, and
 * links several org-user rows to one account through a non-unique AccountId column. Up renames the
 * AssessOrgUserId columns on the three credential-flow tables to AccountId and creates
 * AssessAccounts. It copies each org user without a SchoolUserId into that table under the same
 * Id, links the row back, and only then drops the password and login-flag columns. It also adds
 * AssessOrgSelections, account-owned rows found by a hashed code and carrying an expiry. Down
 * reverses the steps, copying credentials back onto org users before the account table is dropped.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;
#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261010140000_AssessAccountsAndMemberships")]
    public partial class AssessAccountsAndMemberships : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Dropping the unique index on Email alone lets one address exist in more than one
            // organization; the pair index created further down keeps it unique within each
            // organization.
            migrationBuilder.DropIndex(
                name: "IX_AssessOrgUsers_Email",
                table: "AssessOrgUsers");

            migrationBuilder.DropIndex(
                name: "IX_AssessOrgUsers_OrganizationId",
                table: "AssessOrgUsers");

            // Only the column name changes and the stored values stay. The copy below gives each
            // account the Id of the org user it came from, so an id held here for a copied user
            // still names the same person.
            migrationBuilder.RenameColumn(
                name: "AssessOrgUserId",
                table: "AssessPasswordResetRequests",
                newName: "AccountId");

            migrationBuilder.RenameIndex(
                name: "IX_AssessPasswordResetRequests_AssessOrgUserId",
                table: "AssessPasswordResetRequests",
                newName: "IX_AssessPasswordResetRequests_AccountId");

            migrationBuilder.RenameColumn(
                name: "AssessOrgUserId",
                table: "AssessLoginCodes",
                newName: "AccountId");

            migrationBuilder.RenameIndex(
                name: "IX_AssessLoginCodes_AssessOrgUserId",
                table: "AssessLoginCodes",
                newName: "IX_AssessLoginCodes_AccountId");

            migrationBuilder.RenameColumn(
                name: "AssessOrgUserId",
                table: "AssessEmailChangeRequests",
                newName: "AccountId");

            migrationBuilder.RenameIndex(
                name: "IX_AssessEmailChangeRequests_AssessOrgUserId",
                table: "AssessEmailChangeRequests",
                newName: "IX_AssessEmailChangeRequests_AccountId");

            // Nullable because only org users without a SchoolUserId get an account; all other
            // rows keep null after the UPDATE below.
            migrationBuilder.AddColumn<System.Guid>(
                name: "AccountId",
                table: "AssessOrgUsers",
                type: "uuid",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "AssessAccounts",
                columns: table => new
                {
                    Id = table.Column<System.Guid>(type: "uuid", nullable: false),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    PasswordHash = table.Column<string>(type: "text", nullable: false),
                    PasswordChangeRequired = table.Column<bool>(type: "boolean", nullable: false),
                    CodeLoginEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<System.DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<System.DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessAccounts", x => x.Id);
                });

            // Runs after the account table and the AccountId column exist and before the
            // credential columns are dropped. Reversing that order would lose every password hash.
            // With suppressTransaction false the statement stays inside the migration transaction.
            // Example: an org user with Id X and a null SchoolUserId becomes account X.
            migrationBuilder.Sql(@"INSERT INTO ""AssessAccounts"" (""Id"", ""Email"", ""PasswordHash"", ""PasswordChangeRequired"", ""CodeLoginEnabled"", ""CreatedAt"", ""UpdatedAt"")
SELECT ""Id"", ""Email"", ""PasswordHash"", ""PasswordChangeRequired"", ""CodeLoginEnabled"", ""CreatedAt"", ""UpdatedAt""
FROM ""AssessOrgUsers"" WHERE ""SchoolUserId"" IS NULL;", suppressTransaction: false);

            // Depends on the INSERT having reused the org-user Ids, so the same filter gives every
            // non-null AccountId a matching account. The foreign key added at the end needs that
            // match to be created.
            migrationBuilder.Sql(@"UPDATE ""AssessOrgUsers"" SET ""AccountId"" = ""Id"" WHERE ""SchoolUserId"" IS NULL;", suppressTransaction: false);

            // The three credential columns can go only now, after the copy has moved their values
            // to AssessAccounts.
            migrationBuilder.DropColumn(
                name: "CodeLoginEnabled",
                table: "AssessOrgUsers");

            migrationBuilder.DropColumn(
                name: "PasswordChangeRequired",
                table: "AssessOrgUsers");

            migrationBuilder.DropColumn(
                name: "PasswordHash",
                table: "AssessOrgUsers");

            // UsedAt stays null until set. Deleting an account cascades to its selection rows.
            migrationBuilder.CreateTable(
                name: "AssessOrgSelections",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CodeHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    AccountId = table.Column<Guid>(type: "uuid", nullable: false),
                    RememberMe = table.Column<bool>(type: "boolean", nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UsedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessOrgSelections", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AssessOrgSelections_AssessAccounts_AccountId",
                        column: x => x.AccountId,
                        principalTable: "AssessAccounts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgUsers_AccountId",
                table: "AssessOrgUsers",
                column: "AccountId");

            // Takes over from the Email index dropped earlier: (org A, same email) and (org B,
            // same email) are both allowed, while a second (org A, same email) is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgUsers_OrganizationId_Email",
                table: "AssessOrgUsers",
                columns: new[] { "OrganizationId", "Email" },
                unique: true);

            // Built after the copy, so it checks the copied rows; if two copied org users share an
            // email, this step fails.
            migrationBuilder.CreateIndex(
                name: "IX_AssessAccounts_Email",
                table: "AssessAccounts",
                column: "Email",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgSelections_AccountId",
                table: "AssessOrgSelections",
                column: "AccountId");

            // Unique, so a code hash resolves to at most one selection.
            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgSelections_CodeHash",
                table: "AssessOrgSelections",
                column: "CodeHash",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgSelections_ExpiresAt",
                table: "AssessOrgSelections",
                column: "ExpiresAt");

            // Added last, once every non-null AccountId has a matching account. Restrict means an
            // account cannot be deleted while any org user still references it, unlike the cascade
            // on selections.
            migrationBuilder.AddForeignKey(
                name: "FK_AssessOrgUsers_AssessAccounts_AccountId",
                table: "AssessOrgUsers",
                column: "AccountId",
                principalTable: "AssessAccounts",
                principalColumn: "Id",
                onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // The defaults let these NOT NULL columns be added to rows that already exist. Org
            // users with no account keep false and an empty hash after the backfill below.
            migrationBuilder.AddColumn<bool>(
                name: "CodeLoginEnabled",
                table: "AssessOrgUsers",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "PasswordChangeRequired",
                table: "AssessOrgUsers",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "PasswordHash",
                table: "AssessOrgUsers",
                type: "text",
                nullable: false,
                defaultValue: "");

            // Backfill the collapsed fields from any existing AssessAccounts rows so nothing is lost.
            migrationBuilder.Sql("UPDATE \"AssessOrgUsers\" u SET \"PasswordHash\" = a.\"PasswordHash\", \"PasswordChangeRequired\" = a.\"PasswordChangeRequired\", \"CodeLoginEnabled\" = a.\"CodeLoginEnabled\"\nFROM \"AssessAccounts\" a WHERE u.\"AccountId\" = a.\"Id\";");

            // The backfill above reads AssessAccounts, so it has to run before this point. The
            // foreign key is removed before the table it points at is dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_AssessOrgUsers_AssessAccounts_AccountId",
                table: "AssessOrgUsers");

            // Selections are dropped before accounts because they reference accounts.
            migrationBuilder.DropTable(
                name: "AssessOrgSelections");

            migrationBuilder.DropTable(
                name: "AssessAccounts");

            migrationBuilder.DropIndex(
                name: "IX_AssessOrgUsers_AccountId",
                table: "AssessOrgUsers");

            migrationBuilder.DropIndex(
                name: "IX_AssessOrgUsers_OrganizationId_Email",
                table: "AssessOrgUsers");

            // Dropped only after the backfill has used it to join org users to their accounts.
            migrationBuilder.DropColumn(
                name: "AccountId",
                table: "AssessOrgUsers");

            // As in Up, only names change; the stored ids stay as they are.
            migrationBuilder.RenameColumn(
                name: "AccountId",
                table: "AssessPasswordResetRequests",
                newName: "AssessOrgUserId");

            migrationBuilder.RenameIndex(
                name: "IX_AssessPasswordResetRequests_AccountId",
                table: "AssessPasswordResetRequests",
                newName: "IX_AssessPasswordResetRequests_AssessOrgUserId");

            migrationBuilder.RenameColumn(
                name: "AccountId",
                table: "AssessLoginCodes",
                newName: "AssessOrgUserId");

            migrationBuilder.RenameIndex(
                name: "IX_AssessLoginCodes_AccountId",
                table: "AssessLoginCodes",
                newName: "IX_AssessLoginCodes_AssessOrgUserId");

            migrationBuilder.RenameColumn(
                name: "AccountId",
                table: "AssessEmailChangeRequests",
                newName: "AssessOrgUserId");

            migrationBuilder.RenameIndex(
                name: "IX_AssessEmailChangeRequests_AccountId",
                table: "AssessEmailChangeRequests",
                newName: "IX_AssessEmailChangeRequests_AssessOrgUserId");

            // Restores uniqueness of Email across all organizations; if any email now appears in
            // more than one organization, creating this index fails.
            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgUsers_Email",
                table: "AssessOrgUsers",
                column: "Email",
                unique: true);

            // Non-unique, so many users per organization remain allowed.
            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgUsers_OrganizationId",
                table: "AssessOrgUsers",
                column: "OrganizationId");
        }
    }
}
