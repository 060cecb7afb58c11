using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260926170452_AddWhatsAppNotificationsFeatureGate")]
    public partial class AddWhatsAppNotificationsFeatureGate : Migration
    {
    }
}
