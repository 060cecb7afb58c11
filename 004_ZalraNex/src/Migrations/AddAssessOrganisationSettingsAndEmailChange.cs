#pragma warning disable CS8618
#pragma warning disable CS8619

using ZalraNex.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Types.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261007230548_AddAssessOrganisationSettingsAndEmailChange")]
    public partial class AddAssessOrganisationSettingsAndEmailChange : Migration
    {
    }
}
