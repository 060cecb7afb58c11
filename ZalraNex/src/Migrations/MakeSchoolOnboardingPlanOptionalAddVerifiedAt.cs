using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20260924102158_MakeSchoolOnboardingPlanOptionalAddVerifiedAt")]
public partial class MakeSchoolOnboardingPlanOptionalAddVerifiedAt : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing requests need no backfill value.
        migrationBuilder.AddColumn<DateTimeOffset>(
            name: "VerifiedAt",
            table: "SchoolOnboardingRequests",
            type: "timestamp with time zone",
            nullable: true);

        // Requests can now exist without a plan.
        migrationBuilder.AlterColumn<Guid>(
            name: "PlanId",
            table: "SchoolOnboardingRequests",
            type: "uuid",
            nullable: true,
            oldClrType: typeof(Guid),
            oldType: "uuid");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Values stored in VerifiedAt are lost and are not restored if Up runs again.
        migrationBuilder.DropColumn(
            name: "VerifiedAt",
            table: "SchoolOnboardingRequests");

        // Fails if any request has a null PlanId. Those rows must be given a plan before rolling
        // back.
        migrationBuilder.AlterColumn<Guid>(
            name: "PlanId",
            table: "SchoolOnboardingRequests",
            type: "uuid",
            nullable: false,
            oldClrType: typeof(Guid),
            oldType: "uuid",
            oldNullable: true);
    }
}
