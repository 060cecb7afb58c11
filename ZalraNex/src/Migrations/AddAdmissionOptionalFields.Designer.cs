using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260907162148_AddAdmissionOptionalFields")]
    public partial class AddAdmissionOptionalFields : Migration
    {
    }
}
