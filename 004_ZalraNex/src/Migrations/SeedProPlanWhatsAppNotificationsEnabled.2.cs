using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260926170526_SeedProPlanWhatsAppNotificationsEnabled")]
    public partial class SeedProPlanWhatsAppNotificationsEnabled : Migration
    {
    }
}
