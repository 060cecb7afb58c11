/*
 * Adds a stock catalogue to the database as an Entity Framework Core migration for PostgreSQL,
 * whose column types include uuid, character varying and timestamp with time zone. Up creates four
 * tables in a chain: each category belongs to a school, each item to a category and a school, each
 * variant to an item, and each stock adjustment to a variant. It also adds inventory on/off
 * columns to Schools, SchoolOnboardingRequests and Plans, then creates indexes. Down removes the
 * same tables and columns, and drops the tables in reverse order of creation.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260918180000_AddInventoryCatalogue")]
    public partial class AddInventoryCatalogue : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Categories are created first because InventoryItems holds a foreign key to this
            // table, and PostgreSQL needs the referenced table to exist before the key can be
            // declared.
            migrationBuilder.CreateTable(
                name: "InventoryCategories",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Description = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventoryCategories", x => x.Id);
                    // Cascade means deleting a school row also deletes that school's categories,
                    // so no category is left pointing at a missing school.
                    table.ForeignKey(
                        name: "FK_InventoryCategories_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Items are created after categories and before variants because they sit in the
            // middle of the chain of foreign keys. SchoolId is stored here as well as on the
            // category, so items can be filtered by school without joining InventoryCategories.
            migrationBuilder.CreateTable(
                name: "InventoryItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    CategoryId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: false),
                    Description = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    UnitOfMeasure = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventoryItems", x => x.Id);
                    // Restrict makes PostgreSQL reject deleting a category that still has items.
                    // The items must be moved or deleted first.
                    table.ForeignKey(
                        name: "FK_InventoryItems_InventoryCategories_CategoryId",
                        column: x => x.CategoryId,
                        principalTable: "InventoryCategories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a school cascades straight to its items as well as through its
                    // categories.
                    table.ForeignKey(
                        name: "FK_InventoryItems_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Per-variant stock lives here. QuantityOnHand is a non-null integer and
            // ReorderThreshold is nullable, so a variant can have stock but no threshold.
            // UnitCostMinor is a nullable bigint, which leaves room for cost values beyond the
            // 32-bit range.
            migrationBuilder.CreateTable(
                name: "InventoryItemVariants",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ItemId = table.Column<Guid>(type: "uuid", nullable: false),
                    Label = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Sku = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    Size = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    Color = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    QuantityOnHand = table.Column<int>(type: "integer", nullable: false),
                    ReorderThreshold = table.Column<int>(type: "integer", nullable: true),
                    UnitCostMinor = table.Column<long>(type: "bigint", nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventoryItemVariants", x => x.Id);
                    // Deleting an item deletes its variants. Through the cascade on the next
                    // table, it also deletes every adjustment recorded against them.
                    table.ForeignKey(
                        name: "FK_InventoryItemVariants_InventoryItems_ItemId",
                        column: x => x.ItemId,
                        principalTable: "InventoryItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each row records one signed change to a variant's stock. For example, a delta of +10
            // followed by -3 records a net change of 7. Reason is stored as a plain integer.
            migrationBuilder.CreateTable(
                name: "InventoryStockAdjustments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    VariantId = table.Column<Guid>(type: "uuid", nullable: false),
                    QuantityDelta = table.Column<int>(type: "integer", nullable: false),
                    Reason = table.Column<int>(type: "integer", nullable: false),
                    Notes = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    OccurredAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    PerformedByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventoryStockAdjustments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_InventoryStockAdjustments_InventoryItemVariants_VariantId",
                        column: x => x.VariantId,
                        principalTable: "InventoryItemVariants",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // PerformedByUserId is nullable, so SetNull can apply. Deleting the user keeps
                    // the adjustment row and clears its user reference.
                    table.ForeignKey(
                        name: "FK_InventoryStockAdjustments_SchoolUsers_PerformedByUserId",
                        column: x => x.PerformedByUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Adjustments also cascade from the school directly, not only through the
                    // variant chain.
                    table.ForeignKey(
                        name: "FK_InventoryStockAdjustments_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A nullable column, so existing school rows receive null rather than a value when it
            // is added.
            migrationBuilder.AddColumn<bool>(
                name: "InventoryManagementEnabledOverride",
                table: "Schools",
                type: "boolean",
                nullable: true);

            // The same nullable column is mirrored on onboarding requests, and existing rows also
            // start as null.
            migrationBuilder.AddColumn<bool>(
                name: "InventoryManagementEnabledOverride",
                table: "SchoolOnboardingRequests",
                type: "boolean",
                nullable: true);

            // Unlike the two override columns, this one is non-nullable. The default of false is
            // what lets PostgreSQL fill every existing plan row when the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "InventoryManagementEnabled",
                table: "Plans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Category names must be unique within one school, but the same name may be reused in
            // another school. Comparison is case-sensitive, so "Hats" and "hats" can both exist in
            // one school.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryCategories_SchoolId_Name",
                table: "InventoryCategories",
                columns: new[] { "SchoolId", "Name" },
                unique: true);

            // Speeds up loading an item's variants and the lookups PostgreSQL makes when an item
            // is deleted and its variants cascade.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryItemVariants_ItemId",
                table: "InventoryItemVariants",
                column: "ItemId");

            // Not unique, so two variants may share a SKU, and any number of variants may leave it
            // null.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryItemVariants_Sku",
                table: "InventoryItemVariants",
                column: "Sku");

            // A separate index is needed because the composite index below leads with SchoolId and
            // cannot serve lookups by CategoryId alone. One such lookup is the Restrict check when
            // a category is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryItems_CategoryId",
                table: "InventoryItems",
                column: "CategoryId");

            // Serves queries that list a school's items within one category. Its leading SchoolId
            // column also serves filters by school alone.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryItems_SchoolId_CategoryId",
                table: "InventoryItems",
                columns: new[] { "SchoolId", "CategoryId" });

            // Supports ordering or filtering adjustments by time.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryStockAdjustments_OccurredAt",
                table: "InventoryStockAdjustments",
                column: "OccurredAt");

            // Lets the SetNull action find a deleted user's adjustments without scanning the whole
            // table.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryStockAdjustments_PerformedByUserId",
                table: "InventoryStockAdjustments",
                column: "PerformedByUserId");

            // Serves per-school, per-variant history lookups. Its leading column also covers the
            // SchoolId foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryStockAdjustments_SchoolId_VariantId",
                table: "InventoryStockAdjustments",
                columns: new[] { "SchoolId", "VariantId" });

            // Needed for variant-only lookups, including the cascade from variant deletes, which
            // the SchoolId-first index above cannot serve.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryStockAdjustments_VariantId",
                table: "InventoryStockAdjustments",
                column: "VariantId");

            // Called last in Up, after the Plans column has been added with its default and all
            // tables and indexes exist.
            migrationBuilder.DropBackfillDefaults("Plans", "InventoryManagementEnabled");
        }

        /// <summary>
        /// Reverses Up. Any catalogue data stored in the dropped tables and columns is lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped from the most dependent to the least, so no table is removed
            // while another still holds a foreign key to it.
            migrationBuilder.DropTable(
                name: "InventoryStockAdjustments");

            migrationBuilder.DropTable(
                name: "InventoryItemVariants");

            migrationBuilder.DropTable(
                name: "InventoryItems");

            migrationBuilder.DropTable(
                name: "InventoryCategories");

            // The added columns are dropped after the tables. None of the inventory tables
            // references them.
            migrationBuilder.DropColumn(
                name: "InventoryManagementEnabledOverride",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "InventoryManagementEnabledOverride",
                table: "SchoolOnboardingRequests");

            migrationBuilder.DropColumn(
                name: "InventoryManagementEnabled",
                table: "Plans");
        }
    }
}
