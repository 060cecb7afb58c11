using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ZalraNex.Database.AppDbContext))]
    [Migration("20260917222605_AddExpenses")]
    public partial class AddExpenses : Migration
    {
    }
}
