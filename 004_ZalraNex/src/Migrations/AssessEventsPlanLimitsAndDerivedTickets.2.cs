#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261011104626_AssessEventsPlanLimitsAndDerivedTickets")]
    public partial class AssessEventsPlanLimitsAndDerivedTickets : Migration
    {
    }
}
