using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260917114206_AddHubtelBankChannels")]
    public partial class AddHubtelBankChannels : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The table has no SchoolId or other foreign key, so it is one global list shared by
            // every school, not a per-school setting.
            migrationBuilder.CreateTable(
                name: "HubtelBankChannels",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    BankCode = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Type = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only key. Name is neither unique nor indexed, so two channels may
                    // share a display name as long as their codes differ.
                    table.PrimaryKey("PK_HubtelBankChannels", x => x.Id);
                });

            // The unique index allows each BankCode only once across the whole table. Adding a
            // channel whose code already exists fails rather than creating a second row.
            migrationBuilder.CreateIndex(
                name: "IX_HubtelBankChannels_BankCode",
                table: "HubtelBankChannels",
                column: "BankCode",
                unique: true);

            // The seed rows use fixed Guids and a fixed CreatedAt with a zero offset rather than
            // the current time. This keeps every run of Up inserting identical data and lets later
            // migrations identify these rows by Id. All rows start with IsActive true, Type "Bank"
            // and a null UpdatedAt. The Id suffixes increase one by one, but the BankCode values
            // skip numbers, so no code can be derived from an Id. BankCode is stored as text, so
            // it compares and sorts as a string, not as a number. A duplicate code in this list
            // would make the insert fail on the unique index.
            migrationBuilder.InsertData(
                table: "HubtelBankChannels",
                columns: new[] { "Id", "BankCode", "CreatedAt", "IsActive", "Name", "Type", "UpdatedAt" },
                columnTypes: new[] { "uuid", "character varying(20)", "timestamp with time zone", "boolean", "character varying(100)", "character varying(20)", "timestamp with time zone" },
                values: new object[,]
                {
                    { new Guid("d0000000-0000-0000-0000-000000000100"), "300302", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Standard Chartered Bank", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000101"), "300303", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Absa Bank Ghana Limited", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000102"), "300304", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "GCB Bank Limited", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000103"), "300305", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "National Investment Bank", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000104"), "300306", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "ARB Apex Bank Limited", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000105"), "300307", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Agricultural Development Bank", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000106"), "300309", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Universal Merchant Bank", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000107"), "300310", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Republic Bank Limited", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000108"), "300311", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Zenith Bank Ghana Ltd", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000109"), "300312", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Ecobank Ghana Ltd", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000110"), "300313", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "CAL Bank Limited", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000111"), "300316", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "First Atlantic Bank", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000112"), "300317", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Prudential Bank Ltd", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000113"), "300318", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Stanbic Bank", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000114"), "300319", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "First Bank of Nigeria", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000115"), "300320", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Bank of Africa", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000116"), "300322", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Guaranty Trust Bank", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000117"), "300323", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Fidelity Bank Limited", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000118"), "300324", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Sahel-Sahara Bank (BSIC)", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000119"), "300325", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "United Bank of Africa", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000120"), "300329", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Access Bank Ltd", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000121"), "300331", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "Consolidated Bank Ghana", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000122"), "300334", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "First National Bank", "Bank", null },
                    { new Guid("d0000000-0000-0000-0000-000000000123"), "300362", new DateTimeOffset(new DateTime(2026, 9, 17, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "GHL Bank", "Bank", null }
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table removes the seeded channels along with any rows added later or
            // edits made to them. Running Up again restores only the seeded list.
            migrationBuilder.DropTable(
                name: "HubtelBankChannels");
        }
    }
}
