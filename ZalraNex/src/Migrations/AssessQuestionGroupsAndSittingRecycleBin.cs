/*
 * Extends an Entity Framework Core schema on PostgreSQL. Up adds a nullable DeletedAt timestamp to
 * AssessSittings and indexes it. It also adds three nullable columns to AssessQuestions: GroupId,
 * GroupInstructions and GroupTitle. Down undoes all of this in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261009221535_AssessQuestionGroupsAndSittingRecycleBin")]
    public partial class AssessQuestionGroupsAndSittingRecycleBin : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every added column is nullable, so existing rows simply hold null and no default
            // value or data backfill is needed.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "DeletedAt",
                table: "AssessSittings",
                type: "timestamp with time zone",
                nullable: true);

            // No foreign key or index is created for GroupId, so the database does not check what
            // its values refer to.
            migrationBuilder.AddColumn<Guid>(
                name: "GroupId",
                table: "AssessQuestions",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "GroupInstructions",
                table: "AssessQuestions",
                type: "character varying(2000)",
                maxLength: 2000,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "GroupTitle",
                table: "AssessQuestions",
                type: "character varying(120)",
                maxLength: 120,
                nullable: true);

            // Indexing DeletedAt lets queries that filter sittings by that column avoid a full
            // table scan.
            migrationBuilder.CreateIndex(
                name: "IX_AssessSittings_DeletedAt",
                table: "AssessSittings",
                column: "DeletedAt");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is dropped before the column it covers, mirroring Up in reverse.
            migrationBuilder.DropIndex(
                name: "IX_AssessSittings_DeletedAt",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "DeletedAt",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "GroupId",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "GroupInstructions",
                table: "AssessQuestions");

            // Rolling back discards any values stored in these columns, and a later Up restores
            // the columns empty.
            migrationBuilder.DropColumn(
                name: "GroupTitle",
                table: "AssessQuestions");
        }
    }
}
