/*
 * Schema migration that adds a nullable phone-verification timestamp and a required two-character
 * country column to AssessOrganizations, and a country column plus a nullable 64-character hash
 * column to AssessApplications. Down drops the same four columns, returning both tables to their
 * earlier shape.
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
    [Migration("20261010115006_AssessCountryAndPhoneVerification")]
    public partial class AssessCountryAndPhoneVerification : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so organizations already in the table start with no value here.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "ContactPhoneVerifiedAt",
                table: "AssessOrganizations",
                type: "timestamp with time zone",
                nullable: true);

            // A non-nullable column added to a table with existing rows needs a default, so every
            // existing organization receives "GH".
            migrationBuilder.AddColumn<string>(
                name: "Country",
                table: "AssessOrganizations",
                type: "character varying(2)",
                maxLength: 2,
                nullable: false,
                defaultValue: "GH");

            // Existing application rows get the same default.
            migrationBuilder.AddColumn<string>(
                name: "Country",
                table: "AssessApplications",
                type: "character varying(2)",
                maxLength: 2,
                nullable: false,
                defaultValue: "GH");

            // Nullable with a 64-character cap, so existing applications hold null.
            migrationBuilder.AddColumn<string>(
                name: "PhoneCodeHash",
                table: "AssessApplications",
                type: "character varying(64)",
                maxLength: 64,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any stored values, and running Up again recreates the columns with
            // only null or the default.
            migrationBuilder.DropColumn(
                name: "ContactPhoneVerifiedAt",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "Country",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "Country",
                table: "AssessApplications");

            migrationBuilder.DropColumn(
                name: "PhoneCodeHash",
                table: "AssessApplications");
        }
    }
}
