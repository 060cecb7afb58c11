using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261019091411_AssessPlanExtraPricesAndInvoiceCurrency")]
    public partial class AssessPlanExtraPricesAndInvoiceCurrency : Migration
    {
    }
}
