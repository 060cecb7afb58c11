/*
 * Applies an Entity Framework Core schema change on PostgreSQL. Up creates two school-owned
 * tables: one holds a requested new email or phone with a hashed code and an expiry, and the other
 * holds a hashed token with an expiry. It also adds a nullable 64-character PayloadHash column to
 * PayrollActionCodeRequests. Down drops both tables and the column, discarding any rows and hash
 * values they held.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260925190000_AddTransferSecondFactorAndAdminContactChange")]
    public partial class AddTransferSecondFactorAndAdminContactChange : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // NewEmail and NewPhone are both nullable, so the schema accepts a row with either,
            // both or neither, and only CodeHash must be present. RequestedByUserId has no foreign
            // key, so it is not checked against any user table.
            migrationBuilder.CreateTable(
                name: "PendingSchoolAdminContactChanges",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    RequestedByUserId = table.Column<Guid>(type: "uuid", nullable: false),
                    NewEmail = table.Column<string>(type: "text", nullable: true),
                    NewPhone = table.Column<string>(type: "text", nullable: true),
                    CodeHash = table.Column<string>(type: "text", nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PendingSchoolAdminContactChanges", x => x.Id);
                    // Cascade delete means removing a row from Schools also removes its pending
                    // change rows, and the Schools table must already exist when Up runs.
                    table.ForeignKey(
                        name: "FK_PendingSchoolAdminContactChanges_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Same shape as the table above without the contact columns: AuthorizedByUserId is
            // likewise unconstrained, and TokenHash and ExpiresAt are required.
            migrationBuilder.CreateTable(
                name: "SchoolAdminContactChangeAuthorizations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    AuthorizedByUserId = table.Column<Guid>(type: "uuid", nullable: false),
                    TokenHash = table.Column<string>(type: "text", nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolAdminContactChangeAuthorizations", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SchoolAdminContactChangeAuthorizations_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Nullable so existing PayrollActionCodeRequests rows need no value when the column is
            // added, and values longer than 64 characters are rejected by the varchar limit.
            migrationBuilder.AddColumn<string>(
                name: "PayloadHash",
                table: "PayrollActionCodeRequests",
                type: "character varying(64)",
                maxLength: 64,
                nullable: true);

            // Indexes SchoolId on each table once the tables exist, which also speeds the lookup a
            // cascade delete from Schools performs.
            migrationBuilder.CreateIndex(
                name: "IX_PendingSchoolAdminContactChanges_SchoolId",
                table: "PendingSchoolAdminContactChanges",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_SchoolAdminContactChangeAuthorizations_SchoolId",
                table: "SchoolAdminContactChangeAuthorizations",
                column: "SchoolId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table also removes its primary key, foreign key and index, so no separate
            // DropIndex calls are needed. The two tables do not reference each other, so their
            // drop order does not matter.
            migrationBuilder.DropTable(
                name: "PendingSchoolAdminContactChanges");

            migrationBuilder.DropTable(
                name: "SchoolAdminContactChangeAuthorizations");

            migrationBuilder.DropColumn(
                name: "PayloadHash",
                table: "PayrollActionCodeRequests");
        }
    }
}
