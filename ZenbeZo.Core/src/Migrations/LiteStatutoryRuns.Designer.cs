using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenbeZo.Core.Data;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    [DbContext(typeof(LiteDbContext))]
    [Migration("20261105091522_LiteStatutoryRuns")]
    public partial class LiteStatutoryRuns : Migration
    {
    }
}
