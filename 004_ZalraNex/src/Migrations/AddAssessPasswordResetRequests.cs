using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261007210155_AddAssessPasswordResetRequests")]
public partial class AddAssessPasswordResetRequests : Migration {
    /// <summary>
    /// EF Core creates migrations by reflection, so this class needs a public parameterless
    /// constructor.
    /// </summary>
    public AddAssessPasswordResetRequests() {
    }
}
