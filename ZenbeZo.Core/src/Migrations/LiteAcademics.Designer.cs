using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Metadata;
using ZenbeZo.Core.Data;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    [DbContext(typeof(LiteDbContext))]
    [Migration("20261104180337_LiteAcademics")]
    public partial class LiteAcademics : Migration
    {
    }
}
