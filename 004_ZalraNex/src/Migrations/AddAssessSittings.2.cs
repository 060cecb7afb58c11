#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#pragma warning disable CA1861 // Avoid constant arrays as arguments

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261007213238_AddAssessSittings")]
    public partial class AddAssessSittings : Migration
    {
    }
}
