using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261007142517_AddAssessOrganizationsAndAuth")]
    public partial class AddAssessOrganizationsAndAuth : Migration
    {
    }
}
