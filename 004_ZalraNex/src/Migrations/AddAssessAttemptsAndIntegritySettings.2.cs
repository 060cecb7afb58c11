using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ZalraNex.Database.AppDbContext))]
    [Migration("20261007215731_AddAssessAttemptsAndIntegritySettings")]
    public partial class AddAssessAttemptsAndIntegritySettings : Migration
    {
    }
}
