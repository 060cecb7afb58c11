using ZalraNex.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;


#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261006095304_MoveAssessEnabledFromProToEnterprise")]
    public partial class MoveAssessEnabledFromProToEnterprise : Migration
    {
    }
}
