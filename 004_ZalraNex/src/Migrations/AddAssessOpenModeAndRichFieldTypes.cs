#pragma warning disable CS8981
#nullable disable
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddAssessOpenModeAndRichFieldTypes : Migration
    {
    }
}
