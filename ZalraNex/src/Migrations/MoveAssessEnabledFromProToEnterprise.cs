/*
 * Data-only migration that moves the AssessEnabled flag from the plan whose Code is 'Pro' to the
 * one whose Code is 'Enterprise' using raw SQL against the Plans table.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261006095304_MoveAssessEnabledFromProToEnterprise")]
    public partial class MoveAssessEnabledFromProToEnterprise : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows matched by neither Code stay unchanged, and a missing row updates nothing.
            migrationBuilder.Sql("UPDATE \"Plans\"\nSET \"AssessEnabled\" = FALSE\nWHERE \"Code\" = 'Pro';\n\nUPDATE \"Plans\"\nSET \"AssessEnabled\" = TRUE\nWHERE \"Code\" = 'Enterprise';");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only Pro is set back to TRUE, and Enterprise keeps its TRUE value.
            migrationBuilder.Sql("UPDATE \"Plans\"\nSET \"AssessEnabled\" = TRUE\nWHERE \"Code\" = 'Pro';");
        }
    }
}
