#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261009090615_BackfillAssessOwners")]
    public partial class BackfillAssessOwners : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Promote the earliest Admin of every non-school Assess organization
            // to Owner. For schools, the earliest SchoolAdmin of each school that
            // has an Assess organization is promoted in the second statement.
            //
            // Deduplication happens in the WHERE clause rather than
            // UPDATE ... ORDER BY, which PostgreSQL rejects.
            migrationBuilder.Sql("""
                UPDATE "AssessOrgUsers" u SET "Role" = 'Owner'
                WHERE u."Id" IN (
                    SELECT DISTINCT ON (a."OrganizationId") a."Id"
                    FROM "AssessOrgUsers" a
                    JOIN "AssessOrganizations" o ON o."Id" = a."OrganizationId"
                    WHERE o."SchoolId" IS NULL AND a."Role" = 'Admin'
                    ORDER BY a."OrganizationId", a."CreatedAt");
                """);

            // Matches on "SchoolUserId" rather than organization, so every AssessOrgUsers row
            // linked to the chosen school user is promoted, whatever its current role. DISTINCT ON
            // keeps the first row per school in ORDER BY order, the lowest "CreatedAt"; ties on
            // "CreatedAt" pick an arbitrary row.
            migrationBuilder.Sql("""
                UPDATE "AssessOrgUsers" u SET "Role" = 'Owner'
                WHERE u."SchoolUserId" IN (
                    SELECT DISTINCT ON (su."SchoolId") su."Id"
                    FROM "SchoolUsers" su
                    WHERE su."Role" = 'SchoolAdmin'
                      AND su."SchoolId" IN (SELECT "SchoolId" FROM "AssessOrganizations" WHERE "SchoolId" IS NOT NULL)
                    ORDER BY su."SchoolId", su."CreatedAt");
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Demotes every Owner, not only the ones Up promoted, so owners assigned after this
            // migration also become Admin. Rows Up promoted from a role other than Admin also come
            // back as Admin.
            migrationBuilder.Sql("""
                UPDATE "AssessOrgUsers" SET "Role" = 'Admin' WHERE "Role" = 'Owner';
                """);
        }

        /// <summary>
        /// Entity Framework Core creates migration classes through a public parameterless
        /// constructor, so this one must stay public and take no arguments.
        /// </summary>
        public BackfillAssessOwners()
        {
        }
    }
}
