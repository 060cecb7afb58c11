using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260820113839_AddAlertTitle")]
    public partial class AddAlertTitle : Migration
    {
    }
}
