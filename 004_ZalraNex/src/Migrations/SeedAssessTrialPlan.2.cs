#pragma warning disable CA1814 // Prefer jagged arrays

namespace ZalraNex.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

[DbContext(typeof(AppDbContext))]
[Migration("20261006095730_SeedAssessTrialPlan")]
public partial class SeedAssessTrialPlan : Migration
{
}
