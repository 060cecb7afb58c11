using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenbeZo.Core.Data;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    public partial class LiteStatutoryRuns : Migration
    {
    }
}
