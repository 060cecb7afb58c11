/*
 * Adds three optional columns to the AssessAuditLogs table to record an acting user and a typed
 * target, plus a composite index over the target pair. Down undoes Up in reverse order, removing
 * the index before the columns it covers.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261013133449_AssessAuditActorAndTarget")]
    public partial class AssessAuditActorAndTarget : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so rows that already exist receive NULL and need no default
            // value.
            migrationBuilder.AddColumn<Guid>(
                name: "ActorUserId",
                table: "AssessAuditLogs",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "TargetId",
                table: "AssessAuditLogs",
                type: "uuid",
                nullable: true);

            // PostgreSQL rejects values longer than 40 characters.
            migrationBuilder.AddColumn<string>(
                name: "TargetType",
                table: "AssessAuditLogs",
                type: "character varying(40)",
                maxLength: 40,
                nullable: true);

            // With TargetType first, the index serves lookups by type alone or by type and id
            // together, but not by id alone.
            migrationBuilder.CreateIndex(
                name: "IX_AssessAuditLogs_TargetType_TargetId",
                table: "AssessAuditLogs",
                columns: new[] { "TargetType", "TargetId" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index references TargetType and TargetId, so it is dropped before those columns.
            migrationBuilder.DropIndex(
                name: "IX_AssessAuditLogs_TargetType_TargetId",
                table: "AssessAuditLogs");

            // Dropping these columns discards any values already stored in them.
            migrationBuilder.DropColumn(
                name: "ActorUserId",
                table: "AssessAuditLogs");

            migrationBuilder.DropColumn(
                name: "TargetId",
                table: "AssessAuditLogs");

            migrationBuilder.DropColumn(
                name: "TargetType",
                table: "AssessAuditLogs");
        }
    }
}
