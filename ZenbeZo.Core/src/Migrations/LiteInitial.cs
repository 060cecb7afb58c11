/*
 * Builds the full schema for the Lite single-school database in one step. Up creates 26 tables in
 * an order where each table comes after every table its foreign keys point to, and only then adds
 * the indexes. Down drops the same 26 tables in an order where each table goes only after every
 * table that refers to it. Most tables hang off Schools through a required SchoolId, and each
 * foreign key picks its own delete rule: Cascade removes dependents, SetNull clears an optional
 * link, and Restrict refuses the delete while rows still refer. Uniqueness rules, such as one
 * current academic year per school or one bill per enrollment, template and term, live in the
 * indexes rather than in the table definitions.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    /// <summary>
    /// Initial EF migration for the Lite single-school database.
    /// </summary>
    public partial class LiteInitial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // LiteAuditEntries has no foreign keys, so it neither blocks nor follows a delete
            // anywhere else. ActorUserId is a nullable Guid with no link to SchoolUsers, and
            // ActorName is required text held on the row itself. An entry therefore keeps both
            // values after that user is gone. Sequence is made unique by an index further down.
            // PreviousHash and Hash are both required and capped at 64 characters.
            migrationBuilder.CreateTable(
                name: "LiteAuditEntries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Sequence = table.Column<long>(type: "INTEGER", nullable: false),
                    At = table.Column<long>(type: "INTEGER", nullable: false),
                    ActorUserId = table.Column<Guid>(type: "TEXT", nullable: true),
                    ActorName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Action = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false),
                    Detail = table.Column<string>(type: "TEXT", maxLength: 2000, nullable: true),
                    PreviousHash = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    Hash = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only key. The entry's position is held in Sequence, which gets its
                    // own unique index below, so lookups by position do not use this key.
                    table.PrimaryKey("PK_LiteAuditEntries", x => x.Id);
                });

            // LiteInstallations is standalone, with no foreign keys in or out. Id and
            // InstallationId are separate Guid columns, and no index makes InstallationId unique,
            // so the schema alone does not limit the table to one row. FirstRunAt and
            // HighWaterMark are required long integers, and AppVersion is required text of at most
            // 40 characters.
            migrationBuilder.CreateTable(
                name: "LiteInstallations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    InstallationId = table.Column<Guid>(type: "TEXT", nullable: false),
                    FirstRunAt = table.Column<long>(type: "INTEGER", nullable: false),
                    HighWaterMark = table.Column<long>(type: "INTEGER", nullable: false),
                    AppVersion = table.Column<string>(type: "TEXT", maxLength: 40, nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LiteInstallations", x => x.Id);
                });

            // Parents has no SchoolId column, so a parent row is not owned by any one school. Its
            // link to children runs only through ParentStudents. PhoneNumber is required, at most
            // 20 characters, and is later made unique across the whole table. Email is optional.
            // PasswordHash is nullable next to the IsPasswordEnabled flag, so a parent row can
            // exist with no password stored at all.
            migrationBuilder.CreateTable(
                name: "Parents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    PhoneNumber = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Email = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    Source = table.Column<int>(type: "INTEGER", nullable: false),
                    Actor = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    IsPasswordEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    PasswordHash = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Parents is a principal only for ParentStudents, which cascades from it.
                    // Deleting a parent therefore removes its child links but leaves the Students
                    // rows in place.
                    table.PrimaryKey("PK_Parents", x => x.Id);
                });

            // Plans holds limits as integer columns and features as boolean flags, stored as
            // INTEGER like every other bool here. AmountMajor is a decimal with precision 10 and
            // scale 2, stored as TEXT. That leaves eight digits before the point, so the largest
            // value it can hold is 99999999.99. The two feature JSON columns are nullable free
            // text with no length cap.
            migrationBuilder.CreateTable(
                name: "Plans",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Code = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    AmountMajor = table.Column<decimal>(type: "TEXT", precision: 10, scale: 2, nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    StudentCount = table.Column<int>(type: "INTEGER", nullable: false),
                    StaffCount = table.Column<int>(type: "INTEGER", nullable: false),
                    RecordYears = table.Column<int>(type: "INTEGER", nullable: false),
                    ParentPortalEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    CustomDomainEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    SmsCredit = table.Column<int>(type: "INTEGER", nullable: false),
                    FeeBillingEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    PayrollEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    ExpenseTrackingEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    InventoryManagementEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    AiDraftingEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    WhatsAppNotificationsEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    AssessEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    AvailableFeaturesJson = table.Column<string>(type: "jsonb", nullable: true),
                    NotAvailableFeaturesJson = table.Column<string>(type: "jsonb", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Code is unique through an index created later. Schools points here with
                    // SetNull, so removing a plan never removes a school.
                    table.PrimaryKey("PK_Plans", x => x.Id);
                });

            // SchoolGroups has no foreign keys of its own. OwnerName and OwnerEmail are required,
            // and OwnerPhone is optional. Schools refers to this table through a nullable
            // SchoolGroupId.
            migrationBuilder.CreateTable(
                name: "SchoolGroups",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    OwnerName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    OwnerEmail = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    OwnerPhone = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolGroups", x => x.Id);
                });

            // StoredFiles stands alone. Key is required text with no length cap, and FileName is
            // optional. ExpiresAt is nullable and indexed below. Under normal SQL comparison
            // rules, a row with a null expiry never matches a range condition on that column.
            migrationBuilder.CreateTable(
                name: "StoredFiles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Key = table.Column<string>(type: "TEXT", nullable: false),
                    FileName = table.Column<string>(type: "TEXT", nullable: true),
                    ExpiresAt = table.Column<long>(type: "INTEGER", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StoredFiles", x => x.Id);
                });

            // Schools is created only after Plans and SchoolGroups, because its two foreign keys
            // point there. Each *Override column is nullable, so a row can hold no value at all,
            // which is distinct from false or zero. AttendanceAbsentPushEnabled and
            // ShowPositionOnReportCard default to true and AttendanceAbsentSmsEnabled defaults to
            // false, so an insert that omits them gets those values. Slug is capped at 63
            // characters, Domain at 255 and the colour columns at 9.
            migrationBuilder.CreateTable(
                name: "Schools",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Slug = table.Column<string>(type: "TEXT", maxLength: 63, nullable: false),
                    Domain = table.Column<string>(type: "TEXT", maxLength: 255, nullable: true),
                    ParentDomain = table.Column<string>(type: "TEXT", nullable: true),
                    LogoUrl = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    Email = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    Phone = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    PaystackCustomerId = table.Column<string>(type: "TEXT", nullable: true),
                    PaystackCustomerCode = table.Column<string>(type: "TEXT", nullable: true),
                    Address = table.Column<string>(type: "TEXT", maxLength: 500, nullable: false),
                    Motto = table.Column<string>(type: "TEXT", maxLength: 255, nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    SchoolGroupId = table.Column<Guid>(type: "TEXT", nullable: true),
                    PlanId = table.Column<Guid>(type: "TEXT", nullable: true),
                    SubscriptionStatus = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    SubscriptionEndsAt = table.Column<long>(type: "INTEGER", nullable: true),
                    MaxActiveStudentsOverride = table.Column<int>(type: "INTEGER", nullable: true),
                    MaxStaffOverride = table.Column<int>(type: "INTEGER", nullable: true),
                    RecordRetentionYearsOverride = table.Column<int>(type: "INTEGER", nullable: true),
                    ManageSubscriptionManually = table.Column<bool>(type: "INTEGER", nullable: false),
                    FeeManagementEnabledOverride = table.Column<bool>(type: "INTEGER", nullable: true),
                    ParentPortalEnabledOverride = table.Column<bool>(type: "INTEGER", nullable: true),
                    CustomDomainEnabledOverride = table.Column<bool>(type: "INTEGER", nullable: true),
                    PayrollEnabledOverride = table.Column<bool>(type: "INTEGER", nullable: true),
                    ExpenseTrackingEnabledOverride = table.Column<bool>(type: "INTEGER", nullable: true),
                    InventoryManagementEnabledOverride = table.Column<bool>(type: "INTEGER", nullable: true),
                    AiDraftingEnabledOverride = table.Column<bool>(type: "INTEGER", nullable: true),
                    WhatsAppNotificationsEnabledOverride = table.Column<bool>(type: "INTEGER", nullable: true),
                    AssessEnabledOverride = table.Column<bool>(type: "INTEGER", nullable: true),
                    PrimaryColor = table.Column<string>(type: "TEXT", maxLength: 9, nullable: true),
                    SecondaryColor = table.Column<string>(type: "TEXT", maxLength: 9, nullable: true),
                    SchoolSMSBalance = table.Column<int>(type: "INTEGER", nullable: false),
                    CollectFees = table.Column<bool>(type: "INTEGER", nullable: false),
                    PaymentProvider = table.Column<int>(type: "INTEGER", nullable: false),
                    LastHubtelCommissionInvoicedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    SubscriptionPriceOverrideMajor = table.Column<decimal>(type: "TEXT", nullable: true),
                    PaystackPassFeesToParent = table.Column<bool>(type: "INTEGER", nullable: false),
                    AttendanceAbsentPushEnabled = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: true),
                    ShowPositionOnReportCard = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: true),
                    ClassReminderPushEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    NotificationEmail = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    NotificationPhone = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true),
                    AdminEmail = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    AdminPhone = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    AttendanceAbsentSmsEnabled = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: false),
                    ClassReminderSmsEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    SmsLowBalanceAlertThreshold = table.Column<int>(type: "INTEGER", nullable: true),
                    SmsLowBalanceAlertSent = table.Column<bool>(type: "INTEGER", nullable: false),
                    AdmissionFormFee = table.Column<long>(type: "INTEGER", nullable: false),
                    AdmissionFormFeePassToParent = table.Column<bool>(type: "INTEGER", nullable: false),
                    AdmissionOptionalFields = table.Column<string>(type: "TEXT", maxLength: 150, nullable: false),
                    IsDemo = table.Column<bool>(type: "INTEGER", nullable: false),
                    SelfRegistered = table.Column<bool>(type: "INTEGER", nullable: false),
                    SetupCompletedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Nearly every school-scoped table below points at this key. Its delete rule
                    // toward Schools decides whether a school delete cascades or is refused.
                    table.PrimaryKey("PK_Schools", x => x.Id);
                    // With SetNull, deleting a plan keeps every school that used it and clears
                    // PlanId. The nullable PlanId column allows this.
                    table.ForeignKey(
                        name: "FK_Schools_Plans_PlanId",
                        column: x => x.PlanId,
                        principalTable: "Plans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Like the plan link: deleting a school group leaves its schools in place and
                    // sets their SchoolGroupId to null.
                    table.ForeignKey(
                        name: "FK_Schools_SchoolGroups_SchoolGroupId",
                        column: x => x.SchoolGroupId,
                        principalTable: "SchoolGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // AcademicYears belongs to one school. StartYear and EndYear are plain integers, and
            // the table has no check relating them. IsCurrent is limited by a filtered unique
            // index below, so each school has at most one current year.
            migrationBuilder.CreateTable(
                name: "AcademicYears",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    StartYear = table.Column<int>(type: "INTEGER", nullable: false),
                    EndYear = table.Column<int>(type: "INTEGER", nullable: false),
                    IsCurrent = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AcademicYears", x => x.Id);
                    // Cascade: deleting a school removes its academic years. Terms, FeeTemplates,
                    // ClassSubjects and Enrollments also cascade from AcademicYears. The Restrict
                    // keys on StudentBills can still stop that chain.
                    table.ForeignKey(
                        name: "FK_AcademicYears_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // FeeCategories gives a school named fee headings. Name is at most 100 characters and
            // is unique per school through an index below. Description is optional.
            migrationBuilder.CreateTable(
                name: "FeeCategories",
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
                    table.PrimaryKey("PK_FeeCategories", x => x.Id);
                    // Cascade from Schools. FeeTemplates also cascade from FeeCategories. A
                    // category delete reaches its templates, but StudentBills restricts deletes of
                    // FeeTemplates, so a category whose templates have bills cannot be removed.
                    table.ForeignKey(
                        name: "FK_FeeCategories_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Staff belongs to one school. Email, Address and the two emergency contact fields are
            // required, with no length cap. Status and Gender are at most 20 characters.
            // ClassSubjects.TeacherId and SchoolUsers.StaffId both point here with SetNull, so a
            // staff delete clears those links rather than removing the rows.
            migrationBuilder.CreateTable(
                name: "Staff",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    EmployeeNumber = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    FirstName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    LastName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    ImageUrl = table.Column<string>(type: "TEXT", nullable: true),
                    Gender = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: false),
                    PhoneNumber = table.Column<string>(type: "TEXT", nullable: true),
                    WhatsAppNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Address = table.Column<string>(type: "TEXT", nullable: false),
                    EmergencyName = table.Column<string>(type: "TEXT", nullable: false),
                    EmergencyNumber = table.Column<string>(type: "TEXT", nullable: false),
                    IsTeacher = table.Column<bool>(type: "INTEGER", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    HighestQualification = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Staff", x => x.Id);
                    // Cascade: deleting a school removes its staff rows. Any SchoolUsers or
                    // ClassSubjects row that pointed at them has its staff reference set to null.
                    table.ForeignKey(
                        name: "FK_Staff_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Subjects holds per-school subject names, at most 100 characters and unique per
            // school through an index below. SubjectCode is optional. IsCore and IsActive are
            // required flags.
            migrationBuilder.CreateTable(
                name: "Subjects",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    SubjectName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    SubjectCode = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    IsCore = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Subjects", x => x.Id);
                    // Cascade from Schools. ClassSubjects also cascades from Subjects, so removing
                    // a subject also removes its class assignments.
                    table.ForeignKey(
                        name: "FK_Subjects_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // TimetablePeriodGroups carries only a required Name per school. ClassRooms may point
            // here through an optional key.
            migrationBuilder.CreateTable(
                name: "TimetablePeriodGroups",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TimetablePeriodGroups", x => x.Id);
                    // Cascade from Schools. ClassRooms pointing at a deleted group have their
                    // TimetablePeriodGroupId cleared rather than being removed.
                    table.ForeignKey(
                        name: "FK_TimetablePeriodGroups_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Terms is created after AcademicYears because it refers to both a year and a school.
            // Order is a required integer, and nothing here makes it unique within a year.
            // TotalSchoolDays is nullable, so a term can leave it unset.
            migrationBuilder.CreateTable(
                name: "Terms",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Order = table.Column<int>(type: "INTEGER", nullable: false),
                    TotalSchoolDays = table.Column<int>(type: "INTEGER", nullable: true),
                    UseRemarksForAttendance = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Terms", x => x.Id);
                    // Cascade: deleting an academic year removes its terms. FeeTemplates cascade
                    // from Terms in turn, but StudentBills restricts on TermId, so a term with
                    // bills blocks the chain.
                    table.ForeignKey(
                        name: "FK_Terms_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A second cascade path: a school delete reaches Terms both directly and
                    // through AcademicYears.
                    table.ForeignKey(
                        name: "FK_Terms_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SchoolUsers is created after Staff because of the optional StaffId. Permissions and
            // OnboardingToursSeen are required text with no length cap. Role and InvitationStatus
            // are at most 20 characters. PasswordHash is required here, unlike on Parents. Email
            // uniqueness is scoped to the school by an index below.
            migrationBuilder.CreateTable(
                name: "SchoolUsers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Email = table.Column<string>(type: "citext", maxLength: 256, nullable: false),
                    PasswordHash = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    PhoneNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Role = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    Permissions = table.Column<string>(type: "TEXT", nullable: false),
                    PermissionsUpdatedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    PasswordChangeRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    InvitationStatus = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    LastSeenActivityAt = table.Column<long>(type: "INTEGER", nullable: true),
                    OnboardingToursSeen = table.Column<string>(type: "TEXT", nullable: false),
                    StaffId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolUsers", x => x.Id);
                    // Restrict: a school cannot be deleted while any SchoolUsers row still points
                    // at it. Most other tables cascade from Schools, but these rows must be
                    // removed first.
                    table.ForeignKey(
                        name: "FK_SchoolUsers_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // SetNull: deleting a staff record keeps the user account and clears its
                    // StaffId. A filtered unique index below allows at most one user per staff
                    // member.
                    table.ForeignKey(
                        name: "FK_SchoolUsers_Staff_StaffId",
                        column: x => x.StaffId,
                        principalTable: "Staff",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // ClassRooms belongs to a school. It may optionally sit in a timetable period group.
            // ClassName is required text, and ClassCode is optional.
            migrationBuilder.CreateTable(
                name: "ClassRooms",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ClassName = table.Column<string>(type: "TEXT", nullable: false),
                    ClassCode = table.Column<string>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    TimetablePeriodGroupId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ClassRooms", x => x.Id);
                    // Cascade from Schools. Students restricts on ClassRooms, so a school with any
                    // student still placed in a class is stopped at this link as well.
                    table.ForeignKey(
                        name: "FK_ClassRooms_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull: removing a timetable period group leaves the class in place with no
                    // group.
                    table.ForeignKey(
                        name: "FK_ClassRooms_TimetablePeriodGroups_TimetablePeriodGroupId",
                        column: x => x.TimetablePeriodGroupId,
                        principalTable: "TimetablePeriodGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // FeeTemplates ties one required fee category, academic year, term and school to an
            // Amount. Amount is a long integer, kept separate from the decimal AmountMajor used on
            // Plans. FeeTemplateClasses lists which classes a template applies to.
            migrationBuilder.CreateTable(
                name: "FeeTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    FeeCategoryId = table.Column<Guid>(type: "TEXT", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TermId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Amount = table.Column<long>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FeeTemplates", x => x.Id);
                    // Cascade from AcademicYears. A year delete can remove templates directly, and
                    // also indirectly through its terms.
                    table.ForeignKey(
                        name: "FK_FeeTemplates_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_FeeTemplates_FeeCategories_FeeCategoryId",
                        column: x => x.FeeCategoryId,
                        principalTable: "FeeCategories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_FeeTemplates_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Terms. StudentBills restricts deletes of FeeTemplates, so this
                    // only succeeds for templates that no bill references.
                    table.ForeignKey(
                        name: "FK_FeeTemplates_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ActivityLogs keeps two optional user references, the actor and the audience, plus
            // required ActorName, Action and Summary text. A row keeps its readable actor even
            // when the user reference is cleared.
            migrationBuilder.CreateTable(
                name: "ActivityLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ActorUserId = table.Column<Guid>(type: "TEXT", nullable: true),
                    ActorName = table.Column<string>(type: "TEXT", nullable: false),
                    Action = table.Column<string>(type: "TEXT", nullable: false),
                    Summary = table.Column<string>(type: "TEXT", nullable: false),
                    AudienceUserId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ActivityLogs", x => x.Id);
                    // SetNull: when the acting user is deleted, the log row stays and ActorUserId
                    // becomes null. The name is still in ActorName.
                    table.ForeignKey(
                        name: "FK_ActivityLogs_SchoolUsers_ActorUserId",
                        column: x => x.ActorUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SetNull for the audience user as well, so no user delete ever removes an
                    // activity log row.
                    table.ForeignKey(
                        name: "FK_ActivityLogs_SchoolUsers_AudienceUserId",
                        column: x => x.AudienceUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Cascade: activity logs are removed together with their school.
                    table.ForeignKey(
                        name: "FK_ActivityLogs_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // LiteUsers adds sign-in details on top of a SchoolUsers row. Username and UsernameKey
            // are separate required columns of at most 40 characters, and only UsernameKey is made
            // unique. FailedAttempts is a required count, while LockedUntil and LastLoginAt are
            // nullable.
            migrationBuilder.CreateTable(
                name: "LiteUsers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolUserId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Username = table.Column<string>(type: "TEXT", maxLength: 40, nullable: false),
                    UsernameKey = table.Column<string>(type: "TEXT", maxLength: 40, nullable: false),
                    Template = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    FailedAttempts = table.Column<int>(type: "INTEGER", nullable: false),
                    LockedUntil = table.Column<long>(type: "INTEGER", nullable: true),
                    LastLoginAt = table.Column<long>(type: "INTEGER", nullable: true),
                    MustChangePassword = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LiteUsers", x => x.Id);
                    // Cascade: deleting the linked SchoolUsers row removes this login row. The
                    // unique index on SchoolUserId below limits each school user to at most one
                    // LiteUsers row.
                    table.ForeignKey(
                        name: "FK_LiteUsers_SchoolUsers_SchoolUserId",
                        column: x => x.SchoolUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ClassSubjects assigns a subject to a class for an academic year, with an optional
            // teacher and a required WeeklyFrequency. None of the indexes below is unique. The
            // same class, subject and year can therefore appear more than once.
            migrationBuilder.CreateTable(
                name: "ClassSubjects",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "TEXT", nullable: false),
                    SubjectId = table.Column<Guid>(type: "TEXT", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TeacherId = table.Column<Guid>(type: "TEXT", nullable: true),
                    WeeklyFrequency = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ClassSubjects", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ClassSubjects_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade: deleting a class removes its subject assignments. The same holds
                    // for the academic year, school and subject keys on this table.
                    table.ForeignKey(
                        name: "FK_ClassSubjects_ClassRooms_ClassRoomId",
                        column: x => x.ClassRoomId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_ClassSubjects_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull: removing a staff member leaves the assignment in place with no
                    // teacher.
                    table.ForeignKey(
                        name: "FK_ClassSubjects_Staff_TeacherId",
                        column: x => x.TeacherId,
                        principalTable: "Staff",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_ClassSubjects_Subjects_SubjectId",
                        column: x => x.SubjectId,
                        principalTable: "Subjects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Students requires a CurrentClassId, so every student row must point at an existing
            // class. DateOfBirth is a DateTime stored as TEXT, while CreatedAt, UpdatedAt and
            // ArchivedAt are long integers. IsArchived is a required flag, and ArchivedAt is
            // nullable. The emergency contact name, number and relationship are required text.
            migrationBuilder.CreateTable(
                name: "Students",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    CurrentClassId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    AdmissionNumber = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    FirstName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    LastName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    OtherNames = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    DateOfBirth = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ImageUrl = table.Column<string>(type: "TEXT", nullable: true),
                    Gender = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Religion = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    PreviousSchool = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    BloodGroup = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true),
                    MotherName = table.Column<string>(type: "TEXT", nullable: true),
                    MotherNumber = table.Column<string>(type: "TEXT", nullable: true),
                    FatherName = table.Column<string>(type: "TEXT", nullable: true),
                    FatherNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Address = table.Column<string>(type: "TEXT", nullable: false),
                    EmergencyName = table.Column<string>(type: "TEXT", nullable: false),
                    EmergencyNumber = table.Column<string>(type: "TEXT", nullable: false),
                    EmergencyRelationship = table.Column<string>(type: "TEXT", nullable: false),
                    EmergencyAddress = table.Column<string>(type: "TEXT", nullable: true),
                    WhatsAppNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    IsArchived = table.Column<bool>(type: "INTEGER", nullable: false),
                    ArchivedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Students", x => x.Id);
                    // Restrict: a class cannot be deleted while any student has it as
                    // CurrentClassId. Because the column is required, students must first be moved
                    // to another class. Other tables that point at ClassRooms cascade instead.
                    table.ForeignKey(
                        name: "FK_Students_ClassRooms_CurrentClassId",
                        column: x => x.CurrentClassId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade from Schools. Enrollments, StudentBills and FeePayments restrict on
                    // StudentId, so a student with any of those rows stops the school delete.
                    table.ForeignKey(
                        name: "FK_Students_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // FeeTemplateClasses joins a fee template to a class. It carries only single-column
            // indexes, none of them unique, so the same template and class pair can be stored
            // twice.
            migrationBuilder.CreateTable(
                name: "FeeTemplateClasses",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    FeeTemplateId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FeeTemplateClasses", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FeeTemplateClasses_ClassRooms_ClassRoomId",
                        column: x => x.ClassRoomId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade: deleting a fee template removes its class links. Deleting a class
                    // or a school does the same.
                    table.ForeignKey(
                        name: "FK_FeeTemplateClasses_FeeTemplates_FeeTemplateId",
                        column: x => x.FeeTemplateId,
                        principalTable: "FeeTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_FeeTemplateClasses_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Enrollments records a student in a class for an academic year. EnrollmentDate is a
            // DateOnly stored as TEXT, and Status is at most 20 characters. A unique index below
            // allows one enrollment per student per year.
            migrationBuilder.CreateTable(
                name: "Enrollments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StudentId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "TEXT", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "TEXT", nullable: false),
                    EnrollmentDate = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Enrollments", x => x.Id);
                    // Cascade from AcademicYears. StudentBills restricts on EnrollmentId, so a
                    // year whose enrollments have bills cannot be removed.
                    table.ForeignKey(
                        name: "FK_Enrollments_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Enrollments_ClassRooms_ClassRoomId",
                        column: x => x.ClassRoomId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict toward Schools: a school with any enrollment rows cannot be deleted
                    // until those rows are gone.
                    table.ForeignKey(
                        name: "FK_Enrollments_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict: a student cannot be deleted while any enrollment refers to it.
                    table.ForeignKey(
                        name: "FK_Enrollments_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // ParentStudents links a parent to a student, with an optional Relationship text. The
            // pair is unique through an index below.
            migrationBuilder.CreateTable(
                name: "ParentStudents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ParentId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StudentId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Relationship = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ParentStudents", x => x.Id);
                    // Cascade from both sides: deleting either the parent or the student removes
                    // the link row, and only that row.
                    table.ForeignKey(
                        name: "FK_ParentStudents_Parents_ParentId",
                        column: x => x.ParentId,
                        principalTable: "Parents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_ParentStudents_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // StudentBills holds one charge per enrollment, fee template and term. The amount
            // columns and ExclusionAmount are required long integers. FeeCategoryName and
            // ClassName are the bill's own text columns, with no foreign key, so renaming a
            // category or class does not touch them. BillNumber is at most 12 characters and
            // unique per school. The exclusion and cancellation timestamps and reasons are
            // nullable.
            migrationBuilder.CreateTable(
                name: "StudentBills",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    EnrollmentId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StudentId = table.Column<Guid>(type: "TEXT", nullable: false),
                    FeeTemplateId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TermId = table.Column<Guid>(type: "TEXT", nullable: false),
                    BillNumber = table.Column<string>(type: "TEXT", maxLength: 12, nullable: false),
                    FeeCategoryName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    ClassName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    OriginalAmount = table.Column<long>(type: "INTEGER", nullable: false),
                    AmountDue = table.Column<long>(type: "INTEGER", nullable: false),
                    AmountPaid = table.Column<long>(type: "INTEGER", nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    IsExcluded = table.Column<bool>(type: "INTEGER", nullable: false),
                    ExclusionAmount = table.Column<long>(type: "INTEGER", nullable: false),
                    ExclusionReason = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    ExcludedAt = table.Column<long>(type: "INTEGER", nullable: true),
                    CancellationReason = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    CancelledAt = table.Column<long>(type: "INTEGER", nullable: true),
                    xmin = table.Column<uint>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StudentBills", x => x.Id);
                    // Restrict: an enrollment with bills cannot be deleted. The FeeTemplate,
                    // Student and Term keys below use the same rule, so a bill pins each of those
                    // rows in place.
                    table.ForeignKey(
                        name: "FK_StudentBills_Enrollments_EnrollmentId",
                        column: x => x.EnrollmentId,
                        principalTable: "Enrollments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_StudentBills_FeeTemplates_FeeTemplateId",
                        column: x => x.FeeTemplateId,
                        principalTable: "FeeTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Only the school link cascades. A school delete still reaches the bills, but
                    // it is stopped by the Restrict keys on the bills' enrollments and students.
                    table.ForeignKey(
                        name: "FK_StudentBills_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_StudentBills_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict on the term as well: a term with bills cannot be deleted, either
                    // directly or through its academic year.
                    table.ForeignKey(
                        name: "FK_StudentBills_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // FeeAuditLogs records fee actions per school. Action is at most 30 characters, and
            // Actor is required text of at most 256. Amount and OldAmount are nullable longs, so
            // an entry can carry neither, one or both values.
            migrationBuilder.CreateTable(
                name: "FeeAuditLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Action = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false),
                    StudentBillId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Actor = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    Amount = table.Column<long>(type: "INTEGER", nullable: true),
                    OldAmount = table.Column<long>(type: "INTEGER", nullable: true),
                    Note = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FeeAuditLogs", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FeeAuditLogs_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull: if a bill is deleted, its audit rows stay and StudentBillId becomes
                    // null. The nullable column allows this.
                    table.ForeignKey(
                        name: "FK_FeeAuditLogs_StudentBills_StudentBillId",
                        column: x => x.StudentBillId,
                        principalTable: "StudentBills",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // FeePayments records money paid against one bill for one student. AmountPaid is a
            // required long. PaymentDate is a DateOnly stored as TEXT. Method is at most 20
            // characters. Provider is a nullable integer.
            migrationBuilder.CreateTable(
                name: "FeePayments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StudentBillId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StudentId = table.Column<Guid>(type: "TEXT", nullable: false),
                    AmountPaid = table.Column<long>(type: "INTEGER", nullable: false),
                    PaymentDate = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    ReferenceNo = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Method = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Note = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    Provider = table.Column<int>(type: "INTEGER", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FeePayments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FeePayments_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict: a bill that has any payment cannot be deleted.
                    table.ForeignKey(
                        name: "FK_FeePayments_StudentBills_StudentBillId",
                        column: x => x.StudentBillId,
                        principalTable: "StudentBills",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict: a student with payments cannot be deleted, which adds to the block
                    // from their bills and enrollments.
                    table.ForeignKey(
                        name: "FK_FeePayments_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // A filtered unique index enforces at most one current year per school. It covers only
            // rows where IsCurrent is true. For example, a school may hold any number of years
            // with IsCurrent false, but inserting a second row with IsCurrent true is rejected.
            // The first must be cleared first.
            migrationBuilder.CreateIndex(
                name: "IX_AcademicYears_SchoolId",
                table: "AcademicYears",
                column: "SchoolId",
                unique: true,
                filter: "\"IsCurrent\" = true");

            // The indexes on ActorUserId and AudienceUserId cover the two SetNull keys. A user
            // delete can find the rows to clear without scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityLogs_ActorUserId",
                table: "ActivityLogs",
                column: "ActorUserId");

            migrationBuilder.CreateIndex(
                name: "IX_ActivityLogs_AudienceUserId",
                table: "ActivityLogs",
                column: "AudienceUserId");

            // Lets a school's activity log be read by SchoolId without a full scan.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityLogs_SchoolId",
                table: "ActivityLogs",
                column: "SchoolId");

            // Covers the school key on ClassRooms. The next index covers the optional timetable
            // period group key.
            migrationBuilder.CreateIndex(
                name: "IX_ClassRooms_SchoolId",
                table: "ClassRooms",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_ClassRooms_TimetablePeriodGroupId",
                table: "ClassRooms",
                column: "TimetablePeriodGroupId");

            // ClassSubjects gets one plain index per foreign key, here and in the next four
            // indexes. None is unique, so repeated assignments are not rejected.
            migrationBuilder.CreateIndex(
                name: "IX_ClassSubjects_AcademicYearId",
                table: "ClassSubjects",
                column: "AcademicYearId");

            migrationBuilder.CreateIndex(
                name: "IX_ClassSubjects_ClassRoomId",
                table: "ClassSubjects",
                column: "ClassRoomId");

            migrationBuilder.CreateIndex(
                name: "IX_ClassSubjects_SchoolId",
                table: "ClassSubjects",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_ClassSubjects_SubjectId",
                table: "ClassSubjects",
                column: "SubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_ClassSubjects_TeacherId",
                table: "ClassSubjects",
                column: "TeacherId");

            // Covers the academic year key used by the cascade from AcademicYears.
            migrationBuilder.CreateIndex(
                name: "IX_Enrollments_AcademicYearId",
                table: "Enrollments",
                column: "AcademicYearId");

            // The composite index serves lookups by class and year together. Because ClassRoomId
            // leads, it also serves lookups by class alone.
            migrationBuilder.CreateIndex(
                name: "IX_Enrollments_ClassRoomId_AcademicYearId",
                table: "Enrollments",
                columns: new[] { "ClassRoomId", "AcademicYearId" });

            // The composite index serves lookups by school and year together, and by school alone
            // because SchoolId leads.
            migrationBuilder.CreateIndex(
                name: "IX_Enrollments_SchoolId_AcademicYearId",
                table: "Enrollments",
                columns: new[] { "SchoolId", "AcademicYearId" });

            // One enrollment per student per academic year. For example, a second enrollment for
            // the same student and year is rejected even if the class differs. A change of class
            // has to update the existing row.
            migrationBuilder.CreateIndex(
                name: "IX_Enrollments_StudentId_AcademicYearId",
                table: "Enrollments",
                columns: new[] { "StudentId", "AcademicYearId" },
                unique: true);

            // SchoolId leads and CreatedAt follows, so this index serves one school's audit
            // entries filtered or ordered by time.
            migrationBuilder.CreateIndex(
                name: "IX_FeeAuditLogs_SchoolId_CreatedAt",
                table: "FeeAuditLogs",
                columns: new[] { "SchoolId", "CreatedAt" });

            // Serves a school's audit entries for one bill. The next index covers StudentBillId on
            // its own for the SetNull key, since StudentBillId is not the leading column here.
            migrationBuilder.CreateIndex(
                name: "IX_FeeAuditLogs_SchoolId_StudentBillId",
                table: "FeeAuditLogs",
                columns: new[] { "SchoolId", "StudentBillId" });

            migrationBuilder.CreateIndex(
                name: "IX_FeeAuditLogs_StudentBillId",
                table: "FeeAuditLogs",
                column: "StudentBillId");

            // Fee category names are unique within a school. Two schools may use the same name,
            // but one school cannot hold two categories with the same name.
            migrationBuilder.CreateIndex(
                name: "IX_FeeCategories_SchoolId_Name",
                table: "FeeCategories",
                columns: new[] { "SchoolId", "Name" },
                unique: true);

            // Serves a school's payments filtered or ordered by CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_FeePayments_SchoolId_CreatedAt",
                table: "FeePayments",
                columns: new[] { "SchoolId", "CreatedAt" });

            // Covers StudentBillId and, in the next index, StudentId, which are the two Restrict
            // keys on payments.
            migrationBuilder.CreateIndex(
                name: "IX_FeePayments_StudentBillId",
                table: "FeePayments",
                column: "StudentBillId");

            migrationBuilder.CreateIndex(
                name: "IX_FeePayments_StudentId",
                table: "FeePayments",
                column: "StudentId");

            // Plain, non-unique indexes on each of the three keys of FeeTemplateClasses.
            migrationBuilder.CreateIndex(
                name: "IX_FeeTemplateClasses_ClassRoomId",
                table: "FeeTemplateClasses",
                column: "ClassRoomId");

            migrationBuilder.CreateIndex(
                name: "IX_FeeTemplateClasses_FeeTemplateId",
                table: "FeeTemplateClasses",
                column: "FeeTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_FeeTemplateClasses_SchoolId",
                table: "FeeTemplateClasses",
                column: "SchoolId");

            // One plain index per foreign key of FeeTemplates, here and in the next three. None
            // makes a template unique for a category, year and term.
            migrationBuilder.CreateIndex(
                name: "IX_FeeTemplates_AcademicYearId",
                table: "FeeTemplates",
                column: "AcademicYearId");

            migrationBuilder.CreateIndex(
                name: "IX_FeeTemplates_FeeCategoryId",
                table: "FeeTemplates",
                column: "FeeCategoryId");

            migrationBuilder.CreateIndex(
                name: "IX_FeeTemplates_SchoolId",
                table: "FeeTemplates",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_FeeTemplates_TermId",
                table: "FeeTemplates",
                column: "TermId");

            // No two audit entries can share a Sequence value. An insert that repeats a number
            // fails.
            migrationBuilder.CreateIndex(
                name: "IX_LiteAuditEntries_Sequence",
                table: "LiteAuditEntries",
                column: "Sequence",
                unique: true);

            // Unique SchoolUserId makes the LiteUsers to SchoolUsers link one-to-one at most.
            migrationBuilder.CreateIndex(
                name: "IX_LiteUsers_SchoolUserId",
                table: "LiteUsers",
                column: "SchoolUserId",
                unique: true);

            // UsernameKey is unique across the whole table with no school scope. Two rows whose
            // Username text differs still collide if their UsernameKey values match.
            migrationBuilder.CreateIndex(
                name: "IX_LiteUsers_UsernameKey",
                table: "LiteUsers",
                column: "UsernameKey",
                unique: true);

            // The filter skips null emails. Any number of parents may have no email, but two
            // parents with the same non-null email are rejected.
            migrationBuilder.CreateIndex(
                name: "IX_Parents_Email",
                table: "Parents",
                column: "Email",
                unique: true,
                filter: "\"Email\" IS NOT NULL");

            // PhoneNumber is unique across every parent row. Parents has no SchoolId, so this is
            // not scoped to a school.
            migrationBuilder.CreateIndex(
                name: "IX_Parents_PhoneNumber",
                table: "Parents",
                column: "PhoneNumber",
                unique: true);

            // One link per parent and student pair. Linking the same parent to the same student
            // twice is rejected. Because ParentId leads, this index also serves lookups by parent.
            migrationBuilder.CreateIndex(
                name: "IX_ParentStudents_ParentId_StudentId",
                table: "ParentStudents",
                columns: new[] { "ParentId", "StudentId" },
                unique: true);

            // A separate StudentId index is needed, because the composite above cannot serve
            // lookups that start from the student.
            migrationBuilder.CreateIndex(
                name: "IX_ParentStudents_StudentId",
                table: "ParentStudents",
                column: "StudentId");

            // Plan codes are unique, so a code identifies at most one plan row.
            migrationBuilder.CreateIndex(
                name: "IX_Plans_Code",
                table: "Plans",
                column: "Code",
                unique: true);

            // School domains are unique across all rows. This index has no filter, unlike the
            // filtered unique indexes on Parents.Email and SchoolUsers.StaffId.
            migrationBuilder.CreateIndex(
                name: "IX_Schools_Domain",
                table: "Schools",
                column: "Domain",
                unique: true);

            // School names are unique across the whole table. A second school with the same name
            // is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_Schools_Name",
                table: "Schools",
                column: "Name",
                unique: true);

            // These two indexes cover the PlanId and SchoolGroupId keys. A plan or group delete
            // can clear the matching schools through them.
            migrationBuilder.CreateIndex(
                name: "IX_Schools_PlanId",
                table: "Schools",
                column: "PlanId");

            migrationBuilder.CreateIndex(
                name: "IX_Schools_SchoolGroupId",
                table: "Schools",
                column: "SchoolGroupId");

            // Slugs are unique across all schools, in addition to the 63-character cap on the
            // column.
            migrationBuilder.CreateIndex(
                name: "IX_Schools_Slug",
                table: "Schools",
                column: "Slug",
                unique: true);

            // Email is unique within a school. The same email may appear once in each school.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolUsers_SchoolId_Email",
                table: "SchoolUsers",
                columns: new[] { "SchoolId", "Email" },
                unique: true);

            // The filter skips null StaffId values, so any number of users may have no staff link.
            // A staff member can be linked to at most one user.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolUsers_StaffId",
                table: "SchoolUsers",
                column: "StaffId",
                unique: true,
                filter: "\"StaffId\" IS NOT NULL");

            // Separate single-column indexes on FirstName and LastName. A search by either name
            // alone can use one of them.
            migrationBuilder.CreateIndex(
                name: "IX_Staff_FirstName",
                table: "Staff",
                column: "FirstName");

            migrationBuilder.CreateIndex(
                name: "IX_Staff_LastName",
                table: "Staff",
                column: "LastName");

            // Employee numbers are unique per school. Another school may reuse the same number.
            migrationBuilder.CreateIndex(
                name: "IX_Staff_SchoolId_EmployeeNumber",
                table: "Staff",
                columns: new[] { "SchoolId", "EmployeeNumber" },
                unique: true);

            // Serves listing one school's staff by Status.
            migrationBuilder.CreateIndex(
                name: "IX_Staff_SchoolId_Status",
                table: "Staff",
                columns: new[] { "SchoolId", "Status" });

            // Lets rows be found by expiry time without a full scan. Rows with a null ExpiresAt
            // are kept in the index but never satisfy a comparison.
            migrationBuilder.CreateIndex(
                name: "IX_StoredFiles_ExpiresAt",
                table: "StoredFiles",
                column: "ExpiresAt");

            // At most one bill per enrollment, fee template and term. For example, billing the
            // same enrollment twice for one template in one term fails on the second insert.
            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_EnrollmentId_FeeTemplateId_TermId",
                table: "StudentBills",
                columns: new[] { "EnrollmentId", "FeeTemplateId", "TermId" },
                unique: true);

            // FeeTemplateId gets its own index because it is not the leading column of the
            // composite above. The Restrict key on templates needs it.
            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_FeeTemplateId",
                table: "StudentBills",
                column: "FeeTemplateId");

            // Bill numbers are unique per school. Together with the 12-character cap, this sets
            // how many distinct bill numbers a school can hold.
            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_SchoolId_BillNumber",
                table: "StudentBills",
                columns: new[] { "SchoolId", "BillNumber" },
                unique: true);

            // Serves one school's bills ordered or filtered by CreatedAt. The next index does the
            // same by Status.
            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_SchoolId_CreatedAt",
                table: "StudentBills",
                columns: new[] { "SchoolId", "CreatedAt" });

            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_SchoolId_Status",
                table: "StudentBills",
                columns: new[] { "SchoolId", "Status" });

            // Indexes on StudentId and TermId cover the remaining Restrict keys of StudentBills.
            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_StudentId",
                table: "StudentBills",
                column: "StudentId");

            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_TermId",
                table: "StudentBills",
                column: "TermId");

            // Covers the Restrict key to ClassRooms. A class delete can check for remaining
            // students with it.
            migrationBuilder.CreateIndex(
                name: "IX_Students_CurrentClassId",
                table: "Students",
                column: "CurrentClassId");

            // Separate name indexes on Students, matching the ones on Staff.
            migrationBuilder.CreateIndex(
                name: "IX_Students_FirstName",
                table: "Students",
                column: "FirstName");

            migrationBuilder.CreateIndex(
                name: "IX_Students_LastName",
                table: "Students",
                column: "LastName");

            // Admission numbers are unique per school. Another school may reuse the same number.
            migrationBuilder.CreateIndex(
                name: "IX_Students_SchoolId_AdmissionNumber",
                table: "Students",
                columns: new[] { "SchoolId", "AdmissionNumber" },
                unique: true);

            // Serves one school's students in one class.
            migrationBuilder.CreateIndex(
                name: "IX_Students_SchoolId_CurrentClassId",
                table: "Students",
                columns: new[] { "SchoolId", "CurrentClassId" });

            // Serves one school's students split by IsArchived and then ordered or filtered by
            // UpdatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_Students_SchoolId_IsArchived_UpdatedAt",
                table: "Students",
                columns: new[] { "SchoolId", "IsArchived", "UpdatedAt" });

            // Serves one school's students filtered by Status.
            migrationBuilder.CreateIndex(
                name: "IX_Students_SchoolId_Status",
                table: "Students",
                columns: new[] { "SchoolId", "Status" });

            // Subject names are unique per school.
            migrationBuilder.CreateIndex(
                name: "IX_Subjects_SchoolId_SubjectName",
                table: "Subjects",
                columns: new[] { "SchoolId", "SubjectName" },
                unique: true);

            // Terms get separate indexes on AcademicYearId and SchoolId, the two columns their
            // cascades go through.
            migrationBuilder.CreateIndex(
                name: "IX_Terms_AcademicYearId",
                table: "Terms",
                column: "AcademicYearId");

            migrationBuilder.CreateIndex(
                name: "IX_Terms_SchoolId",
                table: "Terms",
                column: "SchoolId");

            // Covers the school key of TimetablePeriodGroups. Dropping each table below also
            // removes its indexes, so Down has no DropIndex calls.
            migrationBuilder.CreateIndex(
                name: "IX_TimetablePeriodGroups_SchoolId",
                table: "TimetablePeriodGroups",
                column: "SchoolId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped dependents first, so no drop runs while another table still
            // refers to the one being dropped. ActivityLogs goes first because it refers to
            // SchoolUsers and Schools.
            migrationBuilder.DropTable(name: "ActivityLogs");

            // FeeAuditLogs and, two drops later, FeePayments must go before StudentBills, which
            // both refer to.
            migrationBuilder.DropTable(name: "FeeAuditLogs");

            migrationBuilder.DropTable(name: "ClassSubjects");

            migrationBuilder.DropTable(name: "FeePayments");

            migrationBuilder.DropTable(name: "FeeTemplateClasses");

            // LiteAuditEntries, LiteInstallations and StoredFiles have no foreign keys, so their
            // place in this order does not matter.
            migrationBuilder.DropTable(name: "LiteAuditEntries");

            migrationBuilder.DropTable(name: "LiteInstallations");

            // LiteUsers must be dropped before SchoolUsers, which it refers to.
            migrationBuilder.DropTable(name: "LiteUsers");

            // ParentStudents goes before Parents and Students, since it refers to both.
            migrationBuilder.DropTable(name: "ParentStudents");

            migrationBuilder.DropTable(name: "StoredFiles");

            // Subjects can go here because ClassSubjects, its only dependent, has already been
            // dropped.
            migrationBuilder.DropTable(name: "Subjects");

            // StudentBills goes only after FeeAuditLogs and FeePayments are gone, and before
            // Enrollments, FeeTemplates, Students and Terms.
            migrationBuilder.DropTable(name: "StudentBills");

            // SchoolUsers follows ActivityLogs and LiteUsers and precedes Staff, which it refers
            // to through StaffId.
            migrationBuilder.DropTable(name: "SchoolUsers");

            migrationBuilder.DropTable(name: "Parents");

            // Enrollments can go once StudentBills is gone. It must go before Students, ClassRooms
            // and AcademicYears.
            migrationBuilder.DropTable(name: "Enrollments");

            // FeeTemplates follows FeeTemplateClasses and StudentBills, and precedes FeeCategories
            // and Terms.
            migrationBuilder.DropTable(name: "FeeTemplates");

            // Staff follows SchoolUsers and ClassSubjects, both of which pointed at it.
            migrationBuilder.DropTable(name: "Staff");

            // Students can go only after Enrollments, ParentStudents, StudentBills and
            // FeePayments, and it must go before ClassRooms.
            migrationBuilder.DropTable(name: "Students");

            migrationBuilder.DropTable(name: "FeeCategories");

            // Terms follows FeeTemplates and StudentBills, and precedes AcademicYears, which it
            // refers to.
            migrationBuilder.DropTable(name: "Terms");

            // ClassRooms follows Students, Enrollments, ClassSubjects and FeeTemplateClasses, and
            // precedes TimetablePeriodGroups.
            migrationBuilder.DropTable(name: "ClassRooms");

            migrationBuilder.DropTable(name: "AcademicYears");

            migrationBuilder.DropTable(name: "TimetablePeriodGroups");

            // Schools is dropped after every school-scoped table is gone, so no remaining foreign
            // key points at it.
            migrationBuilder.DropTable(name: "Schools");

            // Plans and SchoolGroups go last, since Schools was the only table referring to them.
            migrationBuilder.DropTable(name: "Plans");

            migrationBuilder.DropTable(name: "SchoolGroups");
        }

    }
}
