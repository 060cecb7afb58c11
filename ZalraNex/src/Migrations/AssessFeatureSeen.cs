using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261009225537_AssessFeatureSeen")]
    public partial class AssessFeatureSeen : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Stores which feature keys each org user has seen. Every row has a non-null SeenAt,
            // so a row always carries the time it was seen.
            migrationBuilder.CreateTable(
                name: "AssessFeatureSeen",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    FeatureKey = table.Column<string>(type: "text", nullable: false),
                    SeenAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessFeatureSeen", x => x.Id);
                    // Cascade means deleting an AssessOrgUsers row also deletes that user's seen
                    // records.
                    table.ForeignKey(
                        name: "FK_AssessFeatureSeen_AssessOrgUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AssessOrgUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Unique on (UserId, FeatureKey), so a user has at most one row per key, and a second
            // insert of the same pair fails.
            migrationBuilder.CreateIndex(
                name: "IX_AssessFeatureSeen_UserId_FeatureKey",
                table: "AssessFeatureSeen",
                columns: new[] { "UserId", "FeatureKey" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its index and foreign key, and loses every seen
            // record.
            migrationBuilder.DropTable(
                name: "AssessFeatureSeen");
        }
    }
}
