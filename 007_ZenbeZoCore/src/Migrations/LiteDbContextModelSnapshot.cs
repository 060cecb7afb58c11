using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZenbeZo.Core.Data;

#nullable disable

namespace ZenbeZo.Core.Migrations;

internal partial class LiteDbContextModelSnapshot : ModelSnapshot
{
}
