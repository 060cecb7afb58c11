using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20260924102158_MakeSchoolOnboardingPlanOptionalAddVerifiedAt")]
public partial class MakeSchoolOnboardingPlanOptionalAddVerifiedAt : Migration
{
}
