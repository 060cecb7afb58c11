using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations;

/// <inheritdoc />
[DbContext(typeof(ZalraNex.Database.AppDbContext))]
[Migration("20261023091021_AssessPaperHeaderImage")]
public partial class AssessPaperHeaderImage : Migration
{
}
