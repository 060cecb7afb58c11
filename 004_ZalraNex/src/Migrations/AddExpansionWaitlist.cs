#nullable disable

namespace ZalraNex.Migrations;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

public partial class AddExpansionWaitlist : Migration
{
}
