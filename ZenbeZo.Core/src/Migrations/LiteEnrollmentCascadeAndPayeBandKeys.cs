/*
 * Makes the same Enrollments and PAYE band changes in the SQLite schema. Up makes deleting a
 * student delete that student's Enrollments rows and renames the keys in the seeded PAYE band
 * document. Down restores Restrict and the old key names. The foreign key is dropped and added
 * back under the same name, carrying the new delete action.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    /// <inheritdoc />
    public partial class LiteEnrollmentCascadeAndPayeBandKeys : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropped first so the add below can reuse this exact constraint name.
            migrationBuilder.DropForeignKey(
                name: "FK_Enrollments_Students_StudentId",
                table: "Enrollments");

            // Same row and same bands as before; only from, to and rate become FromMinor, ToMinor
            // and RatePercent. The last band's ToMinor stays null, which leaves the top band open
            // above 5041667.
            migrationBuilder.UpdateData(
                table: "StatutoryRateTables",
                keyColumn: "Id",
                keyValue: new Guid("e0000000-0000-0000-0000-000000000001"),
                column: "PayeBandsJson",
                value: "[{\"FromMinor\":0,\"ToMinor\":49000,\"RatePercent\":0},{\"FromMinor\":49000,\"ToMinor\":60000,\"RatePercent\":5},{\"FromMinor\":60000,\"ToMinor\":73000,\"RatePercent\":10},{\"FromMinor\":73000,\"ToMinor\":389667,\"RatePercent\":17.5},{\"FromMinor\":389667,\"ToMinor\":1989667,\"RatePercent\":25},{\"FromMinor\":1989667,\"ToMinor\":5041667,\"RatePercent\":30},{\"FromMinor\":5041667,\"ToMinor\":null,\"RatePercent\":35}]");

            migrationBuilder.AddForeignKey(
                name: "FK_Enrollments_Students_StudentId",
                table: "Enrollments",
                column: "StudentId",
                principalTable: "Students",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Enrollments_Students_StudentId",
                table: "Enrollments");

            // Down writes back the from/to/rate form with identical numbers, overwriting whatever
            // the column holds at that point.
            migrationBuilder.UpdateData(
                table: "StatutoryRateTables",
                keyColumn: "Id",
                keyValue: new Guid("e0000000-0000-0000-0000-000000000001"),
                column: "PayeBandsJson",
                value: "[{\"from\":0,\"to\":49000,\"rate\":0},{\"from\":49000,\"to\":60000,\"rate\":5},{\"from\":60000,\"to\":73000,\"rate\":10},{\"from\":73000,\"to\":389667,\"rate\":17.5},{\"from\":389667,\"to\":1989667,\"rate\":25},{\"from\":1989667,\"to\":5041667,\"rate\":30},{\"from\":5041667,\"to\":null,\"rate\":35}]");

            // After Down, a student with enrollments cannot be deleted until those rows are
            // removed.
            migrationBuilder.AddForeignKey(
                name: "FK_Enrollments_Students_StudentId",
                table: "Enrollments",
                column: "StudentId",
                principalTable: "Students",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
