using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260920121746_MakeAiCompletionLogSchoolIdNullable")]
    public partial class MakeAiCompletionLogSchoolIdNullable : Migration
    {
    }
}
