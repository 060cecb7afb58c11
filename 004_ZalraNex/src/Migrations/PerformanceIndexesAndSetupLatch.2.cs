#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260820204452_PerformanceIndexesAndSetupLatch")]
    public partial class PerformanceIndexesAndSetupLatch : Migration
    {
        /// <summary>
        /// EF Core creates migrations through reflection, so this public parameterless constructor
        /// must remain; it sets no state of its own.
        /// </summary>
        public PerformanceIndexesAndSetupLatch()
        {
        }
    }
}
