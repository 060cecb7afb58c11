#pragma warning disable
namespace ZalraNex.Migrations
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using ZalraNex.Database;

    [DbContext(typeof(AppDbContext))]
    [Migration("20261007231306_AddAssessFormPublishing")]
    public partial class AddAssessFormPublishing : Migration
    {
    }
}
#pragma warning restore
