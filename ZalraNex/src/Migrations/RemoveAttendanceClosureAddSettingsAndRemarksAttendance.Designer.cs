using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260813152822_RemoveAttendanceClosureAddSettingsAndRemarksAttendance")]
    public partial class RemoveAttendanceClosureAddSettingsAndRemarksAttendance : Migration
    {
    }
}
