using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20260918234216_AddInventoryDispersalRecords")]
public partial class AddInventoryDispersalRecords : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.CreateTable(
            name: "inventory_dispersal_record",
            columns: table => new
            {
                identifier = table
                    .Column<Guid>(type: "uuid", nullable: false)
                    .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityAlwaysColumn),
                organization_fk = table.Column<Guid>(type: "uuid", nullable: false),
                source_dl2300_fk = table.Column<Guid>(type: "uuid", nullable: false),
                inventory_line_fk = table.Column<Guid>(type: "uuid", nullable: true),
                product_identifier = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                product_name = table.Column<string>(type: "text", nullable: false),
                pharmacode = table.Column<string>(type: "text", nullable: true),
                lot_number = table.Column<string>(type: "text", nullable: false),
                serial_number = table.Column<string>(type: "text", nullable: true),
                expiration_date = table.Column<DateOnly>(type: "date", nullable: false),
                gs1_identifier = table.Column<string>(type: "text", nullable: false),
                gs1_raw = table.Column<string>(type: "text", nullable: false),
                medical_level = table.Column<int>(type: "integer", nullable: false),
                dispersal_status = table.Column<int>(type: "integer", nullable: false),
                blockchain_transaction_hash = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                blockchain_explorer_url = table.Column<string>(type: "text", nullable: true),
                blockchain_contract_address = table.Column<string>(type: "text", nullable: true),
                blockchain_submitted_at = table.Column<DateTimeOffset>(type: "timestamptz", nullable: true),
                blockchain_last_error = table.Column<string>(type: "text", nullable: true),
                generated_at = table.Column<DateTimeOffset>(type: "timestamptz", nullable: false),
                created_at = table.Column<DateTimeOffset>(type: "timestamptz", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_inventory_dispersal_record", x => x.identifier);
                // Deleting an inventory line keeps the dispersal record and clears its link.
                table.ForeignKey(
                    name: "FK_inventory_dispersal_record_clinic_inventory_line_inventory_~",
                    column: x => x.inventory_line_fk,
                    principalTable: "clinic_inventory_line",
                    principalColumn: "identifier",
                    onDelete: ReferentialAction.SetNull);
                // A source document cannot be deleted while dispersal records still point to it.
                table.ForeignKey(
                    name: "FK_inventory_dispersal_record_dl_2300_zone_c_source_dl2300_fk",
                    column: x => x.source_dl2300_fk,
                    principalTable: "dl_2300_zone_c",
                    principalColumn: "identifier",
                    onDelete: ReferentialAction.Restrict);
                // Deleting an organization deletes all of its dispersal records.
                table.ForeignKey(
                    name: "FK_inventory_dispersal_record_organization_organization_fk",
                    column: x => x.organization_fk,
                    principalTable: "organization",
                    principalColumn: "identifier",
                    onDelete: ReferentialAction.Cascade);
                // The pattern needs at least one character and only ASCII digits, so an empty
                // string or "0123-4" is rejected while "0123" passes. Leading zeros are kept
                // because the column is text.
                table.CheckConstraint("ck_dispersal_product_identifier_numeric", "product_identifier ~ '^[0-9]+$'");
            });

        // Serves filtering an organization's records by dispersal status.
        migrationBuilder.CreateIndex(
            name: "ix_dispersal_org_dispersal_status",
            table: "inventory_dispersal_record",
            columns: new[] { "organization_fk", "dispersal_status" });

        // Serves lookups by product and lot within an organization. Unlike the unique indexes
        // below, it allows duplicates and has no filter.
        migrationBuilder.CreateIndex(
            name: "ix_dispersal_org_product_lot",
            table: "inventory_dispersal_record",
            columns: new[] { "organization_fk", "product_identifier", "lot_number", "expiration_date" });

        // Rows with a null serial number are indexed as well.
        migrationBuilder.CreateIndex(
            name: "ix_dispersal_org_serial",
            table: "inventory_dispersal_record",
            columns: new[] { "organization_fk", "serial_number" });

        // The same raw GS1 string can be stored only once per organization, so recording the same
        // scanned code twice fails on insert. Other organizations may hold the same string.
        migrationBuilder.CreateIndex(
            name: "uq_dispersal_org_gs1_raw",
            table: "inventory_dispersal_record",
            columns: new[] { "organization_fk", "gs1_raw" },
            unique: true);

        // In PostgreSQL, NULLs never collide in a unique index, so a single index including
        // pharmacode would let rows without one repeat. This partial index lets each organization,
        // product, lot and expiry appear at most once among rows whose pharmacode is null.
        migrationBuilder.CreateIndex(
            name: "uq_dispersal_org_lot_pharmacode",
            table: "inventory_dispersal_record",
            columns: new[] { "organization_fk", "product_identifier", "lot_number", "expiration_date" },
            unique: true,
            filter: "pharmacode IS NULL");

        // Rows that have a pharmacode are unique per organization, product, lot, pharmacode and
        // expiry. Two rows may share a lot and expiry if their pharmacodes differ, for example
        // "A1" and "B2".
        migrationBuilder.CreateIndex(
            name: "uq_dispersal_org_lot_pharmacode_with_pharmacode",
            table: "inventory_dispersal_record",
            columns: new[] { "organization_fk", "product_identifier", "lot_number", "pharmacode", "expiration_date" },
            unique: true,
            filter: "pharmacode IS NOT NULL");

        migrationBuilder.CreateIndex(
            name: "IX_inventory_dispersal_record_inventory_line_fk",
            table: "inventory_dispersal_record",
            column: "inventory_line_fk");

        migrationBuilder.CreateIndex(
            name: "ix_dispersal_source_dl2300",
            table: "inventory_dispersal_record",
            column: "source_dl2300_fk");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The indexes and constraints are dropped with the table, and all stored records are lost.
        migrationBuilder.DropTable(
            name: "inventory_dispersal_record");
    }
}
