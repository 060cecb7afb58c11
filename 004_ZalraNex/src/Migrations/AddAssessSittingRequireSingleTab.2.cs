using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddAssessSittingRequireSingleTab : Migration
    {
    }
}
