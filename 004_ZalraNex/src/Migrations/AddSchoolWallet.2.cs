#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Modules.Transaction.Features.OnboardingJourney.Domain;
using ZalraNex.Database;

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260923192001_AddSchoolWallet")]
    public partial class AddSchoolWallet : Migration { }
}
