#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ZalraNex.Database.AppDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20261017105242_AssessAccountsAndMemberships")]
    public partial class AssessAccountsAndMemberships : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // The per-organization email index is replaced below by a unique (OrganizationId,
            // Email) index, so one email may appear once in each organization rather than being
            // tied to a single user row.
            migrationBuilder.DropIndex(
                name: "IX_AssessOrgUsers_Email",
                table: "AssessOrgUsers");

            // The composite index created later leads with OrganizationId, so it still serves
            // lookups by organization alone.
            migrationBuilder.DropIndex(
                name: "IX_AssessOrgUsers_OrganizationId",
                table: "AssessOrgUsers");

            // Only the column is renamed, and its values are kept. They stay valid because each
            // copied account reuses its organization user's Id, so existing reset requests point
            // at the matching account.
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

            // Nullable because organization users with a SchoolUserId get no account in this
            // migration and keep a null AccountId.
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

            // This must run before the credential columns are dropped below, or the hashes and
            // flags are lost. Accounts take the organization user's Id, so ids already stored in
            // the renamed AccountId columns keep resolving. Each copied email must be distinct,
            // because the unique email index on this table is created afterwards and fails on
            // duplicates.
            migrationBuilder.Sql(@"INSERT INTO ""AssessAccounts"" (""Id"", ""Email"", ""PasswordHash"", ""PasswordChangeRequired"", ""CodeLoginEnabled"", ""CreatedAt"", ""UpdatedAt"")
SELECT ""Id"", ""Email"", ""PasswordHash"", ""PasswordChangeRequired"", ""CodeLoginEnabled"", ""CreatedAt"", ""UpdatedAt""
FROM ""AssessOrgUsers"" WHERE ""SchoolUserId"" IS NULL;", suppressTransaction: false);

            // Links each copied row to the account it produced, which works because the ids are
            // equal. Rows with a SchoolUserId stay unlinked.
            migrationBuilder.Sql(@"UPDATE ""AssessOrgUsers"" SET ""AccountId"" = ""Id"" WHERE ""SchoolUserId"" IS NULL;", suppressTransaction: false);

            // Credentials now live only on AssessAccounts, and these drops are safe only after the
            // copy above.
            migrationBuilder.DropColumn(
                name: "CodeLoginEnabled",
                table: "AssessOrgUsers");

            migrationBuilder.DropColumn(
                name: "PasswordChangeRequired",
                table: "AssessOrgUsers");

            migrationBuilder.DropColumn(
                name: "PasswordHash",
                table: "AssessOrgUsers");

            migrationBuilder.CreateTable(
                name: "AssessOrgSelections",
                columns: table => new
                {
                    Id = table.Column<System.Guid>(type: "uuid", nullable: false),
                    CodeHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    AccountId = table.Column<System.Guid>(type: "uuid", nullable: false),
                    SelectedMembershipIdsEncrypted = table.Column<bool>(type: "boolean", nullable: false),
                    ExpiresAt = table.Column<System.DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    ConsumedAt = table.Column<System.DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<System.DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<System.DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessOrgSelections", x => x.Id);
                    // Deleting an account also deletes its pending selections.
                    table.ForeignKey(
                        name: "FK_AssessOrgSelections_AssessAccounts_AccountId",
                        column: x => x.AccountId,
                        principalTable: "AssessAccounts",
                        principalColumn: "Id",
                        onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
                });

            // Supports the foreign key added at the end and lookups of an account's memberships.
            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgUsers_AccountId",
                table: "AssessOrgUsers",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgUsers_OrganizationId_Email",
                table: "AssessOrgUsers",
                columns: new[] { "OrganizationId", "Email" },
                unique: true);

            // Makes email the single sign-in key across all organizations.
            migrationBuilder.CreateIndex(
                name: "IX_AssessAccounts_Email",
                table: "AssessAccounts",
                column: "Email",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgSelections_AccountId",
                table: "AssessOrgSelections",
                column: "AccountId");

            // A given code hash resolves to at most one selection record.
            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgSelections_CodeHash",
                table: "AssessOrgSelections",
                column: "CodeHash",
                unique: true);

            // Supports queries that filter selections by expiry time.
            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgSelections_ExpiresAt",
                table: "AssessOrgSelections",
                column: "ExpiresAt");

            // Restrict blocks deleting an account while any organization user still references it.
            // It is added last, after every AccountId value has been set.
            migrationBuilder.AddForeignKey(
                name: "FK_AssessOrgUsers_AssessAccounts_AccountId",
                table: "AssessOrgUsers",
                column: "AccountId",
                principalTable: "AssessAccounts",
                principalColumn: "Id",
                onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);
        }
    }
}
