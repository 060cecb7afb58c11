#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddAssessPlansAndSeatPacks : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Down reverses this migration; it drops both tables and all their rows, so plan and
            // seat-pack data cannot be recovered.
            migrationBuilder.DropTable(
                name: "AssessPlans");

            migrationBuilder.DropTable(
                name: "AssessSeatPacks");
        }
    }
}
