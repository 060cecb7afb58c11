#pragma warning disable 219, 612, 618
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenbeZo.Core.Data;

namespace ZenbeZo.Core.Migrations
{
    [DbContext(typeof(LiteDbContext))]
    [Migration("20261104181237_LiteReportCardJobs")]
    public partial class LiteReportCardJobs : Migration
    {
    }
}
