using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using ZalraNex.Database;

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20260924091314_AddOnboardingToursSeenToSchoolUser")]
public partial class AddOnboardingToursSeenToSchoolUser : Migration
{
}
