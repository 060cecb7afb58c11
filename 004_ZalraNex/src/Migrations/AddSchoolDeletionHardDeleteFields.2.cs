namespace ZalraNex.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

[DbContext(typeof(AppDbContext))]
[Migration("20260907193224_AddSchoolDeletionHardDeleteFields")]
public partial class AddSchoolDeletionHardDeleteFields : Migration;
