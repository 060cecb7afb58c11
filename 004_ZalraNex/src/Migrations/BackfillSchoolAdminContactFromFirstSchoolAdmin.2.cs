using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

namespace ZalraNex.Migrations;

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20260922193536_BackfillSchoolAdminContactFromFirstSchoolAdmin")]
public partial class BackfillSchoolAdminContactFromFirstSchoolAdmin : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Only schools whose admin name, e-mail and phone all trim to empty are overwritten, so
        // rerunning leaves filled rows alone. Schools with no matching user get no join row and
        // stay unchanged. Equal CreatedAt values make the picked user arbitrary.
        migrationBuilder.Sql(@"
UPDATE ""Schools"" AS s
SET ""AdminName"" = u.""Name"",
    ""AdminEmail"" = u.""Email"",
    ""AdminPhone"" = u.""Phone""
FROM ""Users"" AS u
WHERE u.""Id"" = (
    SELECT u2.""Id""
    FROM ""Users"" AS u2
    WHERE u2.""SchoolId"" = s.""Id""
      AND u2.""Role"" IN ('SchoolAdmin', 'SecretaryAdmin')
    ORDER BY u2.""CreatedAt"" ASC
    LIMIT 1
)
AND COALESCE(TRIM(COALESCE(s.""AdminName"", '')), '') = ''
AND COALESCE(TRIM(COALESCE(s.""AdminEmail"", '')), '') = ''
AND COALESCE(TRIM(COALESCE(s.""AdminPhone"", '')), '') = '';
");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
