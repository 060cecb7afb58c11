using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ZenbeZo.Core.Migrations
{
    [DbContext(typeof(ZenbeZo.Core.Data.LiteDbContext))]
    [Migration("20261104183641_LiteStoresAndTime")]
    public partial class LiteStoresAndTime : Migration
    {
    }
}
