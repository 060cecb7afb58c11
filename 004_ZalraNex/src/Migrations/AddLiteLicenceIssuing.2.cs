using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ZalraNex.Migrations;

[DbContext(typeof(ZalraNex.Database.AppDbContext))]
[Migration("20261104154747_AddLiteLicenceIssuing")]
public partial class AddLiteLicenceIssuing : Migration
{
}
