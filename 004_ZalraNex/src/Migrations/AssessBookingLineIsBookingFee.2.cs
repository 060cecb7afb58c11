using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

/// <inheritdoc />
public partial class AssessBookingLineIsBookingFee : Migration {
	/// <summary>
	/// EF Core creates migrations by reflection, which needs this parameterless constructor.
	/// </summary>
	public AssessBookingLineIsBookingFee() { }

}
