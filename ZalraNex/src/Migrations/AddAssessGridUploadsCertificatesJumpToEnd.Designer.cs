using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261009102336_AddAssessGridUploadsCertificatesJumpToEnd")]
    public partial class AddAssessGridUploadsCertificatesJumpToEnd : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<bool>(
                name: "CertificateEnabled",
                table: "AssessSittings",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<int>(
                name: "PassMarkPercent",
                table: "AssessSittings",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "EndsFormOnOptionIndexes",
                table: "AssessQuestions",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "FileUploadsEnabled",
                table: "AssessPlans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.DropBackfillDefaults("AssessPlans", "FileUploadsEnabled");
            migrationBuilder.DropBackfillDefaults("AssessSittings", "CertificateEnabled");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "CertificateEnabled",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "PassMarkPercent",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "EndsFormOnOptionIndexes",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "FileUploadsEnabled",
                table: "AssessPlans");
        }
    }
}
