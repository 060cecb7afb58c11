#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace ZalraNex.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ZalraNex.Database.AppDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20261006091151_RenameLearningManagementGateToAssess")]
    public partial class RenameLearningManagementGateToAssess : Migration
    {
        /// <summary>
        /// EF Core creates migrations through reflection, so this public parameterless constructor
        /// must stay and must not take arguments.
        /// </summary>
        public RenameLearningManagementGateToAssess()
        {
        }
    }
}
