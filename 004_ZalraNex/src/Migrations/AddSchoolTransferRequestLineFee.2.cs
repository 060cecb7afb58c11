using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260927092449_AddSchoolTransferRequestLineFee")]
    public partial class AddSchoolTransferRequestLineFee : Migration
    {
    }
}
