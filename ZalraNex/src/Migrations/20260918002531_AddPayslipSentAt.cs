using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
#nullable disable
namespace ZalraNex.Migrations { public partial class AddPayslipSentAt : Migration { protected override void Up(MigrationBuilder migrationBuilder) { migrationBuilder.AddColumn<DateTimeOffset>(name: "PayslipSentAt", table: "PayslipLines", type: "timestamp with time zone", nullable: true); } protected override void Down(MigrationBuilder migrationBuilder) { migrationBuilder.DropColumn(name: "PayslipSentAt", table: "PayslipLines"); } }}
