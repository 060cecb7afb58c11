using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenbeZo.Core.Data;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    [DbContext(typeof(LiteDbContext))]
    [Migration("20261104200130_LiteSetupTemplates")]
    public partial class LiteSetupTemplates : Migration
    {
    }
}
