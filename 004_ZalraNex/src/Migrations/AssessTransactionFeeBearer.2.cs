using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261010092810_AssessTransactionFeeBearer")]
    public partial class AssessTransactionFeeBearer : Migration
    {
    }
}
