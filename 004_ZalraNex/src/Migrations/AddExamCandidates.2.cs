using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

namespace ZalraNex.Migrations;

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20260907135928_AddExamCandidates")]
public partial class AddExamCandidates : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.AddColumn<Guid>(
            name: "CandidateNodeId",
            table: "Tasks",
            type: "uuid",
            nullable: true);

        // A non-null column needs a default so that existing node rows get false when it is added.
        migrationBuilder.AddColumn<bool>(
            name: "IsExamCandidate",
            table: "Nodes",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        // PostgreSQL treats NULLs as distinct in a unique index, so any number of tasks may have
        // no candidate, but each candidate node can be linked by at most one task.
        migrationBuilder.CreateIndex(
            name: "IX_Tasks_CandidateNodeId",
            table: "Tasks",
            column: "CandidateNodeId",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_Nodes_MapId_IsExamCandidate",
            table: "Nodes",
            columns: new[] { "MapId", "IsExamCandidate" });

        // SetNull only works because CandidateNodeId is nullable. Deleting a node clears the link
        // instead of deleting the task.
        migrationBuilder.AddForeignKey(
            name: "FK_Tasks_Nodes_CandidateNodeId",
            table: "Tasks",
            column: "CandidateNodeId",
            principalTable: "Nodes",
            principalColumn: "Id",
            onDelete: ReferentialAction.SetNull);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The foreign key is dropped before its column goes.
        migrationBuilder.DropForeignKey(
            name: "FK_Tasks_Nodes_CandidateNodeId",
            table: "Tasks");

        migrationBuilder.DropIndex(
            name: "IX_Nodes_MapId_IsExamCandidate",
            table: "Nodes");

        migrationBuilder.DropIndex(
            name: "IX_Tasks_CandidateNodeId",
            table: "Tasks");

        migrationBuilder.DropColumn(
            name: "CandidateNodeId",
            table: "Tasks");

        migrationBuilder.DropColumn(
            name: "IsExamCandidate",
            table: "Nodes");
    }
}
