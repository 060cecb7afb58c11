using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20260812140230_AddAnnouncementStaffTargeting")]
public partial class AddAnnouncementStaffTargeting : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Adds a nullable uuid[] column typed as List<Guid>, so existing announcement rows stay
        // valid by holding null instead of needing a default array.
        migrationBuilder.AddColumn<List<Guid>>(
            name: "StaffIds",
            table: "Announcements",
            type: "uuid[]",
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Reverting drops the column together with every stored staff ID, and re-running Up
        // recreates it empty.
        migrationBuilder.DropColumn(
            name: "StaffIds",
            table: "Announcements");
    }
}
