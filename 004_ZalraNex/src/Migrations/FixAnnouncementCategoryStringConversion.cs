using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations;

public partial class FixAnnouncementCategoryStringConversion : Migration
{
}
