using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

namespace ZalraNex.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20260920122702_AddPracticeQuestions")]
public partial class AddPracticeQuestions : Migration
{
}
