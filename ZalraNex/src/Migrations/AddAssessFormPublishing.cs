/*
 * Adds a required publish flag and an optional publish timestamp to the AssessPapers table, marks
 * every existing row as published at migration time, then calls DropBackfillDefaults on the flag
 * column. Down removes both columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddAssessFormPublishing : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default lets a non-null column be added to a table that already has rows;
            // each row starts as false until the UPDATE below.
            migrationBuilder.AddColumn<bool>(
                name: "IsPublished",
                table: "AssessPapers",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Nullable with no default, so rows hold NULL until the UPDATE sets them.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "PublishedAt",
                table: "AssessPapers",
                type: "timestamp with time zone",
                nullable: true);

            // Auto-publish existing forms.
            migrationBuilder.Sql(
                @"UPDATE ""AssessPapers"" SET ""IsPublished"" = TRUE, ""PublishedAt"" = NOW();");

            // Runs after the UPDATE, so the existing rows already hold TRUE.
            migrationBuilder.DropBackfillDefaults("AssessPapers", "IsPublished");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards every row's publish flag and timestamp.
            migrationBuilder.DropColumn(
                name: "IsPublished",
                table: "AssessPapers");

            migrationBuilder.DropColumn(
                name: "PublishedAt",
                table: "AssessPapers");
        }
    }
}
