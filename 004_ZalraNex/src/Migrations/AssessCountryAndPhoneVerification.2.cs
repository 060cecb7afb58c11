namespace ZalraNex.Migrations;

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;


[DbContext(typeof(AppDbContext))]
[Migration("20261010115006_AssessCountryAndPhoneVerification")]
public partial class AssessCountryAndPhoneVerification : Migration {
}
