/*
 * Adds the PostgreSQL schema for orders placed against inventory item variants: a new
 * InventoryOrders table tied to schools, students, parents, variants and school users, plus
 * sale-listing columns and a non-negative stock check on InventoryItemVariants. Up creates the
 * table with its keys and indexes, then alters the variant table, and ends by calling
 * DropBackfillDefaults for the one column added with a default. Down drops the order table first,
 * then removes what Up added to the variant table.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260918200000_AddInventoryOrders")]
    public partial class AddInventoryOrders : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Money is kept as bigint minor units; UnitPriceMinorAtPurchase and TotalMinor are
            // separate columns, and the schema has no check tying them to each other, to Quantity
            // or to the variant's SalePriceMinor. PaidAt, FulfilledAt, FulfilledByUserId,
            // DispersalRecordId and UpdatedAt are nullable, so a fresh row may leave them empty;
            // DispersalRecordId gets no foreign key here.
            migrationBuilder.CreateTable(
                name: "InventoryOrders",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    StudentId = table.Column<Guid>(type: "uuid", nullable: false),
                    ParentId = table.Column<Guid>(type: "uuid", nullable: false),
                    VariantId = table.Column<Guid>(type: "uuid", nullable: false),
                    Quantity = table.Column<int>(type: "integer", nullable: false),
                    UnitPriceMinorAtPurchase = table.Column<long>(type: "bigint", nullable: false),
                    TotalMinor = table.Column<long>(type: "bigint", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    ReferenceNo = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    Provider = table.Column<int>(type: "integer", nullable: false),
                    PaidAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    FulfilledAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    FulfilledByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    DispersalRecordId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Id is a uuid with no default in this table definition, so an insert must
                    // supply it.
                    table.PrimaryKey("PK_InventoryOrders", x => x.Id);
                    // Restrict means a variant row cannot be deleted while any order still points
                    // at it.
                    table.ForeignKey(
                        name: "FK_InventoryOrders_InventoryItemVariants_VariantId",
                        column: x => x.VariantId,
                        principalTable: "InventoryItemVariants",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A parent with orders cannot be deleted until those orders are removed or
                    // repointed.
                    table.ForeignKey(
                        name: "FK_InventoryOrders_Parents_ParentId",
                        column: x => x.ParentId,
                        principalTable: "Parents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Only this key uses SetNull, which works because FulfilledByUserId is
                    // nullable: deleting the school user keeps the order and clears the column.
                    table.ForeignKey(
                        name: "FK_InventoryOrders_SchoolUsers_FulfilledByUserId",
                        column: x => x.FulfilledByUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a school deletes all of its orders with it.
                    table.ForeignKey(
                        name: "FK_InventoryOrders_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A student with orders cannot be deleted while those orders exist.
                    table.ForeignKey(
                        name: "FK_InventoryOrders_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Being not-null with a default of false, every existing variant row starts out
            // unlisted when the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "IsListedForSale",
                table: "InventoryItemVariants",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Nullable, so existing variants get null and no price is required by the database
            // even when a variant is listed.
            migrationBuilder.AddColumn<long>(
                name: "SalePriceMinor",
                table: "InventoryItemVariants",
                type: "bigint",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_InventoryItemVariants_IsListedForSale",
                table: "InventoryItemVariants",
                column: "IsListedForSale");

            // Indexes the expiry time so rows can be looked up by ExpiresAt without a full table
            // scan.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_ExpiresAt",
                table: "InventoryOrders",
                column: "ExpiresAt");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_FulfilledByUserId",
                table: "InventoryOrders",
                column: "FulfilledByUserId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_ParentId",
                table: "InventoryOrders",
                column: "ParentId");

            // Reference numbers are unique per school only: the same ReferenceNo may appear under
            // two different SchoolId values, but a second insert with a repeated pair fails.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_SchoolId_ReferenceNo",
                table: "InventoryOrders",
                columns: new[] { "SchoolId", "ReferenceNo" },
                unique: true);

            // SchoolId leads the composite index, so lookups by school alone or by school and
            // Status can both use it.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_SchoolId_Status",
                table: "InventoryOrders",
                columns: new[] { "SchoolId", "Status" });

            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_StudentId",
                table: "InventoryOrders",
                column: "StudentId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_VariantId",
                table: "InventoryOrders",
                column: "VariantId");

            // PostgreSQL checks existing rows when the constraint is added, so the migration fails
            // if any variant already has a negative QuantityOnHand; afterwards any insert or
            // update that would push it below zero is rejected.
            migrationBuilder.AddCheckConstraint(
                name: "CK_InventoryItemVariants_QuantityNotNegative",
                table: "InventoryItemVariants",
                sql: "\"QuantityOnHand\" >= 0");

            // Names IsListedForSale on InventoryItemVariants, so it has to run after that column
            // has been added above.
            migrationBuilder.DropBackfillDefaults("InventoryItemVariants", "IsListedForSale");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The order table goes first, which also removes its foreign key to
            // InventoryItemVariants before that table is altered.
            migrationBuilder.DropTable(
                name: "InventoryOrders");

            migrationBuilder.DropIndex(
                name: "IX_InventoryItemVariants_IsListedForSale",
                table: "InventoryItemVariants");

            migrationBuilder.DropCheckConstraint(
                name: "CK_InventoryItemVariants_QuantityNotNegative",
                table: "InventoryItemVariants");

            // Dropping these columns discards any listing flags and sale prices stored since Up
            // ran.
            migrationBuilder.DropColumn(
                name: "IsListedForSale",
                table: "InventoryItemVariants");

            migrationBuilder.DropColumn(
                name: "SalePriceMinor",
                table: "InventoryItemVariants");
        }
    }
}
