/*
 * Seeds three mobile money channel rows into the HubtelBankChannels table when the migration is
 * applied, and deletes them again when it is rolled back. Up inserts each row with a fixed Guid
 * key, and Down removes rows by those same keys, so the Ids in both methods must stay identical or
 * a rollback will leave rows behind.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260917120552_AddHubtelMobileMoneyChannels")]
    public partial class AddHubtelMobileMoneyChannels : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Values map to the columns array by position, so adding a column means adding a value
            // at the same index in every row. All three rows are active with Type "MobileMoney", a
            // CreatedAt at offset zero, and a null UpdatedAt.
            migrationBuilder.InsertData(
                table: "HubtelBankChannels",
                columns: new[] { "Id", "BankCode", "CreatedAt", "IsActive", "Name", "Type", "UpdatedAt" },
                columnTypes: new[] { "uuid", "character varying(20)", "timestamp with time zone", "boolean", "character varying(100)", "character varying(20)", "timestamp with time zone" },
                values: new object[,]
                {
                    { new Guid("d0000000-0000-0000-0000-000000000200"), "mtn-gh", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), TimeSpan.Zero), true, "MTN Mobile Money", "MobileMoney", null },
                    { new Guid("d0000000-0000-0000-0000-000000000201"), "vodafone-gh", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), TimeSpan.Zero), true, "Telecel Cash (Vodafone)", "MobileMoney", null },
                    { new Guid("d0000000-0000-0000-0000-000000000202"), "tigo-gh", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), TimeSpan.Zero), true, "AirtelTigo Money", "MobileMoney", null }
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes the first row inserted by Up, matched only by its Id.
            migrationBuilder.DeleteData(
                table: "HubtelBankChannels",
                keyColumn: "Id",
                keyColumnType: "uuid",
                keyValue: new Guid("d0000000-0000-0000-0000-000000000200"));

            // Removes the second seeded row by its Id.
            migrationBuilder.DeleteData(
                table: "HubtelBankChannels",
                keyColumn: "Id",
                keyColumnType: "uuid",
                keyValue: new Guid("d0000000-0000-0000-0000-000000000201"));

            // Removes the third seeded row by its Id.
            migrationBuilder.DeleteData(
                table: "HubtelBankChannels",
                keyColumn: "Id",
                keyColumnType: "uuid",
                keyValue: new Guid("d0000000-0000-0000-0000-000000000202"));
        }
    }
}
