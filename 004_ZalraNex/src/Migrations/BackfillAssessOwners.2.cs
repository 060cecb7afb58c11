using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261009090615_BackfillAssessOwners")]
    public partial class BackfillAssessOwners : Migration
    {
        /// <summary>
        /// Entity Framework Core creates migration classes through a public parameterless
        /// constructor, so this one must stay public and take no arguments.
        /// </summary>
        public BackfillAssessOwners()
        {
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Record an owner for every example that has no AssessCandidates rows at all.
            migrationBuilder.Sql(
                """
                INSERT INTO "AssessExampleOwners" ("UserId", "ExampleId")
                SELECT p."UserId", p."ExampleId"
                FROM "UserCandidateProfiles" p
                WHERE NOT EXISTS (
                    SELECT 1
                    FROM "AssessCandidates" c
                    WHERE c."ExampleId" = p."ExampleId"
                )
                ON CONFLICT DO NOTHING;
                """);

            // Everyone holding a role in a ladder of their own example is recorded as an owner of that example.
            migrationBuilder.Sql(
                """
                INSERT INTO "AssessExampleOwners" ("UserId", "ExampleId")
                SELECT DISTINCT p."UserId", p."ExampleId"
                FROM "UserCandidateProfiles" p
                INNER JOIN "Roles" r ON r."Id" = p."RoleId"
                INNER JOIN "RolesLadders" rl ON rl."Id" = r."RolesLadderId"
                WHERE rl."ExampleId" = p."ExampleId"
                ON CONFLICT DO NOTHING;
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This empties the whole table, not just the rows Up inserted, so owners recorded any
            // other way are lost on downgrade as well. PostgreSQL rejects TRUNCATE on a table that
            // other tables reference by foreign key unless CASCADE is given.
            migrationBuilder.Sql("""TRUNCATE TABLE "AssessExampleOwners";""");
        }
    }
}
