#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;
using static BackfillNullsHelper;

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261010084346_BackfillAssessSittingCodeSettings")]
    public partial class BackfillAssessSittingCodeSettings : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
