/*
 * An Entity Framework Core migration for PostgreSQL that adds two independent catalogue tables,
 * AssessPlans and AssessSeatPacks, with their lookup and uniqueness indexes. Up creates both
 * tables first and then their indexes, because each index needs its table to exist. Down drops the
 * two tables, and their indexes go with them. Neither table has a foreign key, so no creation or
 * drop order between them is required.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;
#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261006095600_AddAssessPlansAndSeatPacks")]
    public partial class AddAssessPlansAndSeatPacks : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Money columns use numeric(10,2): ten digits with two after the point, so the largest
            // stored amount is 99999999.99. Each flag column is required and each limit column is
            // nullable. The two JSON columns are plain text, so the database does not check that
            // they hold valid JSON.
            migrationBuilder.CreateTable(
                name: "AssessPlans",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    Name = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    Description = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    Kind = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    AmountMajor = table.Column<decimal>(type: "numeric(10,2)", precision: 10, scale: 2, nullable: true),
                    AnnualAmountMajor = table.Column<decimal>(type: "numeric(10,2)", precision: 10, scale: 2, nullable: true),
                    IncludedSeatsPerMonth = table.Column<int>(type: "integer", nullable: false),
                    OveragePerSeatMajor = table.Column<decimal>(type: "numeric(10,2)", precision: 10, scale: 2, nullable: true),
                    MaxCandidatesPerSitting = table.Column<int>(type: "integer", nullable: true),
                    MaxStaffUsers = table.Column<int>(type: "integer", nullable: true),
                    MaxPapers = table.Column<int>(type: "integer", nullable: true),
                    MaxSittings = table.Column<int>(type: "integer", nullable: true),
                    LogoEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    CustomColourEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    PrintedSlipsEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    ExcelExportEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    PaperScoreGridEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    AiMonthlyCredits = table.Column<int>(type: "integer", nullable: true),
                    AvailableFeaturesJson = table.Column<string>(type: "text", nullable: true),
                    NotAvailableFeaturesJson = table.Column<string>(type: "text", nullable: true),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    IsHighlighted = table.Column<bool>(type: "boolean", nullable: false),
                    BadgeText = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    IsPublic = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // The uuid key has no database default, so every insert must supply the Id
                    // value itself.
                    table.PrimaryKey("PK_AssessPlans", x => x.Id);
                });

            // Seats, PriceMajor and ValidityMonths are required, but no check constraint is
            // declared, so the database accepts zero or negative values.
            migrationBuilder.CreateTable(
                name: "AssessSeatPacks",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Seats = table.Column<int>(type: "integer", nullable: false),
                    PriceMajor = table.Column<decimal>(type: "numeric(10,2)", precision: 10, scale: 2, nullable: false),
                    ValidityMonths = table.Column<int>(type: "integer", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    IsHighlighted = table.Column<bool>(type: "boolean", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    IsPublic = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Like AssessPlans, this key has no database default, so each row arrives with
                    // its Id already set.
                    table.PrimaryKey("PK_AssessSeatPacks", x => x.Id);
                });

            // A plan code can appear only once. Under PostgreSQL's default deterministic collation
            // the comparison is case-sensitive, so codes differing only in letter case can both
            // exist.
            migrationBuilder.CreateIndex(
                name: "IX_AssessPlans_Code",
                table: "AssessPlans",
                column: "Code",
                unique: true);

            // The column order lets one index serve queries that filter on IsActive and IsPublic
            // and sort by SortOrder. A query that filters only on IsActive can also use it, but a
            // query filtering only on SortOrder cannot.
            migrationBuilder.CreateIndex(
                name: "IX_AssessPlans_IsActive_IsPublic_SortOrder",
                table: "AssessPlans",
                columns: new[] { "IsActive", "IsPublic", "SortOrder" });

            // This partial unique index covers only rows where Kind is 'Trial' and IsActive is
            // true, so at most one active trial plan can exist. For example, inserting a second
            // active Trial row fails, but once the first is set inactive a new one is accepted.
            // Other kinds are unrestricted. The identifiers are double-quoted because PostgreSQL
            // folds unquoted names to lower case, and these mixed-case columns would then not be
            // found.
            migrationBuilder.CreateIndex(
                name: "IX_AssessPlans_Kind",
                table: "AssessPlans",
                column: "Kind",
                unique: true,
                filter: "\"Kind\" = 'Trial' AND \"IsActive\"");

            // Plan names must be unique in the same case-sensitive way as codes.
            migrationBuilder.CreateIndex(
                name: "IX_AssessPlans_Name",
                table: "AssessPlans",
                column: "Name",
                unique: true);

            // This index has the same shape as the AssessPlans one, serving active, public
            // seat-pack listings in SortOrder order.
            migrationBuilder.CreateIndex(
                name: "IX_AssessSeatPacks_IsActive_IsPublic_SortOrder",
                table: "AssessSeatPacks",
                columns: new[] { "IsActive", "IsPublic", "SortOrder" });

            // No two seat packs may share a name, compared case-sensitively.
            migrationBuilder.CreateIndex(
                name: "IX_AssessSeatPacks_Name",
                table: "AssessSeatPacks",
                column: "Name",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its indexes, including the partial trial index, so
            // none are dropped separately.
            migrationBuilder.DropTable(
                name: "AssessPlans");

            // Neither table references the other, so this drop can follow or precede the previous
            // one.
            migrationBuilder.DropTable(
                name: "AssessSeatPacks");
        }
    }
}
