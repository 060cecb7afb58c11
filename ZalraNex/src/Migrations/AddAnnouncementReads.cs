using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260927100000_AddAnnouncementReads")]
    public partial class AddAnnouncementReads : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "PushDevices",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    ParentId = table.Column<Guid>(type: "uuid", nullable: true),
                    PlatformAdminId = table.Column<Guid>(type: "uuid", nullable: true),
                    FcmToken = table.Column<string>(type: "text", nullable: false),
                    Platform = table.Column<int>(type: "integer", nullable: false),
                    DeviceLabel = table.Column<string>(type: "text", nullable: true),
                    LastSeenAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PushDevices", x => x.Id);
                    // Each CASE yields 1 when its owner column is set, and the sum must equal 1. A
                    // row with both ParentId and SchoolUserId set sums to 2, and a row with none
                    // sums to 0; both are rejected.
                    table.CheckConstraint("CK_PushDevices_ExactlyOneOwner", "(CASE WHEN \"SchoolUserId\" IS NOT NULL THEN 1 ELSE 0 END) + (CASE WHEN \"ParentId\" IS NOT NULL THEN 1 ELSE 0 END) + (CASE WHEN \"PlatformAdminId\" IS NOT NULL THEN 1 ELSE 0 END) = 1");
                    // All three owner foreign keys cascade, so deleting a parent, platform user or
                    // school user deletes that owner's devices.
                    table.ForeignKey(
                        name: "FK_PushDevices_Parents_ParentId",
                        column: x => x.ParentId,
                        principalTable: "Parents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_PushDevices_PlatformUsers_PlatformAdminId",
                        column: x => x.PlatformAdminId,
                        principalTable: "PlatformUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_PushDevices_SchoolUsers_SchoolUserId",
                        column: x => x.SchoolUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "AnnouncementReads",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ParentId = table.Column<Guid>(type: "uuid", nullable: false),
                    AnnouncementId = table.Column<Guid>(type: "uuid", nullable: false),
                    ReadAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AnnouncementReads", x => x.Id);
                    // Deleting an announcement or a parent deletes the matching read records.
                    table.ForeignKey(
                        name: "FK_AnnouncementReads_Announcements_AnnouncementId",
                        column: x => x.AnnouncementId,
                        principalTable: "Announcements",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AnnouncementReads_Parents_ParentId",
                        column: x => x.ParentId,
                        principalTable: "Parents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // AnnouncementId gets its own index because the composite unique index below leads
            // with ParentId and does not serve lookups by announcement alone.
            migrationBuilder.CreateIndex(
                name: "IX_AnnouncementReads_AnnouncementId",
                table: "AnnouncementReads",
                column: "AnnouncementId");

            // There is at most one read row per parent and announcement. Inserting a second row
            // for the same pair fails.
            migrationBuilder.CreateIndex(
                name: "IX_AnnouncementReads_ParentId_AnnouncementId",
                table: "AnnouncementReads",
                columns: new[] { "ParentId", "AnnouncementId" },
                unique: true);

            // The index is unique across all owners, so the same token cannot be stored twice,
            // even for a different owner.
            migrationBuilder.CreateIndex(
                name: "IX_PushDevices_FcmToken",
                table: "PushDevices",
                column: "FcmToken",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_PushDevices_ParentId",
                table: "PushDevices",
                column: "ParentId");

            migrationBuilder.CreateIndex(
                name: "IX_PushDevices_PlatformAdminId",
                table: "PushDevices",
                column: "PlatformAdminId");

            migrationBuilder.CreateIndex(
                name: "IX_PushDevices_SchoolUserId",
                table: "PushDevices",
                column: "SchoolUserId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Neither table references the other, so these two drops may run in either order.
            migrationBuilder.DropTable(
                name: "AnnouncementReads");

            migrationBuilder.DropTable(
                name: "PushDevices");
        }
    }
}
