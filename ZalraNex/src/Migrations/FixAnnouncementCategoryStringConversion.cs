using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261003100000_FixAnnouncementCategoryStringConversion")]
public partial class FixAnnouncementCategoryStringConversion : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The type change runs before the UPDATE, because category names cannot be written into an
        // integer column. Each number becomes its digit text, so 1 becomes '1'.
        migrationBuilder.AlterColumn<string>(
            name: "Category",
            table: "Announcements",
            type: "character varying(20)",
            maxLength: 20,
            nullable: false,
            oldClrType: typeof(int),
            oldType: "integer");

        // The integer column held the enum values; the text column holds their names.
        migrationBuilder.Sql("UPDATE \"Announcements\" SET \"Category\" = CASE \"Category\" WHEN '1' THEN 'Homework' ELSE 'General' END;");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Names are turned back into digit text while the column is still text. Any category other
        // than Homework becomes '0'.
        migrationBuilder.Sql("UPDATE \"Announcements\" SET \"Category\" = CASE \"Category\" WHEN 'Homework' THEN '1' ELSE '0' END;");

        // PostgreSQL will not convert text to integer implicitly, so the USING cast is needed. It
        // fails on any value that is not digits.
        migrationBuilder.Sql("ALTER TABLE \"Announcements\" ALTER COLUMN \"Category\" TYPE integer USING \"Category\"::integer;");
    }
}
