using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261010090629_AssessRefundsAndPaymentTerms")]
    public partial class AssessRefundsAndPaymentTerms : Migration
    {
    }
}
