using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260914141257_AddStatusPage")]
    public partial class AddStatusPage : Migration
    {
    }
}
