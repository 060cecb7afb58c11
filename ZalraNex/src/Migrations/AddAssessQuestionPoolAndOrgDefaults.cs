/*
 * Changes the database schema in one reversible step. Up adds a nullable integer column to
 * AssessSittings, thirteen columns to AssessOrganizations and a nullable uuid array column to
 * AssessAttempts, and Down drops the same fifteen columns. Entity Framework Core finds this class
 * through its DbContext and Migration attributes and runs Up or Down when the schema is moved
 * forward or back. No AddColumn or DropColumn call depends on another, and the
 * DropBackfillDefaults call runs last, after every column it names has been added.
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
    [Migration("20261008101122_AddAssessQuestionPoolAndOrgDefaults")]
    public partial class AddAssessQuestionPoolAndOrgDefaults : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so every sitting row that already exists gets null here,
            // and code reading the value must handle null.
            migrationBuilder.AddColumn<int>(
                name: "QuestionsPerCandidate",
                table: "AssessSittings",
                type: "integer",
                nullable: true);

            // A non-nullable column needs a value for rows that already exist, and defaultValue
            // supplies it, so each existing organization gets DefaultAccessMode 0.
            migrationBuilder.AddColumn<int>(
                name: "DefaultAccessMode",
                table: "AssessOrganizations",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultCollectEmail",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // The boolean defaults differ by column. Existing organizations get true for
            // DefaultCollectName, DefaultNameRequired, DefaultShowProgressBar,
            // DefaultShowQuestionNumbers and DefaultShowTimer, and false for the other five
            // booleans.
            migrationBuilder.AddColumn<bool>(
                name: "DefaultCollectName",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: true);

            // Like DefaultMaxTabSwitches below, this integer is nullable and has no default, so
            // existing rows hold null rather than a number, and it is left out of the
            // DropBackfillDefaults list.
            migrationBuilder.AddColumn<int>(
                name: "DefaultDurationMinutes",
                table: "AssessOrganizations",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultEmailRequired",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<int>(
                name: "DefaultMaxTabSwitches",
                table: "AssessOrganizations",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultNameRequired",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: true);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultRequireFullscreen",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultShowProgressBar",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: true);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultShowQuestionNumbers",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: true);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultShowTimer",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: true);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultShuffleOptions",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultShuffleQuestions",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // The uuid[] store type is a PostgreSQL array mapped to Guid[]. Existing attempts get
            // null rather than an empty array, so code reading it must handle null.
            migrationBuilder.AddColumn<Guid[]>(
                name: "QuestionIds",
                table: "AssessAttempts",
                type: "uuid[]",
                nullable: true);

            // The eleven column names passed here are exactly the AssessOrganizations columns
            // added above with a defaultValue, and the two nullable integers are not included.
            // Keep this list in step with those AddColumn calls whenever a defaulted column is
            // added or removed.
            migrationBuilder.DropBackfillDefaults("AssessOrganizations", "DefaultAccessMode", "DefaultCollectEmail", "DefaultCollectName", "DefaultEmailRequired", "DefaultNameRequired", "DefaultRequireFullscreen", "DefaultShowProgressBar", "DefaultShowQuestionNumbers", "DefaultShowTimer", "DefaultShuffleOptions", "DefaultShuffleQuestions");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each call drops one column that Up added, so values stored in them are lost on
            // rollback. Running Up again refills the defaulted columns with their defaults, not
            // with the earlier values.
            migrationBuilder.DropColumn(
                name: "QuestionsPerCandidate",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "DefaultAccessMode",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "DefaultCollectEmail",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "DefaultCollectName",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "DefaultDurationMinutes",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "DefaultEmailRequired",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "DefaultMaxTabSwitches",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "DefaultNameRequired",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "DefaultRequireFullscreen",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "DefaultShowProgressBar",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "DefaultShowQuestionNumbers",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "DefaultShowTimer",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "DefaultShuffleOptions",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "DefaultShuffleQuestions",
                table: "AssessOrganizations");

            // Dropping QuestionIds discards each attempt's stored identifier list, and nothing
            // here copies it elsewhere first.
            migrationBuilder.DropColumn(
                name: "QuestionIds",
                table: "AssessAttempts");
        }
    }
}
