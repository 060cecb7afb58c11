using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations;

/// <inheritdoc />
[DbContext(typeof(ZalraNex.Database.AppDbContext))]
[Migration("20261023091021_AssessPaperHeaderImage")]
public partial class AssessPaperHeaderImage : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing papers get null. The database rejects values longer than 500
        // characters.
        migrationBuilder.AddColumn<string>(
            name: "HeaderImageUrl",
            table: "AssessPapers",
            type: "character varying(500)",
            maxLength: 500,
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Any stored header image URLs are lost.
        migrationBuilder.DropColumn(
            name: "HeaderImageUrl",
            table: "AssessPapers");
    }
}
