/*
 * Adds the InventoryDispersalRecords table to the PostgreSQL schema, and Down removes it again. Up
 * creates the table with its primary key and six foreign keys in a single call, then adds eight
 * indexes. Those indexes can only be built once the table exists. The DbContext and Migration
 * attributes tie this class to AppDbContext and give it the ordering key EF Core uses to decide
 * when it runs.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260918234216_AddInventoryDispersalRecords")]
    public partial class AddInventoryDispersalRecords : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullability here sets the rules the database enforces: school, variant, quantity,
            // recipient type, issue time and creation time are required, while every recipient
            // link, the issuer, batch, cost and update time may be null. No constraint links
            // RecipientType to which of the three recipient id columns holds a value.
            migrationBuilder.CreateTable(
                name: "InventoryDispersalRecords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    VariantId = table.Column<Guid>(type: "uuid", nullable: false),
                    Quantity = table.Column<int>(type: "integer", nullable: false),
                    RecipientType = table.Column<int>(type: "integer", nullable: false),
                    RecipientStudentId = table.Column<Guid>(type: "uuid", nullable: true),
                    RecipientStaffId = table.Column<Guid>(type: "uuid", nullable: true),
                    RecipientApplicationId = table.Column<Guid>(type: "uuid", nullable: true),
                    IssuedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    IssuedByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    Reference = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    Notes = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    UnitCostAtIssueMinor = table.Column<long>(type: "bigint", nullable: true),
                    BatchId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only primary key column. It is a uuid, and this table gives it no
                    // default, so each insert must supply one.
                    table.PrimaryKey("PK_InventoryDispersalRecords", x => x.Id);
                    // The name is exactly 63 characters, PostgreSQL's identifier limit, and the
                    // trailing "~" marks where it was cut. Any later migration that alters or
                    // drops this key must use this shortened form. SetNull keeps the record when
                    // the application is deleted, which works only because RecipientApplicationId
                    // is nullable.
                    table.ForeignKey(
                        name: "FK_InventoryDispersalRecords_AdmissionApplications_RecipientAp~",
                        column: x => x.RecipientApplicationId,
                        principalTable: "AdmissionApplications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Cascade means deleting a variant also deletes every dispersal record that
                    // points to it. VariantId is non-nullable, so SetNull could not be used here.
                    table.ForeignKey(
                        name: "FK_InventoryDispersalRecords_InventoryItemVariants_VariantId",
                        column: x => x.VariantId,
                        principalTable: "InventoryItemVariants",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull keeps the record when the issuing user is deleted and only clears
                    // IssuedByUserId.
                    table.ForeignKey(
                        name: "FK_InventoryDispersalRecords_SchoolUsers_IssuedByUserId",
                        column: x => x.IssuedByUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a school cascades to all of its dispersal records.
                    table.ForeignKey(
                        name: "FK_InventoryDispersalRecords_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A deleted staff member leaves the record in place with RecipientStaffId
                    // cleared.
                    table.ForeignKey(
                        name: "FK_InventoryDispersalRecords_Staff_RecipientStaffId",
                        column: x => x.RecipientStaffId,
                        principalTable: "Staff",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // A deleted student leaves the record in place with RecipientStudentId
                    // cleared.
                    table.ForeignKey(
                        name: "FK_InventoryDispersalRecords_Students_RecipientStudentId",
                        column: x => x.RecipientStudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Each foreign key column and BatchId gets its own single-column index, so lookups and
            // SetNull or cascade updates on that column can avoid a full table scan.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_BatchId",
                table: "InventoryDispersalRecords",
                column: "BatchId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_IssuedAt",
                table: "InventoryDispersalRecords",
                column: "IssuedAt");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_IssuedByUserId",
                table: "InventoryDispersalRecords",
                column: "IssuedByUserId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_RecipientApplicationId",
                table: "InventoryDispersalRecords",
                column: "RecipientApplicationId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_RecipientStaffId",
                table: "InventoryDispersalRecords",
                column: "RecipientStaffId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_RecipientStudentId",
                table: "InventoryDispersalRecords",
                column: "RecipientStudentId");

            // SchoolId leads this composite index, so it serves filters on the school alone as
            // well as on the school and variant together. That is why SchoolId has no separate
            // index.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_SchoolId_VariantId",
                table: "InventoryDispersalRecords",
                columns: new[] { "SchoolId", "VariantId" });

            // VariantId gets a separate index because the composite index cannot serve a filter on
            // the variant alone when that filter skips its leading SchoolId column.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_VariantId",
                table: "InventoryDispersalRecords",
                column: "VariantId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its indexes and foreign keys in PostgreSQL. All
            // dispersal rows are lost and cannot be restored by running Up again.
            migrationBuilder.DropTable(
                name: "InventoryDispersalRecords");
        }
    }
}
