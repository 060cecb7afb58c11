using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261011152107_ReserveMarketingSlugs")]
    public partial class ReserveMarketingSlugs : Migration
    {
        /// <summary>
        /// EF Core creates migrations through a public parameterless constructor, so this must stay
        /// public and take no arguments.
        /// </summary>
        public ReserveMarketingSlugs() {}
    }
}
