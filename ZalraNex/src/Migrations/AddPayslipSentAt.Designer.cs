using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ZalraNex.Migrations
{
    [DbContext(typeof(ZalraNex.Database.AppDbContext))]
    [Migration("20260918002531_AddPayslipSentAt")]
    public partial class AddPayslipSentAt : Migration
    {
        public AddPayslipSentAt() { }
    }
}
