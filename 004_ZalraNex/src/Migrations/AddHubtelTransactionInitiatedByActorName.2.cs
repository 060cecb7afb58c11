using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20260921183705_AddHubtelTransactionInitiatedByActorName")]
public partial class AddHubtelTransactionInitiatedByActorName : Migration
{
}
