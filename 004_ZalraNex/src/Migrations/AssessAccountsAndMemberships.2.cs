namespace ZalraNex.Migrations
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::ZalraNex.Database.AppDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.Migration("20261017105242_AssessAccountsAndMemberships")]
    public partial class AssessAccountsAndMemberships : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Down(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // The three columns are added before the backfill so the UPDATE has somewhere to
            // write. Being non-null, existing rows first get false or an empty string, and rows
            // with no matching account keep those defaults.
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

            // This must come after the backfill, because dropping AssessAccounts removes the
            // source of the copied hash and flags.
            migrationBuilder.DropForeignKey(
                name: "FK_AssessOrgUsers_AssessAccounts_AccountId",
                table: "AssessOrgUsers");

            migrationBuilder.DropTable(
                name: "AssessOrgSelections");

            migrationBuilder.DropTable(
                name: "AssessAccounts");

            // The index on AccountId goes before the column itself is dropped.
            migrationBuilder.DropIndex(
                name: "IX_AssessOrgUsers_AccountId",
                table: "AssessOrgUsers");

            migrationBuilder.DropIndex(
                name: "IX_AssessOrgUsers_OrganizationId_Email",
                table: "AssessOrgUsers");

            migrationBuilder.DropColumn(
                name: "AccountId",
                table: "AssessOrgUsers");

            // Only the name changes here. Stored values are kept as they are and are not remapped
            // to organization user ids.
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

            // This index is unique on Email alone rather than per organization. Creating it fails
            // if the same email exists under two organizations, which the dropped
            // OrganizationId_Email index allowed.
            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgUsers_Email",
                table: "AssessOrgUsers",
                column: "Email",
                unique: true);

            // This restores plain lookup by organization, which the dropped composite index used
            // to cover.
            migrationBuilder.CreateIndex(
                name: "IX_AssessOrgUsers_OrganizationId",
                table: "AssessOrgUsers",
                column: "OrganizationId");
        }
    }
}
