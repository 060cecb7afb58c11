/*
 * Adds admission support to the schema. Up creates the admission form payments table first, then
 * the applications table whose foreign key points at it. It then adds two fee columns to Schools,
 * builds the indexes, and finally calls DropBackfillDefaults on those two new columns. Down undoes
 * these steps, removing the dependent table before the one it references.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260811100000_AddAdmissions")]
    public partial class AddAdmissions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Payments are created before applications because the applications table declares a
            // foreign key to this table's primary key.
            migrationBuilder.CreateTable(
                name: "AdmissionFormPayments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    ReferenceNo = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    PayerEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    PayerPhone = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    AmountPaid = table.Column<long>(type: "bigint", nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    PaidAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ConsumedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Deleting a school cascades here, removing every payment row that belongs to
                    // it.
                    table.PrimaryKey("PK_AdmissionFormPayments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AdmissionFormPayments_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // All name, contact and address columns are unbounded text. Status is the only column
            // capped at 20 characters, the same cap as the payment status.
            migrationBuilder.CreateTable(
                name: "AdmissionApplications",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    ReferenceNumber = table.Column<string>(type: "text", nullable: false),
                    FirstName = table.Column<string>(type: "text", nullable: false),
                    LastName = table.Column<string>(type: "text", nullable: false),
                    DateOfBirth = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    Gender = table.Column<string>(type: "text", nullable: false),
                    DesiredClassRoomId = table.Column<Guid>(type: "uuid", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "uuid", nullable: false),
                    ParentName = table.Column<string>(type: "text", nullable: false),
                    ParentPhone = table.Column<string>(type: "text", nullable: false),
                    ParentEmail = table.Column<string>(type: "text", nullable: true),
                    ParentRelationship = table.Column<string>(type: "text", nullable: false),
                    Address = table.Column<string>(type: "text", nullable: false),
                    Notes = table.Column<string>(type: "text", nullable: true),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    AdminNotes = table.Column<string>(type: "text", nullable: true),
                    ReviewedByActor = table.Column<string>(type: "text", nullable: true),
                    ReviewedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    AdmissionFormPaymentId = table.Column<Guid>(type: "uuid", nullable: true),
                    ConvertedStudentId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdmissionApplications", x => x.Id);
                    // Cascade means deleting an academic year also deletes every application that
                    // targets it.
                    table.ForeignKey(
                        name: "FK_AdmissionApplications_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull keeps an application when its payment row is deleted and only clears
                    // AdmissionFormPaymentId, which is why that column is nullable. The constraint
                    // name ends in a tilde because it was shortened to fit the identifier length
                    // limit.
                    table.ForeignKey(
                        name: "FK_AdmissionApplications_AdmissionFormPayments_AdmissionFormPa~",
                        column: x => x.AdmissionFormPaymentId,
                        principalTable: "AdmissionFormPayments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a classroom cascades to the applications that chose it as the
                    // desired classroom.
                    table.ForeignKey(
                        name: "FK_AdmissionApplications_ClassRooms_DesiredClassRoomId",
                        column: x => x.DesiredClassRoomId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // With this rule and the one on payments, deleting a school removes its
                    // applications and payments both directly. It does not depend on the SetNull
                    // link between those two tables.
                    table.ForeignKey(
                        name: "FK_AdmissionApplications_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The default of 0 fills the new non-null column for school rows that already exist,
            // so adding it does not fail on a populated table.
            migrationBuilder.AddColumn<long>(
                name: "AdmissionFormFee",
                table: "Schools",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            // Existing schools get false here, for the same reason the fee column gets 0.
            migrationBuilder.AddColumn<bool>(
                name: "AdmissionFormFeePassToParent",
                table: "Schools",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.CreateIndex(
                name: "IX_AdmissionApplications_AcademicYearId",
                table: "AdmissionApplications",
                column: "AcademicYearId");

            // The unique index lets each payment back at most one application. PostgreSQL treats
            // NULLs as distinct in a unique index by default, so any number of applications can
            // have no payment. For example, two unpaid applications may both be null, but a second
            // application pointing at an already-linked payment id is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_AdmissionApplications_AdmissionFormPaymentId",
                table: "AdmissionApplications",
                column: "AdmissionFormPaymentId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AdmissionApplications_DesiredClassRoomId",
                table: "AdmissionApplications",
                column: "DesiredClassRoomId");

            migrationBuilder.CreateIndex(
                name: "IX_AdmissionApplications_SchoolId",
                table: "AdmissionApplications",
                column: "SchoolId");

            // ReferenceNo must be unique across all schools, not only within one school, so a
            // repeated reference is rejected when it is inserted.
            migrationBuilder.CreateIndex(
                name: "IX_AdmissionFormPayments_ReferenceNo",
                table: "AdmissionFormPayments",
                column: "ReferenceNo",
                unique: true);

            // SchoolId is the leading column of this composite index, so it also serves lookups by
            // school alone. That is why payments get no separate SchoolId index, unlike
            // applications.
            migrationBuilder.CreateIndex(
                name: "IX_AdmissionFormPayments_SchoolId_CreatedAt",
                table: "AdmissionFormPayments",
                columns: new[] { "SchoolId", "CreatedAt" });

            // This runs last, after both Schools columns exist. Its arguments are the table and
            // the two columns added above with backfill defaults.
            migrationBuilder.DropBackfillDefaults("Schools", "AdmissionFormFeePassToParent", "AdmissionFormFee");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Applications must be dropped first because their foreign key references
            // AdmissionFormPayments, so dropping the payments table first would fail.
            migrationBuilder.DropTable("AdmissionApplications");

            migrationBuilder.DropTable("AdmissionFormPayments");

            // These columns on Schools are independent of the two dropped tables, so the order of
            // these last two drops does not matter.
            migrationBuilder.DropColumn("AdmissionFormFee", "Schools");

            migrationBuilder.DropColumn("AdmissionFormFeePassToParent", "Schools");
        }
    }
}
