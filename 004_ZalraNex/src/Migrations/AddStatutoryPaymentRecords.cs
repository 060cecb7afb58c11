using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20260918003117_AddStatutoryPaymentRecords")]
public partial class AddStatutoryPaymentRecords : Migration
{
}
