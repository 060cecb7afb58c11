/*
 * Fills missing admin email and phone on schools from one of their SchoolAdmin users, and Down
 * undoes it by clearing values that match the same choice. Both directions use the same per-school
 * pick, so rolling back depends on that ordering still selecting the same user.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260922193536_BackfillSchoolAdminContactFromFirstSchoolAdmin")]
    public partial class BackfillSchoolAdminContactFromFirstSchoolAdmin : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // DISTINCT ON keeps the first row per SchoolId under the ORDER BY, so active admins
            // win, then the oldest. COALESCE fills only null fields: a school with an email but no
            // phone keeps its email and gains the pick's phone. Schools without any SchoolAdmin
            // have no pick row and stay unchanged.
            migrationBuilder.Sql(
                """
                UPDATE "Schools" s
                SET "AdminEmail" = COALESCE(s."AdminEmail", pick."Email"),
                    "AdminPhone" = COALESCE(s."AdminPhone", pick."PhoneNumber")
                FROM (
                    SELECT DISTINCT ON (su."SchoolId")
                        su."SchoolId", su."Email", su."PhoneNumber"
                    FROM "SchoolUsers" su
                    WHERE su."Role" = 'SchoolAdmin'
                    ORDER BY su."SchoolId", su."IsActive" DESC, su."CreatedAt" ASC
                ) AS pick
                WHERE s."Id" = pick."SchoolId"
                  AND (s."AdminEmail" IS NULL OR s."AdminPhone" IS NULL);
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any field equal to the pick's value is set to NULL. If either side is NULL, the
            // comparison is not true, so the CASE keeps the current value.
            migrationBuilder.Sql(
                """
                UPDATE "Schools" s
                SET "AdminEmail" = CASE WHEN s."AdminEmail" = pick."Email" THEN NULL ELSE s."AdminEmail" END,
                    "AdminPhone" = CASE WHEN s."AdminPhone" = pick."PhoneNumber" THEN NULL ELSE s."AdminPhone" END
                FROM (
                    SELECT DISTINCT ON (su."SchoolId")
                        su."SchoolId", su."Email", su."PhoneNumber"
                    FROM "SchoolUsers" su
                    WHERE su."Role" = 'SchoolAdmin'
                    ORDER BY su."SchoolId", su."IsActive" DESC, su."CreatedAt" ASC
                ) AS pick
                WHERE s."Id" = pick."SchoolId";
                """);
        }
    }
}
