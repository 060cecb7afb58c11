#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260918190751_SeedInventoryManagementEnabledPlans")]
    public partial class SeedInventoryManagementEnabledPlans : Migration
    {
        /// <summary>
        /// The id is spliced into raw SQL text, so it must stay a literal, never user input; it has
        /// to match the default plan's stored id or both updates change zero rows without error.
        /// </summary>
        private const string DefaultPlanId = "00000000-0000-0000-0000-d777d77477d1";

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(
                $"UPDATE plans SET \"InventoryManagementEnabled\" = TRUE WHERE id = '{DefaultPlanId}';");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back sets FALSE rather than restoring the prior value.
            migrationBuilder.Sql(
                $"UPDATE plans SET \"InventoryManagementEnabled\" = FALSE WHERE id = '{DefaultPlanId}';");
        }
    }
}
