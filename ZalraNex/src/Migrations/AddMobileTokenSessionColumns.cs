/*
 * Extends the AuthSessions table with columns for a session's client, a persistence flag, current
 * and previous refresh-token hashes and refresh validity times, plus indexes for lookups by hash
 * and by expiry. Up adds the six columns, then the three indexes, then calls DropBackfillDefaults
 * on IsPersistent. Down removes the indexes before the columns. The column types are PostgreSQL
 * types.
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
    [Migration("20260823212046_AddMobileTokenSessionColumns")]
    public partial class AddMobileTokenSessionColumns : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows simply get null and need no backfill.
            migrationBuilder.AddColumn<string>(
                name: "Client",
                table: "AuthSessions",
                type: "character varying(20)",
                maxLength: 20,
                nullable: true);

            // The column is NOT NULL, so existing rows need a value; defaultValue false supplies
            // it, and without it adding the column to a non-empty table would fail.
            migrationBuilder.AddColumn<bool>(
                name: "IsPersistent",
                table: "AuthSessions",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "PreviousRefreshTokenHash",
                table: "AuthSessions",
                type: "character varying(64)",
                maxLength: 64,
                nullable: true);

            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "PreviousRefreshValidUntil",
                table: "AuthSessions",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "RefreshExpiresAt",
                table: "AuthSessions",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RefreshTokenHash",
                table: "AuthSessions",
                type: "character varying(64)",
                maxLength: 64,
                nullable: true);

            // Not unique, so several sessions may share the same previous hash or null.
            migrationBuilder.CreateIndex(
                name: "IX_AuthSessions_PreviousRefreshTokenHash",
                table: "AuthSessions",
                column: "PreviousRefreshTokenHash");

            migrationBuilder.CreateIndex(
                name: "IX_AuthSessions_RefreshExpiresAt",
                table: "AuthSessions",
                column: "RefreshExpiresAt");

            // Uniqueness applies only to non-null hashes, so any number of sessions may have no
            // refresh token. The column name is quoted because PostgreSQL folds unquoted
            // identifiers to lower case.
            migrationBuilder.CreateIndex(
                name: "IX_AuthSessions_RefreshTokenHash",
                table: "AuthSessions",
                column: "RefreshTokenHash",
                unique: true,
                filter: "\"RefreshTokenHash\" IS NOT NULL");

            // Runs last, after the IsPersistent column exists and every existing row has its false
            // value, and receives the same table and column.
            migrationBuilder.DropBackfillDefaults("AuthSessions", "IsPersistent");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Indexes go first because dropping a column in PostgreSQL also removes its index,
            // which would make a later DropIndex fail.
            migrationBuilder.DropIndex(
                name: "IX_AuthSessions_PreviousRefreshTokenHash",
                table: "AuthSessions");

            migrationBuilder.DropIndex(
                name: "IX_AuthSessions_RefreshExpiresAt",
                table: "AuthSessions");

            migrationBuilder.DropIndex(
                name: "IX_AuthSessions_RefreshTokenHash",
                table: "AuthSessions");

            // Dropping discards the stored values, and running Up again resets IsPersistent to
            // false on every row.
            migrationBuilder.DropColumn(
                name: "Client",
                table: "AuthSessions");

            migrationBuilder.DropColumn(
                name: "IsPersistent",
                table: "AuthSessions");

            migrationBuilder.DropColumn(
                name: "PreviousRefreshTokenHash",
                table: "AuthSessions");

            migrationBuilder.DropColumn(
                name: "PreviousRefreshValidUntil",
                table: "AuthSessions");

            migrationBuilder.DropColumn(
                name: "RefreshExpiresAt",
                table: "AuthSessions");

            migrationBuilder.DropColumn(
                name: "RefreshTokenHash",
                table: "AuthSessions");
        }
    }
}
