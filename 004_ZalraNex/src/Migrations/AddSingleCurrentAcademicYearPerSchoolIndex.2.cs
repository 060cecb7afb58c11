using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddSingleCurrentAcademicYearPerSchoolIndex : Migration
    {
        /// <summary>
        /// EF Core migration tooling creates migrations through a public parameterless constructor;
        /// this one adds no setup.
        /// </summary>
        public AddSingleCurrentAcademicYearPerSchoolIndex()
        {
        }
    }
}
