/*
 * Adds tables for admission form payments and applications, a per-school inventory with variants,
 * stock adjustments, dispersals and orders, and timetable periods and slots. Down removes them
 * again. Up creates the ten tables in an order where each referenced table already exists, then
 * adds every index once all tables are in place. Down drops the same ten tables in reverse
 * dependency order, so no table goes while another table created here still points at it. Tables
 * that are only referenced, such as Schools, Students, ClassRooms, Terms and SchoolUsers, must
 * already exist when Up runs. Ids are Guids stored as TEXT, and most timestamps and money amounts
 * are long values in INTEGER columns.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    /// <inheritdoc />
    public partial class LiteStoresAndTime : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Created first because AdmissionApplications later holds an optional key to it.
            // AmountPaid is a whole long value, so no fractional amount is stored. Status is text
            // of up to 20 characters, while Provider is an integer. PaidAt, ConsumedAt and
            // UpdatedAt are nullable, so a row can exist before any of them is set.
            migrationBuilder.CreateTable(
                name: "AdmissionFormPayments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ReferenceNo = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    PayerEmail = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    PayerPhone = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    AmountPaid = table.Column<long>(type: "INTEGER", nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Provider = table.Column<int>(type: "INTEGER", nullable: false),
                    PaidAt = table.Column<long>(type: "INTEGER", nullable: true),
                    ConsumedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdmissionFormPayments", x => x.Id);
                    // Cascade means deleting a Schools row also deletes every payment row that
                    // carries its SchoolId.
                    table.ForeignKey(
                        name: "FK_AdmissionFormPayments_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Must exist before InventoryItems, whose required CategoryId points here. Each
            // category belongs to exactly one school through the non-null SchoolId column.
            migrationBuilder.CreateTable(
                name: "InventoryCategories",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventoryCategories", x => x.Id);
                    // Deleting a school deletes its categories.
                    table.ForeignKey(
                        name: "FK_InventoryCategories_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each item needs both a school and a category; both key columns are non-null.
            // UnitOfMeasure is required text of up to 30 characters, and IsActive is a bool stored
            // as an INTEGER column. Stock counts and prices are not kept here but on
            // InventoryItemVariants.
            migrationBuilder.CreateTable(
                name: "InventoryItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    CategoryId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 150, nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    UnitOfMeasure = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventoryItems", x => x.Id);
                    // Restrict blocks deleting a category while any item still references it, so
                    // the items must be moved or deleted first.
                    table.ForeignKey(
                        name: "FK_InventoryItems_InventoryCategories_CategoryId",
                        column: x => x.CategoryId,
                        principalTable: "InventoryCategories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a school cascades to its items, separately from the category link
                    // above.
                    table.ForeignKey(
                        name: "FK_InventoryItems_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each period belongs to a TimetablePeriodGroups row, which must already exist.
            // StartTime and EndTime are TimeOnly values stored as TEXT. When an insert leaves a
            // column out, Order takes the default 0 and IsTeachingPeriod the default true.
            migrationBuilder.CreateTable(
                name: "TimetablePeriods",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TimetablePeriodGroupId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    StartTime = table.Column<TimeOnly>(type: "TEXT", nullable: false),
                    EndTime = table.Column<TimeOnly>(type: "TEXT", nullable: false),
                    Order = table.Column<int>(type: "INTEGER", nullable: false, defaultValue: 0),
                    IsTeachingPeriod = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TimetablePeriods", x => x.Id);
                    // Deleting a school deletes its periods.
                    table.ForeignKey(
                        name: "FK_TimetablePeriods_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a period group cascades to its periods. If any TimetableSlots row
                    // still uses one of those periods, the Restrict key on TimetableSlots makes
                    // the whole delete fail.
                    table.ForeignKey(
                        name: "FK_TimetablePeriods_TimetablePeriodGroups_TimetablePeriodGroupId",
                        column: x => x.TimetablePeriodGroupId,
                        principalTable: "TimetablePeriodGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds the stock count and prices for one variant of an item. It has no SchoolId
            // column of its own, so a variant's school is reached only through ItemId and
            // InventoryItems. UnitCostMinor, SalePriceMinor and ReorderThreshold are nullable,
            // while QuantityOnHand, IsListedForSale and IsActive are required.
            migrationBuilder.CreateTable(
                name: "InventoryItemVariants",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ItemId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Label = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Sku = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Size = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Color = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    QuantityOnHand = table.Column<int>(type: "INTEGER", nullable: false),
                    ReorderThreshold = table.Column<int>(type: "INTEGER", nullable: true),
                    UnitCostMinor = table.Column<long>(type: "INTEGER", nullable: true),
                    SalePriceMinor = table.Column<long>(type: "INTEGER", nullable: true),
                    IsListedForSale = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventoryItemVariants", x => x.Id);
                    // The database rejects any insert or update that leaves QuantityOnHand below
                    // zero. For example, with 3 on hand, an update that subtracts 5 would store
                    // -2, so it raises an error instead of saving. The column name is quoted
                    // inside the SQL expression.
                    table.CheckConstraint("CK_InventoryItemVariants_QuantityNotNegative", "\"QuantityOnHand\" >= 0");
                    // Deleting an item deletes its variants, and through their own cascades their
                    // stock adjustments and dispersal records. InventoryOrders uses Restrict on
                    // VariantId, so deleting an item fails while any of its variants has an order.
                    table.ForeignKey(
                        name: "FK_InventoryItemVariants_InventoryItems_ItemId",
                        column: x => x.ItemId,
                        principalTable: "InventoryItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created after AdmissionFormPayments because of the optional AdmissionFormPaymentId
            // key. Most text columns here have no maxLength; only Status is limited to 20
            // characters. DateOfBirth is a DateTime stored as TEXT, while ReviewedAt, CreatedAt
            // and UpdatedAt are long values. ConvertedStudentId has no foreign key or index, so
            // the database does not check that it names an existing student.
            migrationBuilder.CreateTable(
                name: "AdmissionApplications",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ReferenceNumber = table.Column<string>(type: "TEXT", nullable: false),
                    FirstName = table.Column<string>(type: "TEXT", nullable: false),
                    LastName = table.Column<string>(type: "TEXT", nullable: false),
                    DateOfBirth = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Gender = table.Column<string>(type: "TEXT", nullable: false),
                    DesiredClassRoomId = table.Column<Guid>(type: "TEXT", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ParentName = table.Column<string>(type: "TEXT", nullable: false),
                    ParentPhone = table.Column<string>(type: "TEXT", nullable: false),
                    ParentEmail = table.Column<string>(type: "TEXT", nullable: true),
                    ParentRelationship = table.Column<string>(type: "TEXT", nullable: false),
                    Address = table.Column<string>(type: "TEXT", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    Religion = table.Column<string>(type: "TEXT", nullable: true),
                    PreviousSchool = table.Column<string>(type: "TEXT", nullable: true),
                    BloodGroup = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    AdminNotes = table.Column<string>(type: "TEXT", nullable: true),
                    ReviewedByActor = table.Column<string>(type: "TEXT", nullable: true),
                    ReviewedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    AdmissionFormPaymentId = table.Column<Guid>(type: "TEXT", nullable: true),
                    ConvertedStudentId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdmissionApplications", x => x.Id);
                    // Deleting an academic year deletes every application filed against it.
                    table.ForeignKey(
                        name: "FK_AdmissionApplications_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull keeps the application when its payment row is deleted and only
                    // clears AdmissionFormPaymentId. The column is nullable so that this can
                    // happen.
                    table.ForeignKey(
                        name: "FK_AdmissionApplications_AdmissionFormPayments_AdmissionFormPaymentId",
                        column: x => x.AdmissionFormPaymentId,
                        principalTable: "AdmissionFormPayments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a classroom deletes the applications that named it as
                    // DesiredClassRoomId.
                    table.ForeignKey(
                        name: "FK_AdmissionApplications_ClassRooms_DesiredClassRoomId",
                        column: x => x.DesiredClassRoomId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a school deletes its applications. Any dispersal records that named
                    // those applications as recipient keep their row, with RecipientApplicationId
                    // cleared.
                    table.ForeignKey(
                        name: "FK_AdmissionApplications_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each row records a QuantityDelta and an integer Reason for one variant.
            // QuantityDelta has no check constraint, so it can be negative, zero or positive. This
            // table does not change QuantityOnHand on the variant; that column is a separate
            // value. OccurredAt is a required long column, alongside CreatedAt.
            migrationBuilder.CreateTable(
                name: "InventoryStockAdjustments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    VariantId = table.Column<Guid>(type: "TEXT", nullable: false),
                    QuantityDelta = table.Column<int>(type: "INTEGER", nullable: false),
                    Reason = table.Column<int>(type: "INTEGER", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    OccurredAt = table.Column<long>(type: "INTEGER", nullable: false),
                    PerformedByUserId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventoryStockAdjustments", x => x.Id);
                    // Deleting a variant deletes its adjustment rows.
                    table.ForeignKey(
                        name: "FK_InventoryStockAdjustments_InventoryItemVariants_VariantId",
                        column: x => x.VariantId,
                        principalTable: "InventoryItemVariants",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull keeps the adjustment when its school user is deleted and only clears
                    // PerformedByUserId. That is why this column is nullable.
                    table.ForeignKey(
                        name: "FK_InventoryStockAdjustments_SchoolUsers_PerformedByUserId",
                        column: x => x.PerformedByUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a school deletes its adjustments directly through SchoolId, apart
                    // from the variant path.
                    table.ForeignKey(
                        name: "FK_InventoryStockAdjustments_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each row places one class subject in one classroom, on one DayOfWeek and in one
            // period, within a term. DayOfWeek is stored as an INTEGER. RoomLabel is optional free
            // text of up to 100 characters. All five key columns are required.
            migrationBuilder.CreateTable(
                name: "TimetableSlots",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TermId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "TEXT", nullable: false),
                    DayOfWeek = table.Column<int>(type: "INTEGER", nullable: false),
                    TimetablePeriodId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ClassSubjectId = table.Column<Guid>(type: "TEXT", nullable: false),
                    RoomLabel = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TimetableSlots", x => x.Id);
                    // The ClassRoomId, ClassSubjectId, SchoolId and TermId keys cascade, so
                    // deleting any of those parent rows removes the slots that reference it.
                    table.ForeignKey(
                        name: "FK_TimetableSlots_ClassRooms_ClassRoomId",
                        column: x => x.ClassRoomId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TimetableSlots_ClassSubjects_ClassSubjectId",
                        column: x => x.ClassSubjectId,
                        principalTable: "ClassSubjects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TimetableSlots_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TimetableSlots_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict on TimetablePeriodId stops a period from being deleted while any
                    // slot uses it. This differs from the four cascading keys above.
                    table.ForeignKey(
                        name: "FK_TimetableSlots_TimetablePeriods_TimetablePeriodId",
                        column: x => x.TimetablePeriodId,
                        principalTable: "TimetablePeriods",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Created after AdmissionApplications and InventoryItemVariants, because it references
            // both. RecipientType is an integer beside three nullable recipient columns, for a
            // student, a staff member or an application. The schema does not check which of these
            // is filled or that it matches RecipientType. UnitCostAtIssueMinor is kept on the row
            // itself, so later changes to the variant's UnitCostMinor do not alter it. BatchId has
            // no foreign key.
            migrationBuilder.CreateTable(
                name: "InventoryDispersalRecords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    VariantId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Quantity = table.Column<int>(type: "INTEGER", nullable: false),
                    RecipientType = table.Column<int>(type: "INTEGER", nullable: false),
                    RecipientStudentId = table.Column<Guid>(type: "TEXT", nullable: true),
                    RecipientStaffId = table.Column<Guid>(type: "TEXT", nullable: true),
                    RecipientApplicationId = table.Column<Guid>(type: "TEXT", nullable: true),
                    IssuedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    IssuedByUserId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Reference = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Notes = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    UnitCostAtIssueMinor = table.Column<long>(type: "INTEGER", nullable: true),
                    BatchId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventoryDispersalRecords", x => x.Id);
                    // Each of the three recipient keys uses SetNull. Deleting a student, staff
                    // member or application keeps the dispersal record and clears only the
                    // matching recipient column, while RecipientType keeps its old value.
                    table.ForeignKey(
                        name: "FK_InventoryDispersalRecords_AdmissionApplications_RecipientApplicationId",
                        column: x => x.RecipientApplicationId,
                        principalTable: "AdmissionApplications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a variant deletes its dispersal records.
                    table.ForeignKey(
                        name: "FK_InventoryDispersalRecords_InventoryItemVariants_VariantId",
                        column: x => x.VariantId,
                        principalTable: "InventoryItemVariants",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull keeps the record when the issuing school user is deleted and clears
                    // IssuedByUserId.
                    table.ForeignKey(
                        name: "FK_InventoryDispersalRecords_SchoolUsers_IssuedByUserId",
                        column: x => x.IssuedByUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_InventoryDispersalRecords_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_InventoryDispersalRecords_Staff_RecipientStaffId",
                        column: x => x.RecipientStaffId,
                        principalTable: "Staff",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_InventoryDispersalRecords_Students_RecipientStudentId",
                        column: x => x.RecipientStudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Links each order to a required student, parent and variant. UnitPriceMinorAtPurchase
            // and TotalMinor are both stored columns; nothing in the schema computes TotalMinor
            // from Quantity and the unit price. ExpiresAt is required, while PaidAt, FulfilledAt
            // and FulfilledByUserId are nullable. DispersalRecordId has no foreign key, so the
            // database does not check that it names a dispersal record.
            migrationBuilder.CreateTable(
                name: "InventoryOrders",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StudentId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ParentId = table.Column<Guid>(type: "TEXT", nullable: false),
                    VariantId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Quantity = table.Column<int>(type: "INTEGER", nullable: false),
                    UnitPriceMinorAtPurchase = table.Column<long>(type: "INTEGER", nullable: false),
                    TotalMinor = table.Column<long>(type: "INTEGER", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    ReferenceNo = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    Provider = table.Column<int>(type: "INTEGER", nullable: false),
                    PaidAt = table.Column<long>(type: "INTEGER", nullable: true),
                    ExpiresAt = table.Column<long>(type: "INTEGER", nullable: false),
                    FulfilledAt = table.Column<long>(type: "INTEGER", nullable: true),
                    FulfilledByUserId = table.Column<Guid>(type: "TEXT", nullable: true),
                    DispersalRecordId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventoryOrders", x => x.Id);
                    // Restrict on the variant, parent and student keys means none of those rows
                    // can be deleted while an order references it.
                    table.ForeignKey(
                        name: "FK_InventoryOrders_InventoryItemVariants_VariantId",
                        column: x => x.VariantId,
                        principalTable: "InventoryItemVariants",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_InventoryOrders_Parents_ParentId",
                        column: x => x.ParentId,
                        principalTable: "Parents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // SetNull keeps the order when the fulfilling school user is deleted and
                    // clears FulfilledByUserId.
                    table.ForeignKey(
                        name: "FK_InventoryOrders_SchoolUsers_FulfilledByUserId",
                        column: x => x.FulfilledByUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a school deletes its orders through SchoolId.
                    table.ForeignKey(
                        name: "FK_InventoryOrders_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_InventoryOrders_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Indexes are created only after all ten tables exist. The single-column indexes on
            // foreign key columns serve lookups by those keys and the checks the database runs on
            // child rows when a parent row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_AdmissionApplications_AcademicYearId",
                table: "AdmissionApplications",
                column: "AcademicYearId");

            // Unique, so each payment can be linked to at most one application. A second
            // application carrying the same AdmissionFormPaymentId fails to insert.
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

            // Unique across the whole table, not per school, so two schools cannot both use the
            // same payment ReferenceNo. This differs from InventoryOrders, where uniqueness is
            // scoped by SchoolId.
            migrationBuilder.CreateIndex(
                name: "IX_AdmissionFormPayments_ReferenceNo",
                table: "AdmissionFormPayments",
                column: "ReferenceNo",
                unique: true);

            // SchoolId leads, so queries for one school's payments filtered or sorted by CreatedAt
            // can use this index.
            migrationBuilder.CreateIndex(
                name: "IX_AdmissionFormPayments_SchoolId_CreatedAt",
                table: "AdmissionFormPayments",
                columns: new[] { "SchoolId", "CreatedAt" });

            // Unique per school. Two schools may each have a category with the same Name, but a
            // second category with that Name in the same school fails to insert.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryCategories_SchoolId_Name",
                table: "InventoryCategories",
                columns: new[] { "SchoolId", "Name" },
                unique: true);

            // Lets dispersal rows that share a BatchId be found together, since BatchId has no
            // foreign key to index it otherwise.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_BatchId",
                table: "InventoryDispersalRecords",
                column: "BatchId");

            // Supports reading dispersals by issue time.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_IssuedAt",
                table: "InventoryDispersalRecords",
                column: "IssuedAt");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_IssuedByUserId",
                table: "InventoryDispersalRecords",
                column: "IssuedByUserId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_RecipientApplicationId",
                table: "InventoryDispersalRecords",
                column: "RecipientApplicationId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_RecipientStaffId",
                table: "InventoryDispersalRecords",
                column: "RecipientStaffId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_RecipientStudentId",
                table: "InventoryDispersalRecords",
                column: "RecipientStudentId");

            // SchoolId leads, then VariantId, serving queries for one school's dispersals of a
            // variant. A composite index is only usable from its leading column, so the separate
            // VariantId index below covers lookups by variant alone.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_SchoolId_VariantId",
                table: "InventoryDispersalRecords",
                columns: new[] { "SchoolId", "VariantId" });

            migrationBuilder.CreateIndex(
                name: "IX_InventoryDispersalRecords_VariantId",
                table: "InventoryDispersalRecords",
                column: "VariantId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryItems_CategoryId",
                table: "InventoryItems",
                column: "CategoryId");

            // Leads with SchoolId for listing one school's items in a category. The CategoryId
            // index above serves lookups by category alone.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryItems_SchoolId_CategoryId",
                table: "InventoryItems",
                columns: new[] { "SchoolId", "CategoryId" });

            // Supports finding the variants whose IsListedForSale flag is set or cleared.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryItemVariants_IsListedForSale",
                table: "InventoryItemVariants",
                column: "IsListedForSale");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryItemVariants_ItemId",
                table: "InventoryItemVariants",
                column: "ItemId");

            // Not unique, so two variants may share a Sku, and the column is nullable.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryItemVariants_Sku",
                table: "InventoryItemVariants",
                column: "Sku");

            // Supports queries that select orders by their ExpiresAt value.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_ExpiresAt",
                table: "InventoryOrders",
                column: "ExpiresAt");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_FulfilledByUserId",
                table: "InventoryOrders",
                column: "FulfilledByUserId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_ParentId",
                table: "InventoryOrders",
                column: "ParentId");

            // Unique per school. For example, the same ReferenceNo may appear once in school A and
            // once in school B, but a second order with that value in school A fails to insert.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_SchoolId_ReferenceNo",
                table: "InventoryOrders",
                columns: new[] { "SchoolId", "ReferenceNo" },
                unique: true);

            // Leads with SchoolId so that one school's orders in a given Status can be found.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_SchoolId_Status",
                table: "InventoryOrders",
                columns: new[] { "SchoolId", "Status" });

            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_StudentId",
                table: "InventoryOrders",
                column: "StudentId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryOrders_VariantId",
                table: "InventoryOrders",
                column: "VariantId");

            // Supports reading adjustments by OccurredAt.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryStockAdjustments_OccurredAt",
                table: "InventoryStockAdjustments",
                column: "OccurredAt");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryStockAdjustments_PerformedByUserId",
                table: "InventoryStockAdjustments",
                column: "PerformedByUserId");

            // Serves one school's adjustments for one variant. The VariantId-only index below
            // covers lookups by variant without a school.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryStockAdjustments_SchoolId_VariantId",
                table: "InventoryStockAdjustments",
                columns: new[] { "SchoolId", "VariantId" });

            migrationBuilder.CreateIndex(
                name: "IX_InventoryStockAdjustments_VariantId",
                table: "InventoryStockAdjustments",
                column: "VariantId");

            migrationBuilder.CreateIndex(
                name: "IX_TimetablePeriods_SchoolId",
                table: "TimetablePeriods",
                column: "SchoolId");

            // Not unique, so two periods in the same group can share an Order value. The index
            // serves reading one group's periods sorted by Order.
            migrationBuilder.CreateIndex(
                name: "IX_TimetablePeriods_TimetablePeriodGroupId_Order",
                table: "TimetablePeriods",
                columns: new[] { "TimetablePeriodGroupId", "Order" });

            migrationBuilder.CreateIndex(
                name: "IX_TimetableSlots_ClassRoomId",
                table: "TimetableSlots",
                column: "ClassRoomId");

            migrationBuilder.CreateIndex(
                name: "IX_TimetableSlots_ClassSubjectId",
                table: "TimetableSlots",
                column: "ClassSubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_TimetableSlots_SchoolId",
                table: "TimetableSlots",
                column: "SchoolId");

            // Unique over term, classroom, day and period, so a classroom holds at most one slot
            // per period per day in a term. For example, two rows with the same TermId,
            // ClassRoomId, DayOfWeek 1 and TimetablePeriodId make the second insert fail.
            migrationBuilder.CreateIndex(
                name: "IX_TimetableSlots_TermId_ClassRoomId_DayOfWeek_TimetablePeriodId",
                table: "TimetableSlots",
                columns: new[] { "TermId", "ClassRoomId", "DayOfWeek", "TimetablePeriodId" },
                unique: true);

            // Serves the Restrict check on TimetablePeriodId when a period is deleted, and lookups
            // of the slots that use a period.
            migrationBuilder.CreateIndex(
                name: "IX_TimetableSlots_TimetablePeriodId",
                table: "TimetableSlots",
                column: "TimetablePeriodId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops child tables before parents. InventoryDispersalRecords goes first because it
            // references both AdmissionApplications and InventoryItemVariants, which are dropped
            // later. Dropping a table also removes its indexes and foreign keys, so Down needs no
            // separate index drops.
            migrationBuilder.DropTable(
                name: "InventoryDispersalRecords");

            // Must go before InventoryItemVariants, which it references through VariantId.
            migrationBuilder.DropTable(
                name: "InventoryOrders");

            migrationBuilder.DropTable(
                name: "InventoryStockAdjustments");

            // Dropped before TimetablePeriods because of its TimetablePeriodId key.
            migrationBuilder.DropTable(
                name: "TimetableSlots");

            // Must go before AdmissionFormPayments, which it references. It also must follow
            // InventoryDispersalRecords, which referenced it.
            migrationBuilder.DropTable(
                name: "AdmissionApplications");

            // Dropped only after every table created here that references variants: dispersals,
            // orders and adjustments.
            migrationBuilder.DropTable(
                name: "InventoryItemVariants");

            migrationBuilder.DropTable(
                name: "TimetablePeriods");

            // Safe to drop at this point because AdmissionApplications, its only referencing table
            // here, is already gone.
            migrationBuilder.DropTable(
                name: "AdmissionFormPayments");

            // Dropped before InventoryCategories because of its CategoryId key, and after
            // InventoryItemVariants, which referenced it.
            migrationBuilder.DropTable(
                name: "InventoryItems");

            // Dropped last because InventoryItems referenced it. Referenced tables outside this
            // set, such as Schools, are left in place.
            migrationBuilder.DropTable(
                name: "InventoryCategories");
        }
    }
}
