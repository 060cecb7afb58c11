using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenbeZo.Core.Data;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LiteDbContext))]
    [Migration("20261105124042_LiteTeacherAssignments")]
    public partial class LiteTeacherAssignments : Migration
    {
    }
}
