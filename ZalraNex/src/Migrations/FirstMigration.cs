/*
 * Builds the whole PostgreSQL schema for a multi-school system in one migration. Up first enables
 * the citext extension. It then creates every table with its primary and foreign keys, adds the
 * indexes, and seeds two grading-system templates with their grade bands. Last, it adds one more
 * table and the unique email index on SchoolUsers. Tables are created principals first: Plans and
 * SchoolGroups come before Schools, and tables keyed on Schools, Students, Terms or Enrollments
 * follow those tables, so any reorder must keep each principal ahead of the tables that point at
 * it. Down drops tables dependents first, so no drop is refused by a foreign key that still
 * exists.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class FirstMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Registers the citext extension through the Npgsql provider annotation, so PostgreSQL
            // creates it as part of this migration. It must run before SchoolUsers is created,
            // because that table's Email column uses the citext type and the CREATE TABLE fails if
            // the type does not exist yet. Down has no matching step, so rolling back leaves the
            // extension installed in the database.
            migrationBuilder.AlterDatabase()
                .Annotation("Npgsql:PostgresExtension:citext", ",,");

            // Alerts stands alone, with no foreign keys and no SchoolId, so nothing here ties an
            // alert to a school. Message holds at most 500 characters and TargetType at most 20;
            // PostgreSQL rejects a longer value on insert with an error rather than truncating it.
            // The three send flags are independent booleans, so a row can ask for any mix of push,
            // SMS and email, including none.
            migrationBuilder.CreateTable(
                name: "Alerts",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Message = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: false),
                    TargetType = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    SendPush = table.Column<bool>(type: "boolean", nullable: false),
                    SendSms = table.Column<bool>(type: "boolean", nullable: false),
                    SendEmail = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Every table in this migration has a uuid Id primary key with no database
                    // default, so the caller must supply the value on insert. Every table also
                    // carries a required CreatedAt and a nullable UpdatedAt, both timestamp with
                    // time zone; a row that is never updated can keep UpdatedAt null.
                    table.PrimaryKey("PK_Alerts", x => x.Id);
                });

            // AppInformation is a plain key/value store with both columns nullable text. The
            // unique index on Key created below stops two rows from sharing a non-null key.
            // PostgreSQL treats nulls as distinct in a unique index, so several rows may still
            // have a null Key.
            migrationBuilder.CreateTable(
                name: "AppInformation",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Key = table.Column<string>(type: "text", nullable: true),
                    Value = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // No foreign key points at or from this table, so it can be created in any
                    // position of the sequence.
                    table.PrimaryKey("PK_AppInformation", x => x.Id);
                });

            // AuthSessions has no foreign keys. UserId and ImpersonatedByPlatformAdminId accept
            // any uuid, and the database does not check them against a user table, so deleting a
            // user leaves that user's session rows in place. TokenHash is limited to 64 characters
            // and Scheme to 50. Expiry is held in ExpiresAt and is not enforced by PostgreSQL: an
            // expired row stays until something deletes it.
            migrationBuilder.CreateTable(
                name: "AuthSessions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TokenHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    Scheme = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    IpAddress = table.Column<string>(type: "text", nullable: true),
                    UserAgent = table.Column<string>(type: "text", nullable: true),
                    ImpersonatedByPlatformAdminId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Sessions are found through the unique TokenHash index and the UserId plus
                    // Scheme index created further down, not through this key.
                    table.PrimaryKey("PK_AuthSessions", x => x.Id);
                });

            // FeeProblems records one problem per row against a school and a bill. SchoolId and
            // StudentBillId are required but carry no foreign key, so deleting the bill or school
            // leaves these rows untouched. The four amounts are separate bigint columns; the
            // schema neither computes one from the others nor checks that they agree. ResolvedAt
            // and ResolvedBy are independent nullable columns, and ProblemType is required text
            // with no length limit.
            migrationBuilder.CreateTable(
                name: "FeeProblems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    StudentBillId = table.Column<Guid>(type: "uuid", nullable: false),
                    OriginalAmount = table.Column<long>(type: "bigint", nullable: false),
                    ExclusionAmount = table.Column<long>(type: "bigint", nullable: false),
                    SumPayments = table.Column<long>(type: "bigint", nullable: false),
                    AmountDue = table.Column<long>(type: "bigint", nullable: false),
                    Details = table.Column<string>(type: "text", nullable: true),
                    ResolvedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ResolvedBy = table.Column<string>(type: "text", nullable: true),
                    ProblemType = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FeeProblems", x => x.Id);
                });

            // GradingSystemTemplates has the same shape as the per-school GradingSystems table,
            // minus SchoolId. It is the principal for GradingScaleTemplates, so it must be created
            // first. Name is unique across the whole table through an index added later; the two
            // seeded rows near the end of Up rely on that index not already holding their names.
            migrationBuilder.CreateTable(
                name: "GradingSystemTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Type = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    Description = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    IsDefault = table.Column<bool>(type: "boolean", nullable: false),
                    IsSystem = table.Column<bool>(type: "boolean", nullable: false),
                    Config = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GradingSystemTemplates", x => x.Id);
                });

            // ImpersonationAudits stores ids alongside copies of the admin email, school name and
            // school-user email. None of the ids has a foreign key, so an audit row outlives the
            // admin, school or user it names, and the copied text keeps its value even if the
            // source record later changes. Both emails allow 256 characters and the school name
            // 200. StartedAt and ExpiresAt are both required.
            migrationBuilder.CreateTable(
                name: "ImpersonationAudits",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    PlatformAdminId = table.Column<Guid>(type: "uuid", nullable: false),
                    PlatformAdminEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    SchoolUserId = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolUserEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    StartedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ImpersonationAudits", x => x.Id);
                });

            // Parents are global rather than per school: there is no SchoolId, and a parent
            // reaches students only through ParentStudents. PhoneNumber is required, limited to 20
            // characters and unique across all parents, so a second parent with the same number is
            // refused. Email is optional and unique only among rows that have one. Source is
            // stored as a plain integer, so the meaning of each value is set by the application,
            // not the database.
            migrationBuilder.CreateTable(
                name: "Parents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    PhoneNumber = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    Source = table.Column<int>(type: "integer", nullable: false),
                    Actor = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Parents must exist before ParentOtpRequests and ParentStudents, both of
                    // which cascade from this key.
                    table.PrimaryKey("PK_Parents", x => x.Id);
                });

            // Plans holds the catalogue of subscription plans. AmountMajor is numeric(10,2), so it
            // stores up to 99,999,999.99, and PostgreSQL rounds extra decimals: 1234.567 is stored
            // as 1234.57. The count and limit columns are required integers. The two feature lists
            // are nullable jsonb, so PostgreSQL parses them on write and rejects text that is not
            // valid JSON. Code allows 20 characters and is made unique below.
            migrationBuilder.CreateTable(
                name: "Plans",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Name = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    AmountMajor = table.Column<decimal>(type: "numeric(10,2)", precision: 10, scale: 2, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    StudentCount = table.Column<int>(type: "integer", nullable: false),
                    StaffCount = table.Column<int>(type: "integer", nullable: false),
                    RecordYears = table.Column<int>(type: "integer", nullable: false),
                    ParentPortalEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    CustomDomainEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    SmsCredit = table.Column<int>(type: "integer", nullable: false),
                    FeeBillingEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    AvailableFeaturesJson = table.Column<string>(type: "jsonb", nullable: true),
                    NotAvailableFeaturesJson = table.Column<string>(type: "jsonb", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Schools.PlanId points here with set-null, so deleting a plan detaches its
                    // schools instead of deleting them.
                    table.PrimaryKey("PK_Plans", x => x.Id);
                });

            // PlatformNotifications have no foreign keys; RelatedEntityId is an unchecked uuid.
            // DedupeKey is nullable and unique, so inserting a second row with the same non-null
            // key fails with a unique violation, while any number of rows may leave it null. Title
            // allows 200 characters and Message 1000.
            migrationBuilder.CreateTable(
                name: "PlatformNotifications",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Kind = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    Title = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Message = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: false),
                    RelatedEntityId = table.Column<Guid>(type: "uuid", nullable: true),
                    DedupeKey = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PlatformNotifications", x => x.Id);
                });

            // PlatformUsers are not tied to any school. Permissions is a required text[], so an
            // insert must supply an array, though an empty one is accepted. IsOwner has a database
            // default of false, which an insert that omits the column receives. Email is
            // varchar(256) with a unique index, and varchar comparison is case-sensitive, so two
            // addresses that differ only in letter case are both accepted here, unlike in
            // SchoolUsers.
            migrationBuilder.CreateTable(
                name: "PlatformUsers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    PasswordHash = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Role = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    IsOwner = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    Permissions = table.Column<string[]>(type: "text[]", nullable: false),
                    LastSeenNotificationsAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    PasswordChangeRequired = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PlatformUsers", x => x.Id);
                });

            // SchoolGroups is the principal for two links with different delete rules. Deleting a
            // group cascades to its GroupOwners rows but only sets SchoolGroupId to null on its
            // Schools, so the schools survive on their own. OwnerEmail and OwnerName are required;
            // OwnerPhone is optional.
            migrationBuilder.CreateTable(
                name: "SchoolGroups",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    OwnerName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    OwnerEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    OwnerPhone = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolGroups", x => x.Id);
                });

            // SchoolOnboardingRequests holds a school's details and plan settings before a Schools
            // row exists. Many columns mirror Schools, including the nullable override columns and
            // the 63-character Slug, but here nothing indexes Slug or Name, so two requests can
            // carry the same values; only Schools makes them unique. PlanId is required but has no
            // foreign key. CodeHash is capped at 64 characters. The invoice columns, PaidAt and
            // CompletedAt are nullable, while ReminderCount is a required integer.
            migrationBuilder.CreateTable(
                name: "SchoolOnboardingRequests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Slug = table.Column<string>(type: "character varying(63)", maxLength: 63, nullable: false),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    Phone = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    Address = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: false),
                    Motto = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    CodeHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    PlanId = table.Column<Guid>(type: "uuid", nullable: false),
                    SubscriptionStatus = table.Column<string>(type: "text", nullable: false),
                    SubscriptionEndsAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    MaxActiveStudentsOverride = table.Column<int>(type: "integer", nullable: true),
                    MaxStaffOverride = table.Column<int>(type: "integer", nullable: true),
                    RecordRetentionYearsOverride = table.Column<int>(type: "integer", nullable: true),
                    FeeManagementEnabledOverride = table.Column<bool>(type: "boolean", nullable: true),
                    ParentPortalEnabledOverride = table.Column<bool>(type: "boolean", nullable: true),
                    CustomDomainEnabledOverride = table.Column<bool>(type: "boolean", nullable: true),
                    Domain = table.Column<string>(type: "text", nullable: true),
                    InvoiceProvider = table.Column<string>(type: "text", nullable: true),
                    InvoiceReference = table.Column<string>(type: "text", nullable: true),
                    InvoiceRequestCode = table.Column<string>(type: "text", nullable: true),
                    InvoicePaymentUrl = table.Column<string>(type: "text", nullable: true),
                    InvoicePdfUrl = table.Column<string>(type: "text", nullable: true),
                    InvoiceAmountMinor = table.Column<long>(type: "bigint", nullable: true),
                    InvoiceDueAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LastReminderSentAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ReminderCount = table.Column<int>(type: "integer", nullable: false),
                    PaidAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CompletedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolOnboardingRequests", x => x.Id);
                });

            // SmsTopupPurchases keeps SchoolId without a foreign key, so rows stay when a school
            // is deleted. Quantity is an integer and AmountMinor a bigint held in minor currency
            // units. ReferenceNo is required text with no index, so unlike SubscriptionPayments
            // the schema does not stop two purchases from sharing a reference. PaidAt is nullable.
            migrationBuilder.CreateTable(
                name: "SmsTopupPurchases",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Quantity = table.Column<int>(type: "integer", nullable: false),
                    AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    ReferenceNo = table.Column<string>(type: "text", nullable: false),
                    PaidAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SmsTopupPurchases", x => x.Id);
                });

            // StoredFiles maps a required Key to an optional FileName and an optional ExpiresAt.
            // The index on ExpiresAt created below serves range queries such as ExpiresAt earlier
            // than now; rows with a null ExpiresAt never match such a comparison, so they are
            // never selected by it.
            migrationBuilder.CreateTable(
                name: "StoredFiles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Key = table.Column<string>(type: "text", nullable: false),
                    FileName = table.Column<string>(type: "text", nullable: true),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StoredFiles", x => x.Id);
                });

            // SubjectTemplates has no foreign keys and no indexes, so Name and Code may repeat.
            // Both are unbounded text, unlike the 100 and 20 character limits on the per-school
            // Subjects table, so copying a long template name into Subjects can fail there.
            migrationBuilder.CreateTable(
                name: "SubjectTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Code = table.Column<string>(type: "text", nullable: true),
                    IsCore = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SubjectTemplates", x => x.Id);
                });

            // WorkerRuns keeps one status row per worker: the unique index on WorkerName below
            // means a second insert for the same name fails, so an existing row has to be updated
            // in place. LastRunAt and LastRunSucceeded are required; LastError is nullable text.
            migrationBuilder.CreateTable(
                name: "WorkerRuns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    WorkerName = table.Column<string>(type: "text", nullable: false),
                    LastRunAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    LastRunSucceeded = table.Column<bool>(type: "boolean", nullable: false),
                    LastError = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkerRuns", x => x.Id);
                });

            // GradingScaleTemplates holds the grade bands of each template. It must come after
            // GradingSystemTemplates because of the foreign key below. MinScore and MaxScore are
            // numeric(6,2), which allows values up to 9999.99 with two decimals: a bound of 49.999
            // is stored as 50.00. Order is a required integer, and the schema does not check that
            // MinScore is at most MaxScore.
            migrationBuilder.CreateTable(
                name: "GradingScaleTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    GradingSystemTemplateId = table.Column<Guid>(type: "uuid", nullable: false),
                    Grade = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    MinScore = table.Column<decimal>(type: "numeric(6,2)", precision: 6, scale: 2, nullable: false),
                    MaxScore = table.Column<decimal>(type: "numeric(6,2)", precision: 6, scale: 2, nullable: false),
                    Remark = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    Interpretation = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    Order = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GradingScaleTemplates", x => x.Id);
                    // The constraint name ends in a tilde because it is shortened to fit
                    // PostgreSQL's 63-character limit on identifiers, so any SQL that refers to it
                    // must use this exact shortened name. With cascade, deleting a template
                    // deletes all of its bands.
                    table.ForeignKey(
                        name: "FK_GradingScaleTemplates_GradingSystemTemplates_GradingSystemT~",
                        column: x => x.GradingSystemTemplateId,
                        principalTable: "GradingSystemTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ParentOtpRequests stores a code hash and expiry per request. CodeHash is unbounded
            // text here, while other code hashes in this schema are capped at 64 characters.
            // Nothing limits a parent to one pending request; the ParentId index created below
            // only speeds lookups.
            migrationBuilder.CreateTable(
                name: "ParentOtpRequests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ParentId = table.Column<Guid>(type: "uuid", nullable: false),
                    CodeHash = table.Column<string>(type: "text", nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ParentOtpRequests", x => x.Id);
                    // Cascade removes a parent's pending requests together with the parent row.
                    table.ForeignKey(
                        name: "FK_ParentOtpRequests_Parents_ParentId",
                        column: x => x.ParentId,
                        principalTable: "Parents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // GroupOwners are login records scoped to a school group. Email is plain text with a
            // unique index across all groups, so one address can own only one group, and
            // comparison is case-sensitive. Name, Email and PasswordHash are all required.
            migrationBuilder.CreateTable(
                name: "GroupOwners",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolGroupId = table.Column<Guid>(type: "uuid", nullable: false),
                    Email = table.Column<string>(type: "text", nullable: false),
                    PasswordHash = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GroupOwners", x => x.Id);
                    // Deleting a school group deletes its owners through this cascade.
                    table.ForeignKey(
                        name: "FK_GroupOwners_SchoolGroups_SchoolGroupId",
                        column: x => x.SchoolGroupId,
                        principalTable: "SchoolGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Schools is the central principal: most later tables hold a SchoolId that points
            // here, so it must be created before all of them. Slug allows 63 characters and Domain
            // 255; Name, Slug and Domain are each unique below. The override columns are nullable,
            // so a school can leave any of them unset. SubscriptionPriceOverrideMajor is numeric
            // with no precision, so it keeps whatever scale is written. The color columns hold at
            // most 9 characters and NotificationPhone at most 10. The last column, like
            // PlatformUsers.IsOwner, has a database default of false.
            migrationBuilder.CreateTable(
                name: "Schools",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Slug = table.Column<string>(type: "character varying(63)", maxLength: 63, nullable: false),
                    Domain = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    ParentDomain = table.Column<string>(type: "text", nullable: true),
                    LogoUrl = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    Phone = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    PaystackCustomerId = table.Column<string>(type: "text", nullable: true),
                    PaystackCustomerCode = table.Column<string>(type: "text", nullable: true),
                    Address = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: false),
                    Motto = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    SchoolGroupId = table.Column<Guid>(type: "uuid", nullable: true),
                    PlanId = table.Column<Guid>(type: "uuid", nullable: true),
                    SubscriptionStatus = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    SubscriptionEndsAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    MaxActiveStudentsOverride = table.Column<int>(type: "integer", nullable: true),
                    MaxStaffOverride = table.Column<int>(type: "integer", nullable: true),
                    RecordRetentionYearsOverride = table.Column<int>(type: "integer", nullable: true),
                    ManageSubscriptionManually = table.Column<bool>(type: "boolean", nullable: false),
                    FeeManagementEnabledOverride = table.Column<bool>(type: "boolean", nullable: true),
                    ParentPortalEnabledOverride = table.Column<bool>(type: "boolean", nullable: true),
                    CustomDomainEnabledOverride = table.Column<bool>(type: "boolean", nullable: true),
                    PrimaryColor = table.Column<string>(type: "character varying(9)", maxLength: 9, nullable: true),
                    SecondaryColor = table.Column<string>(type: "character varying(9)", maxLength: 9, nullable: true),
                    SchoolSMSBalance = table.Column<int>(type: "integer", nullable: false),
                    CollectFees = table.Column<bool>(type: "boolean", nullable: false),
                    SubscriptionPriceOverrideMajor = table.Column<decimal>(type: "numeric", nullable: true),
                    PaystackPassFeesToParent = table.Column<bool>(type: "boolean", nullable: false),
                    NotificationEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    NotificationPhone = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: true),
                    IsDemo = table.Column<bool>(type: "boolean", nullable: false),
                    SelfRegistered = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    MoolrePassFeesToParent = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    // Schools refers to SchoolGroups and Plans, so both of those tables are
                    // created earlier in Up and dropped later in Down.
                    table.PrimaryKey("PK_Schools", x => x.Id);
                    // Set-null requires PlanId to be nullable, which it is; deleting a plan leaves
                    // each affected school in place with no plan.
                    table.ForeignKey(
                        name: "FK_Schools_Plans_PlanId",
                        column: x => x.PlanId,
                        principalTable: "Plans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Same rule for groups: deleting a school group detaches its schools by
                    // nulling SchoolGroupId.
                    table.ForeignKey(
                        name: "FK_Schools_SchoolGroups_SchoolGroupId",
                        column: x => x.SchoolGroupId,
                        principalTable: "SchoolGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // AcademicYears belong to one school. StartYear and EndYear are plain integers, and
            // the schema does not check that EndYear follows StartYear. IsCurrent is an unindexed
            // boolean, so the schema places no limit on how many years of one school have it set.
            // Name is required text and is not unique.
            migrationBuilder.CreateTable(
                name: "AcademicYears",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    StartYear = table.Column<int>(type: "integer", nullable: false),
                    EndYear = table.Column<int>(type: "integer", nullable: false),
                    IsCurrent = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AcademicYears", x => x.Id);
                    // Deleting an academic year cascades to its Terms, FeeTemplates, ClassSubjects
                    // and Enrollments through the rules on those tables. A restrict link further
                    // down, such as StudentBills to Enrollments or to Terms, can still make the
                    // delete fail.
                    table.ForeignKey(
                        name: "FK_AcademicYears_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // AiCompletionLogs keeps the full system and user prompts, the completion text and the
            // outcome of each call. Completion and ErrorMessage are both nullable beside the
            // required Succeeded flag. Feature allows 60 characters and RequestedBy 256. The
            // composite index on SchoolId and CreatedAt created below also serves this table's
            // foreign key, because it leads with SchoolId.
            migrationBuilder.CreateTable(
                name: "AiCompletionLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Feature = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    SystemPrompt = table.Column<string>(type: "text", nullable: false),
                    UserPrompt = table.Column<string>(type: "text", nullable: false),
                    Completion = table.Column<string>(type: "text", nullable: true),
                    Succeeded = table.Column<bool>(type: "boolean", nullable: false),
                    ErrorMessage = table.Column<string>(type: "text", nullable: true),
                    RequestedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AiCompletionLogs", x => x.Id);
                    // Restrict means a school cannot be deleted while any of its log rows exist;
                    // they have to be removed first.
                    table.ForeignKey(
                        name: "FK_AiCompletionLogs_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // AssessmentWeights stores ClassScore and ExamScore as numeric with no precision. The
            // schema does not check their range or their sum. The SchoolId index created below is
            // not unique, so a school can have more than one row.
            migrationBuilder.CreateTable(
                name: "AssessmentWeights",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClassScore = table.Column<decimal>(type: "numeric", nullable: false),
                    ExamScore = table.Column<decimal>(type: "numeric", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessmentWeights", x => x.Id);
                    // Weights are deleted with their school.
                    table.ForeignKey(
                        name: "FK_AssessmentWeights_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // FeeCategories are per school. The unique index on SchoolId and Name lets two schools
            // use the same category name but refuses a duplicate within one school. Name allows
            // 100 characters and Description 500.
            migrationBuilder.CreateTable(
                name: "FeeCategories",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Description = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FeeCategories", x => x.Id);
                    // Deleting a school cascades here, and from here to the fee templates that use
                    // the category.
                    table.ForeignKey(
                        name: "FK_FeeCategories_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // GradingSystems is the per-school copy of the template shape, and its grade bands
            // live in GradingScales. Name is unique within a school through the composite index
            // below. IsDefault and IsSystem are plain booleans, so the schema does not limit how
            // many systems per school are marked default.
            migrationBuilder.CreateTable(
                name: "GradingSystems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Type = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    Description = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    IsDefault = table.Column<bool>(type: "boolean", nullable: false),
                    IsSystem = table.Column<bool>(type: "boolean", nullable: false),
                    Config = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GradingSystems", x => x.Id);
                    // Deleting a school deletes its grading systems, and their bands go through
                    // the GradingScales cascade.
                    table.ForeignKey(
                        name: "FK_GradingSystems_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Invoices can exist without a school: SchoolId is nullable, and OnboardingRequestId
            // and AssessSeatPackId are nullable uuids with no foreign key. Amount is a required
            // bigint. Reference and PaymentUrl are required text, and Reference is not indexed or
            // unique. The reminder counters are required integers, and each has a nullable
            // timestamp of the last send.
            migrationBuilder.CreateTable(
                name: "Invoices",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: true),
                    AssessSeatPackId = table.Column<Guid>(type: "uuid", nullable: true),
                    AssessSeatPackSeats = table.Column<int>(type: "integer", nullable: true),
                    AssessSeatPackMonths = table.Column<int>(type: "integer", nullable: true),
                    OnboardingRequestId = table.Column<Guid>(type: "uuid", nullable: true),
                    Amount = table.Column<long>(type: "bigint", nullable: false),
                    Reference = table.Column<string>(type: "text", nullable: false),
                    PaymentUrl = table.Column<string>(type: "text", nullable: false),
                    PdfUrl = table.Column<string>(type: "text", nullable: true),
                    RequestCode = table.Column<string>(type: "text", nullable: true),
                    DueAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    Provider = table.Column<string>(type: "text", nullable: false),
                    ProviderPayload = table.Column<string>(type: "text", nullable: true),
                    PaidAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LastReminderSentAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ReminderCount = table.Column<int>(type: "integer", nullable: false),
                    LastCancelReminderSentAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CancelReminderCount = table.Column<int>(type: "integer", nullable: false),
                    EndedNoticeSentAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Invoices", x => x.Id);
                    // Set-null keeps a school's invoices after the school is deleted, with
                    // SchoolId cleared.
                    table.ForeignKey(
                        name: "FK_Invoices_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // This per-school payment subaccount table stores bank details and a percentage charge
            // as unbounded numeric. The unique index on SchoolId created below allows at most one
            // row per school, so adding a second account for a school fails unless the first is
            // removed. AccountType allows 10 characters and BankCode 20.
            migrationBuilder.CreateTable(
                name: "SchoolPaystackSubaccounts",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    SubaccountCode = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    AccountType = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    BankCode = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    BankName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    AccountNumber = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    AccountName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    PercentageCharge = table.Column<decimal>(type: "numeric", nullable: false),
                    PrimaryContactName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    PrimaryContactEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    IsVerified = table.Column<bool>(type: "boolean", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    AddedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolPaystackSubaccounts", x => x.Id);
                    // The subaccount row is deleted with its school.
                    table.ForeignKey(
                        name: "FK_SchoolPaystackSubaccounts_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Staff rows belong to one school. EmployeeNumber is unique within a school through
            // the composite index below, so the same number can appear in different schools.
            // FirstName and LastName are indexed separately for lookups. Email is required but not
            // unique, and IsTeacher is a plain flag.
            migrationBuilder.CreateTable(
                name: "Staff",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    EmployeeNumber = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    FirstName = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    LastName = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    ImageUrl = table.Column<string>(type: "text", nullable: true),
                    Gender = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Email = table.Column<string>(type: "text", nullable: false),
                    PhoneNumber = table.Column<string>(type: "text", nullable: true),
                    Address = table.Column<string>(type: "text", nullable: false),
                    EmergencyName = table.Column<string>(type: "text", nullable: false),
                    EmergencyNumber = table.Column<string>(type: "text", nullable: false),
                    IsTeacher = table.Column<bool>(type: "boolean", nullable: false),
                    Notes = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Staff", x => x.Id);
                    // Staff are deleted with their school.
                    table.ForeignKey(
                        name: "FK_Staff_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Subjects are per school, with SubjectName unique within a school. SubjectName allows
            // 100 characters and SubjectCode 20. Subjects are referenced by ClassSubjects with
            // cascade and by StudentAssessments with restrict, so a subject that already has
            // assessments cannot be deleted.
            migrationBuilder.CreateTable(
                name: "Subjects",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    SubjectName = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    SubjectCode = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: true),
                    IsCore = table.Column<bool>(type: "boolean", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Subjects", x => x.Id);
                    // Deleting a school cascades to its subjects.
                    table.ForeignKey(
                        name: "FK_Subjects_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SubscriptionPayments records payments in minor units as a bigint. ReferenceNo allows
            // 100 characters and is unique across all schools, so recording the same reference
            // twice raises a unique violation instead of adding a second row. PaidAt and
            // ExtendedTo are both nullable.
            migrationBuilder.CreateTable(
                name: "SubscriptionPayments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    ReferenceNo = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    PaidAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ExtendedTo = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SubscriptionPayments", x => x.Id);
                    // Payment rows are deleted with their school.
                    table.ForeignKey(
                        name: "FK_SubscriptionPayments_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Terms belong to both an academic year and a school, and each link cascades. Order is
            // a required integer with no uniqueness, so two terms of one year can share an Order
            // value. IsActive is a plain boolean.
            migrationBuilder.CreateTable(
                name: "Terms",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Order = table.Column<int>(type: "integer", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Terms", x => x.Id);
                    // Deleting an academic year deletes its terms. Terms are principals for
                    // several restrict links, so the delete fails if any of those dependent rows
                    // still exist.
                    table.ForeignKey(
                        name: "FK_Terms_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A second cascade path from Schools reaches Terms directly, alongside the
                    // path through AcademicYears.
                    table.ForeignKey(
                        name: "FK_Terms_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // GradingScales holds the bands of a school's grading system, in the same shape as
            // GradingScaleTemplates plus SchoolId. MinScore and MaxScore are numeric(6,2), so a
            // score bound of 79.995 is stored as 80.00. The composite index below makes each Grade
            // unique within one system.
            migrationBuilder.CreateTable(
                name: "GradingScales",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    GradingSystemId = table.Column<Guid>(type: "uuid", nullable: false),
                    Grade = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    MinScore = table.Column<decimal>(type: "numeric(6,2)", precision: 6, scale: 2, nullable: false),
                    MaxScore = table.Column<decimal>(type: "numeric(6,2)", precision: 6, scale: 2, nullable: false),
                    Remark = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    Interpretation = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    Order = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GradingScales", x => x.Id);
                    // Bands go with their grading system.
                    table.ForeignKey(
                        name: "FK_GradingScales_GradingSystems_GradingSystemId",
                        column: x => x.GradingSystemId,
                        principalTable: "GradingSystems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A second cascade reaches the bands straight from Schools.
                    table.ForeignKey(
                        name: "FK_GradingScales_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "SchoolUsers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Email = table.Column<string>(type: "citext", maxLength: 256, nullable: false),
                    PasswordHash = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    PhoneNumber = table.Column<string>(type: "text", nullable: true),
                    Role = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    Permissions = table.Column<string[]>(type: "text[]", nullable: false),
                    PermissionsUpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    PasswordChangeRequired = table.Column<bool>(type: "boolean", nullable: false),
                    InvitationStatus = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    LastSeenActivityAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolUsers", x => x.Id);
                    // Restrict means a school cannot be deleted while it still has user accounts.
                    // Deleting a user cascades to its password reset requests and clears the user
                    // id on activity logs and testimonials.
                    table.ForeignKey(
                        name: "FK_SchoolUsers_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Announcements are short: Title allows 40 characters and Body 120, and longer text is
            // refused on insert. ClassRoomId and StudentIds (a nullable uuid[]) have no foreign
            // key, so the database does not check the ids they hold. Category is a plain integer.
            // Each delivery channel has a request flag and a separate sent flag, all required
            // booleans.
            migrationBuilder.CreateTable(
                name: "Announcements",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Title = table.Column<string>(type: "character varying(40)", maxLength: 40, nullable: false),
                    Body = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    TargetType = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "uuid", nullable: true),
                    StudentIds = table.Column<List<Guid>>(type: "uuid[]", nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    Category = table.Column<int>(type: "integer", nullable: false),
                    IsSystemGenerated = table.Column<bool>(type: "boolean", nullable: false),
                    NotifyBySms = table.Column<bool>(type: "boolean", nullable: false),
                    NotifyByWhatsApp = table.Column<bool>(type: "boolean", nullable: false),
                    NotifyByPortal = table.Column<bool>(type: "boolean", nullable: false),
                    SmsSent = table.Column<bool>(type: "boolean", nullable: false),
                    WhatsAppSent = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Announcements", x => x.Id);
                    // Announcements are deleted with their school.
                    table.ForeignKey(
                        name: "FK_Announcements_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ClassRooms are per school. ClassName is required text and, unlike Subjects, has no
            // unique index, so a school can have two classes with the same name. A class is
            // referenced by Students with restrict, so a class that is still some student's
            // current class cannot be deleted.
            migrationBuilder.CreateTable(
                name: "ClassRooms",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClassName = table.Column<string>(type: "text", nullable: false),
                    ClassCode = table.Column<string>(type: "text", nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ClassRooms", x => x.Id);
                    // Deleting a school cascades to its classes.
                    table.ForeignKey(
                        name: "FK_ClassRooms_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // FeeTemplates ties a fee category to a school, academic year and term with a bigint
            // Amount in minor units. The schema does not check that the year, term and category
            // belong to the same school as SchoolId. StudentBills points here with restrict, so a
            // template that has produced bills cannot be deleted.
            migrationBuilder.CreateTable(
                name: "FeeTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    FeeCategoryId = table.Column<Guid>(type: "uuid", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "uuid", nullable: false),
                    TermId = table.Column<Guid>(type: "uuid", nullable: false),
                    Amount = table.Column<long>(type: "bigint", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FeeTemplates", x => x.Id);
                    // Deleting the academic year deletes its fee templates.
                    table.ForeignKey(
                        name: "FK_FeeTemplates_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a fee category deletes its templates, subject to the restrict from
                    // StudentBills.
                    table.ForeignKey(
                        name: "FK_FeeTemplates_FeeCategories_FeeCategoryId",
                        column: x => x.FeeCategoryId,
                        principalTable: "FeeCategories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Fee templates go with their school.
                    table.ForeignKey(
                        name: "FK_FeeTemplates_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a term deletes its fee templates as well.
                    table.ForeignKey(
                        name: "FK_FeeTemplates_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ActivityLogs stores ActorName, Action and Summary as required text. The actor's name
            // stays readable after ActorUserId is nulled by a user deletion. AudienceUserId is an
            // optional second user reference handled the same way.
            migrationBuilder.CreateTable(
                name: "ActivityLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    ActorUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    ActorName = table.Column<string>(type: "text", nullable: false),
                    Action = table.Column<string>(type: "text", nullable: false),
                    Summary = table.Column<string>(type: "text", nullable: false),
                    AudienceUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ActivityLogs", x => x.Id);
                    // Set-null keeps log rows when the acting user is deleted; ActorUserId is
                    // nullable so this can apply.
                    table.ForeignKey(
                        name: "FK_ActivityLogs_SchoolUsers_ActorUserId",
                        column: x => x.ActorUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // The audience reference is cleared the same way when that user is deleted.
                    table.ForeignKey(
                        name: "FK_ActivityLogs_SchoolUsers_AudienceUserId",
                        column: x => x.AudienceUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Logs are deleted with their school.
                    table.ForeignKey(
                        name: "FK_ActivityLogs_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PasswordResetRequests stores a code hash of at most 64 characters and an expiry. The
            // database does not check the expiry, and a user can have several rows at once.
            migrationBuilder.CreateTable(
                name: "PasswordResetRequests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolUserId = table.Column<Guid>(type: "uuid", nullable: false),
                    CodeHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PasswordResetRequests", x => x.Id);
                    // Reset requests are deleted with their user.
                    table.ForeignKey(
                        name: "FK_PasswordResetRequests_SchoolUsers_SchoolUserId",
                        column: x => x.SchoolUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Testimonials keep Name and Position as required text, so they stay complete after
            // the author account is removed. Status allows 20 characters.
            migrationBuilder.CreateTable(
                name: "Testimonials",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Position = table.Column<string>(type: "text", nullable: false),
                    Message = table.Column<string>(type: "text", nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Testimonials", x => x.Id);
                    // Deleting the author clears SchoolUserId and keeps the testimonial.
                    table.ForeignKey(
                        name: "FK_Testimonials_SchoolUsers_SchoolUserId",
                        column: x => x.SchoolUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Testimonials are deleted with their school.
                    table.ForeignKey(
                        name: "FK_Testimonials_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // AttendanceSubmissions marks a class's register as submitted for one date. Date is a
            // date column with no time part, and the unique index on ClassRoomId and Date below
            // allows one submission per class per day, whatever the hour. SubmittedBy is capped at
            // 256 characters.
            migrationBuilder.CreateTable(
                name: "AttendanceSubmissions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "uuid", nullable: false),
                    TermId = table.Column<Guid>(type: "uuid", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    SubmittedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    SubmittedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AttendanceSubmissions", x => x.Id);
                    // Submissions go with their class.
                    table.ForeignKey(
                        name: "FK_AttendanceSubmissions_ClassRooms_ClassRoomId",
                        column: x => x.ClassRoomId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Submissions are deleted with their school.
                    table.ForeignKey(
                        name: "FK_AttendanceSubmissions_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // No onDelete is given, so the migration builder's default of no action
                    // applies. Deleting a term is refused if submission rows still point at it by
                    // the end of that statement.
                    table.ForeignKey(
                        name: "FK_AttendanceSubmissions_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id");
                });

            // ClassSubjects links a class to a subject for one academic year. No unique index
            // covers the link, so the same pairing can be inserted twice for a year. Every one of
            // its four foreign keys cascades, so deleting any of the linked rows removes the link.
            migrationBuilder.CreateTable(
                name: "ClassSubjects",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "uuid", nullable: false),
                    SubjectId = table.Column<Guid>(type: "uuid", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ClassSubjects", x => x.Id);
                    // Links for a deleted academic year are removed with it.
                    table.ForeignKey(
                        name: "FK_ClassSubjects_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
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
                    // Deleting a subject removes its class links, but StudentAssessments can still
                    // block that delete.
                    table.ForeignKey(
                        name: "FK_ClassSubjects_Subjects_SubjectId",
                        column: x => x.SubjectId,
                        principalTable: "Subjects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Students are per school, with AdmissionNumber unique within a school. CurrentClassId
            // is required. DateOfBirth is a DateTime stored as timestamp with time zone.
            // IsArchived and ArchivedAt are separate columns, and the schema does not keep them in
            // step. The emergency contact fields and Address are required text.
            migrationBuilder.CreateTable(
                name: "Students",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    CurrentClassId = table.Column<Guid>(type: "uuid", nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    AdmissionNumber = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    FirstName = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    LastName = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    OtherNames = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    DateOfBirth = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    ImageUrl = table.Column<string>(type: "text", nullable: true),
                    Gender = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    PreviousSchool = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    BloodGroup = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: true),
                    MotherName = table.Column<string>(type: "text", nullable: true),
                    MotherNumber = table.Column<string>(type: "text", nullable: true),
                    FatherName = table.Column<string>(type: "text", nullable: true),
                    FatherNumber = table.Column<string>(type: "text", nullable: true),
                    Address = table.Column<string>(type: "text", nullable: false),
                    EmergencyName = table.Column<string>(type: "text", nullable: false),
                    EmergencyNumber = table.Column<string>(type: "text", nullable: false),
                    EmergencyRelationship = table.Column<string>(type: "text", nullable: false),
                    EmergencyAddress = table.Column<string>(type: "text", nullable: true),
                    WhatsAppNumber = table.Column<string>(type: "text", nullable: true),
                    Notes = table.Column<string>(type: "text", nullable: true),
                    IsArchived = table.Column<bool>(type: "boolean", nullable: false),
                    ArchivedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Students", x => x.Id);
                    // Restrict means a class cannot be deleted while any student's CurrentClassId
                    // still names it.
                    table.ForeignKey(
                        name: "FK_Students_ClassRooms_CurrentClassId",
                        column: x => x.CurrentClassId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Students cascade from Schools. Enrollments, StudentBills and FeePayments
                    // restrict on Students, so a student who has any of those rows cannot be
                    // deleted.
                    table.ForeignKey(
                        name: "FK_Students_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // FeeTemplateClasses is the many-to-many link between fee templates and classes, plus
            // SchoolId. No unique index covers the pair, so the same class can be linked to one
            // template twice. All three foreign keys cascade.
            migrationBuilder.CreateTable(
                name: "FeeTemplateClasses",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    FeeTemplateId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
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
                    // Deleting a fee template removes its class links.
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

            // Enrollments place a student in a class for one academic year. The unique index on
            // StudentId and AcademicYearId allows one enrollment per student per year, so a second
            // insert for the same pair fails. EnrollmentDate is a date without time. Attendance,
            // assessments, remarks and bills all hang off this table.
            migrationBuilder.CreateTable(
                name: "Enrollments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    StudentId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "uuid", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "uuid", nullable: false),
                    EnrollmentDate = table.Column<DateOnly>(type: "date", nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Enrollments", x => x.Id);
                    // Deleting the academic year cascades to its enrollments.
                    table.ForeignKey(
                        name: "FK_Enrollments_AcademicYears_AcademicYearId",
                        column: x => x.AcademicYearId,
                        principalTable: "AcademicYears",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a class cascades to its enrollments, which in turn can be blocked
                    // by StudentBills.
                    table.ForeignKey(
                        name: "FK_Enrollments_ClassRooms_ClassRoomId",
                        column: x => x.ClassRoomId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict from Schools, unlike most SchoolId links here.
                    table.ForeignKey(
                        name: "FK_Enrollments_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict means a student row cannot be deleted while any of its enrollments
                    // exist.
                    table.ForeignKey(
                        name: "FK_Enrollments_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // ParentClaimRequests holds a pending claim on a student by phone number, with a code
            // hash and expiry. PhoneNumber, ContactName and Relationship are required unbounded
            // text, and nothing ties PhoneNumber to an existing Parents row.
            migrationBuilder.CreateTable(
                name: "ParentClaimRequests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    StudentId = table.Column<Guid>(type: "uuid", nullable: false),
                    PhoneNumber = table.Column<string>(type: "text", nullable: false),
                    ContactName = table.Column<string>(type: "text", nullable: false),
                    Relationship = table.Column<string>(type: "text", nullable: false),
                    CodeHash = table.Column<string>(type: "text", nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ParentClaimRequests", x => x.Id);
                    // Claims are deleted with the student.
                    table.ForeignKey(
                        name: "FK_ParentClaimRequests_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ParentStudents is the link between parents and students. The unique index on
            // ParentId and StudentId stops the same pair from being linked twice. Relationship is
            // optional.
            migrationBuilder.CreateTable(
                name: "ParentStudents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ParentId = table.Column<Guid>(type: "uuid", nullable: false),
                    StudentId = table.Column<Guid>(type: "uuid", nullable: false),
                    Relationship = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ParentStudents", x => x.Id);
                    // Deleting a parent removes its links.
                    table.ForeignKey(
                        name: "FK_ParentStudents_Parents_ParentId",
                        column: x => x.ParentId,
                        principalTable: "Parents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a student removes its parent links.
                    table.ForeignKey(
                        name: "FK_ParentStudents_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // AttendanceRecords holds one mark per enrollment per date, enforced by the unique
            // index on EnrollmentId and Date. Status allows 20 characters and Note 500. TermId is
            // required, but the schema does not check that Date falls inside that term.
            migrationBuilder.CreateTable(
                name: "AttendanceRecords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    EnrollmentId = table.Column<Guid>(type: "uuid", nullable: false),
                    TermId = table.Column<Guid>(type: "uuid", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Note = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    MarkedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    MarkedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AttendanceRecords", x => x.Id);
                    // Deleting an enrollment deletes its attendance marks.
                    table.ForeignKey(
                        name: "FK_AttendanceRecords_Enrollments_EnrollmentId",
                        column: x => x.EnrollmentId,
                        principalTable: "Enrollments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Attendance marks go with their school.
                    table.ForeignKey(
                        name: "FK_AttendanceRecords_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict means a term with attendance marks cannot be deleted.
                    table.ForeignKey(
                        name: "FK_AttendanceRecords_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // StudentAssessments holds one row per enrollment, subject and term, through the
            // unique triple index below. ClassWork, Exam and TotalScore are nullable numeric(6,2),
            // and TotalScore is stored as written, not computed by the database. The submit,
            // approve, return and close columns are all nullable and independent; only Status is
            // required.
            migrationBuilder.CreateTable(
                name: "StudentAssessments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    EnrollmentId = table.Column<Guid>(type: "uuid", nullable: false),
                    SubjectId = table.Column<Guid>(type: "uuid", nullable: false),
                    TermId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClassWork = table.Column<decimal>(type: "numeric(6,2)", precision: 6, scale: 2, nullable: true),
                    Exam = table.Column<decimal>(type: "numeric(6,2)", precision: 6, scale: 2, nullable: true),
                    TotalScore = table.Column<decimal>(type: "numeric(6,2)", precision: 6, scale: 2, nullable: true),
                    AssessedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    SubmittedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    SubmittedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ApprovedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ApprovedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ReturnedReason = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    ClosedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ClosedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StudentAssessments", x => x.Id);
                    // Deleting an enrollment deletes its assessments.
                    table.ForeignKey(
                        name: "FK_StudentAssessments_Enrollments_EnrollmentId",
                        column: x => x.EnrollmentId,
                        principalTable: "Enrollments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Assessments go with their school.
                    table.ForeignKey(
                        name: "FK_StudentAssessments_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict means a subject with assessments cannot be deleted.
                    table.ForeignKey(
                        name: "FK_StudentAssessments_Subjects_SubjectId",
                        column: x => x.SubjectId,
                        principalTable: "Subjects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A term with assessments cannot be deleted either.
                    table.ForeignKey(
                        name: "FK_StudentAssessments_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // StudentBills holds one bill per enrollment, fee template and term through the unique
            // triple index, with BillNumber (at most 12 characters) unique within a school. All
            // money columns are bigint in minor units; the schema does not check that AmountDue
            // matches OriginalAmount, ExclusionAmount and AmountPaid. FeeCategoryName and
            // ClassName are copied text. CancelledAt and ExcludedAt are nullable.
            migrationBuilder.CreateTable(
                name: "StudentBills",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    EnrollmentId = table.Column<Guid>(type: "uuid", nullable: false),
                    StudentId = table.Column<Guid>(type: "uuid", nullable: false),
                    FeeTemplateId = table.Column<Guid>(type: "uuid", nullable: false),
                    TermId = table.Column<Guid>(type: "uuid", nullable: false),
                    BillNumber = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    FeeCategoryName = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    ClassName = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    OriginalAmount = table.Column<long>(type: "bigint", nullable: false),
                    AmountDue = table.Column<long>(type: "bigint", nullable: false),
                    AmountPaid = table.Column<long>(type: "bigint", nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    IsExcluded = table.Column<bool>(type: "boolean", nullable: false),
                    ExclusionAmount = table.Column<long>(type: "bigint", nullable: false),
                    ExclusionReason = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    ExcludedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CancellationReason = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CancelledAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // PostgreSQL keeps a system value named xmin on every row and changes it on
                    // each update. Marked as the row version, it lets EF Core add the loaded value
                    // to the WHERE clause of updates and deletes, so a bill changed elsewhere in
                    // the meantime makes the save report a concurrency conflict instead of
                    // silently overwriting.
                    table.PrimaryKey("PK_StudentBills", x => x.Id);
                    // Restrict means an enrollment with bills cannot be deleted, which also blocks
                    // the cascades from ClassRooms and AcademicYears into Enrollments.
                    table.ForeignKey(
                        name: "FK_StudentBills_Enrollments_EnrollmentId",
                        column: x => x.EnrollmentId,
                        principalTable: "Enrollments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A fee template that has bills cannot be deleted.
                    table.ForeignKey(
                        name: "FK_StudentBills_FeeTemplates_FeeTemplateId",
                        column: x => x.FeeTemplateId,
                        principalTable: "FeeTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Bills cascade from their school.
                    table.ForeignKey(
                        name: "FK_StudentBills_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A student with bills cannot be deleted.
                    table.ForeignKey(
                        name: "FK_StudentBills_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A term with bills cannot be deleted.
                    table.ForeignKey(
                        name: "FK_StudentBills_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // StudentRemarks holds one row per enrollment and term through the unique index below.
            // The text fields allow 500 characters each, and TeachersRemarks allows 1000. The
            // remarks follow the same submit, approve, return and close columns as
            // StudentAssessments, all nullable apart from Status.
            migrationBuilder.CreateTable(
                name: "StudentRemarks",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    EnrollmentId = table.Column<Guid>(type: "uuid", nullable: false),
                    TermId = table.Column<Guid>(type: "uuid", nullable: false),
                    Conduct = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    Interest = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    Attitude = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    TeachersRemarks = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    SubmittedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    SubmittedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ApprovedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ApprovedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ReturnedReason = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    ClosedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ClosedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StudentRemarks", x => x.Id);
                    // Deleting an enrollment deletes its remarks.
                    table.ForeignKey(
                        name: "FK_StudentRemarks_Enrollments_EnrollmentId",
                        column: x => x.EnrollmentId,
                        principalTable: "Enrollments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Remarks go with their school.
                    table.ForeignKey(
                        name: "FK_StudentRemarks_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A term with remarks cannot be deleted.
                    table.ForeignKey(
                        name: "FK_StudentRemarks_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // FeeAuditLogs records fee actions per school. StudentBillId is nullable so that
            // entries that are not about a bill, and entries whose bill is gone, can both be kept.
            // Amount and OldAmount are nullable bigint. Action allows 30 characters and Note 1000.
            migrationBuilder.CreateTable(
                name: "FeeAuditLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Action = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    StudentBillId = table.Column<Guid>(type: "uuid", nullable: true),
                    Actor = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    Amount = table.Column<long>(type: "bigint", nullable: true),
                    OldAmount = table.Column<long>(type: "bigint", nullable: true),
                    Note = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FeeAuditLogs", x => x.Id);
                    // Audit rows are deleted with their school.
                    table.ForeignKey(
                        name: "FK_FeeAuditLogs_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Set-null keeps the audit trail when a bill is deleted, with the bill
                    // reference cleared.
                    table.ForeignKey(
                        name: "FK_FeeAuditLogs_StudentBills_StudentBillId",
                        column: x => x.StudentBillId,
                        principalTable: "StudentBills",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // FeePayments records each payment against one bill and student. AmountPaid is a
            // required bigint in minor units, and PaymentDate is a date without time. Method is
            // required and ReferenceNo optional; neither is unique, so two payments may carry the
            // same reference.
            migrationBuilder.CreateTable(
                name: "FeePayments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    StudentBillId = table.Column<Guid>(type: "uuid", nullable: false),
                    StudentId = table.Column<Guid>(type: "uuid", nullable: false),
                    AmountPaid = table.Column<long>(type: "bigint", nullable: false),
                    PaymentDate = table.Column<DateOnly>(type: "date", nullable: false),
                    ReferenceNo = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    Method = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Note = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FeePayments", x => x.Id);
                    // Payments cascade from their school.
                    table.ForeignKey(
                        name: "FK_FeePayments_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict means a bill that has payments cannot be deleted.
                    table.ForeignKey(
                        name: "FK_FeePayments_StudentBills_StudentBillId",
                        column: x => x.StudentBillId,
                        principalTable: "StudentBills",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A student with payments cannot be deleted.
                    table.ForeignKey(
                        name: "FK_FeePayments_Students_StudentId",
                        column: x => x.StudentId,
                        principalTable: "Students",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Indexes begin here, after all the tables they cover exist. Most single-column ones
            // sit on foreign key columns, so lookups and the delete checks from the principal side
            // can seek instead of scanning.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityLogs_ActorUserId",
                table: "ActivityLogs",
                column: "ActorUserId");

            migrationBuilder.CreateIndex(
                name: "IX_ActivityLogs_AudienceUserId",
                table: "ActivityLogs",
                column: "AudienceUserId");

            migrationBuilder.CreateIndex(
                name: "IX_ActivityLogs_SchoolId",
                table: "ActivityLogs",
                column: "SchoolId");

            // Leading with SchoolId lets this index serve both the foreign key and a school's logs
            // in CreatedAt order, so no separate SchoolId index is needed.
            migrationBuilder.CreateIndex(
                name: "IX_AiCompletionLogs_SchoolId_CreatedAt",
                table: "AiCompletionLogs",
                columns: new[] { "SchoolId", "CreatedAt" });

            // This index serves queries for a school's active announcements and also covers the
            // SchoolId foreign key as its leading column.
            migrationBuilder.CreateIndex(
                name: "IX_Announcements_SchoolId_IsActive",
                table: "Announcements",
                columns: new[] { "SchoolId", "IsActive" });

            // Unique keys in AppInformation; nulls do not collide.
            migrationBuilder.CreateIndex(
                name: "IX_AppInformation_Key",
                table: "AppInformation",
                column: "Key",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AssessmentWeights_SchoolId",
                table: "AssessmentWeights",
                column: "SchoolId");

            // One attendance mark per enrollment per day. It also serves lookups by EnrollmentId
            // alone, because that is the leading column.
            migrationBuilder.CreateIndex(
                name: "IX_AttendanceRecords_EnrollmentId_Date",
                table: "AttendanceRecords",
                columns: new[] { "EnrollmentId", "Date" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AttendanceRecords_TermId",
                table: "AttendanceRecords",
                column: "TermId");

            // One submission per class per date; the leading ClassRoomId also serves the class
            // foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_AttendanceSubmissions_ClassRoomId_Date",
                table: "AttendanceSubmissions",
                columns: new[] { "ClassRoomId", "Date" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AttendanceSubmissions_SchoolId",
                table: "AttendanceSubmissions",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_AttendanceSubmissions_TermId",
                table: "AttendanceSubmissions",
                column: "TermId");

            // Session lookup by token hash is unique, so two sessions cannot share a hash.
            migrationBuilder.CreateIndex(
                name: "IX_AuthSessions_TokenHash",
                table: "AuthSessions",
                column: "TokenHash",
                unique: true);

            // This index is not unique, so one user can hold many sessions under the same scheme.
            migrationBuilder.CreateIndex(
                name: "IX_AuthSessions_UserId_Scheme",
                table: "AuthSessions",
                columns: new[] { "UserId", "Scheme" });

            migrationBuilder.CreateIndex(
                name: "IX_ClassRooms_SchoolId",
                table: "ClassRooms",
                column: "SchoolId");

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
                name: "IX_Enrollments_AcademicYearId",
                table: "Enrollments",
                column: "AcademicYearId");

            // This composite index leads with StudentId, so it also serves the student foreign key
            // and no separate StudentId index is created.
            migrationBuilder.CreateIndex(
                name: "IX_Enrollments_StudentId_AcademicYearId",
                table: "Enrollments",
                columns: new[] { "StudentId", "AcademicYearId" },
                unique: true);

            // Both FeeAuditLogs composites lead with SchoolId, so they cover the school foreign
            // key between them.
            migrationBuilder.CreateIndex(
                name: "IX_FeeAuditLogs_SchoolId_CreatedAt",
                table: "FeeAuditLogs",
                columns: new[] { "SchoolId", "CreatedAt" });

            // Serves a school's audit entries for one bill.
            migrationBuilder.CreateIndex(
                name: "IX_FeeAuditLogs_SchoolId_StudentBillId",
                table: "FeeAuditLogs",
                columns: new[] { "SchoolId", "StudentBillId" });

            // A bill-only lookup cannot use the school-first composite above, so the bill foreign
            // key gets its own index.
            migrationBuilder.CreateIndex(
                name: "IX_FeeAuditLogs_StudentBillId",
                table: "FeeAuditLogs",
                column: "StudentBillId");

            // Category names are unique per school. Varchar comparison is case-sensitive, so
            // "Tuition" and "tuition" are both accepted.
            migrationBuilder.CreateIndex(
                name: "IX_FeeCategories_SchoolId_Name",
                table: "FeeCategories",
                columns: new[] { "SchoolId", "Name" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_FeePayments_SchoolId_CreatedAt",
                table: "FeePayments",
                columns: new[] { "SchoolId", "CreatedAt" });

            migrationBuilder.CreateIndex(
                name: "IX_FeePayments_StudentBillId",
                table: "FeePayments",
                column: "StudentBillId");

            migrationBuilder.CreateIndex(
                name: "IX_FeePayments_StudentId",
                table: "FeePayments",
                column: "StudentId");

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

            // Grade labels are unique within one template. The seeded rows satisfy this, with nine
            // distinct grades per template.
            migrationBuilder.CreateIndex(
                name: "IX_GradingScaleTemplates_GradingSystemTemplateId_Grade",
                table: "GradingScaleTemplates",
                columns: new[] { "GradingSystemTemplateId", "Grade" },
                unique: true);

            // Grade labels are unique within one school grading system.
            migrationBuilder.CreateIndex(
                name: "IX_GradingScales_GradingSystemId_Grade",
                table: "GradingScales",
                columns: new[] { "GradingSystemId", "Grade" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_GradingScales_SchoolId",
                table: "GradingScales",
                column: "SchoolId");

            // Template names are unique across the whole table, so adding a template with either
            // seeded name fails.
            migrationBuilder.CreateIndex(
                name: "IX_GradingSystemTemplates_Name",
                table: "GradingSystemTemplates",
                column: "Name",
                unique: true);

            // System names are unique per school.
            migrationBuilder.CreateIndex(
                name: "IX_GradingSystems_SchoolId_Name",
                table: "GradingSystems",
                columns: new[] { "SchoolId", "Name" },
                unique: true);

            // Owner emails are unique across all groups, with case-sensitive matching.
            migrationBuilder.CreateIndex(
                name: "IX_GroupOwners_Email",
                table: "GroupOwners",
                column: "Email",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_GroupOwners_SchoolGroupId",
                table: "GroupOwners",
                column: "SchoolGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_ImpersonationAudits_SchoolId",
                table: "ImpersonationAudits",
                column: "SchoolId");

            // Serves listing impersonation audits by start time.
            migrationBuilder.CreateIndex(
                name: "IX_ImpersonationAudits_StartedAt",
                table: "ImpersonationAudits",
                column: "StartedAt");

            migrationBuilder.CreateIndex(
                name: "IX_Invoices_SchoolId",
                table: "Invoices",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_ParentClaimRequests_StudentId",
                table: "ParentClaimRequests",
                column: "StudentId");

            migrationBuilder.CreateIndex(
                name: "IX_ParentOtpRequests_ParentId",
                table: "ParentOtpRequests",
                column: "ParentId");

            // Prevents linking the same parent to the same student twice, and covers the ParentId
            // foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_ParentStudents_ParentId_StudentId",
                table: "ParentStudents",
                columns: new[] { "ParentId", "StudentId" },
                unique: true);

            // A student-only lookup cannot use the parent-first composite, so StudentId has its
            // own index.
            migrationBuilder.CreateIndex(
                name: "IX_ParentStudents_StudentId",
                table: "ParentStudents",
                column: "StudentId");

            // The filter makes this a partial index over rows with an email, so any number of
            // parents may have none while two parents cannot share one.
            migrationBuilder.CreateIndex(
                name: "IX_Parents_Email",
                table: "Parents",
                column: "Email",
                unique: true,
                filter: "\"Email\" IS NOT NULL");

            // Phone numbers are unique over all parents, with no filter, because PhoneNumber is
            // required.
            migrationBuilder.CreateIndex(
                name: "IX_Parents_PhoneNumber",
                table: "Parents",
                column: "PhoneNumber",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_PasswordResetRequests_SchoolUserId",
                table: "PasswordResetRequests",
                column: "SchoolUserId");

            migrationBuilder.CreateIndex(
                name: "IX_Plans_Code",
                table: "Plans",
                column: "Code",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_PlatformNotifications_CreatedAt",
                table: "PlatformNotifications",
                column: "CreatedAt");

            // Unique over non-null keys only, because PostgreSQL treats nulls as distinct here.
            migrationBuilder.CreateIndex(
                name: "IX_PlatformNotifications_DedupeKey",
                table: "PlatformNotifications",
                column: "DedupeKey",
                unique: true);

            // Platform emails are unique but case-sensitive.
            migrationBuilder.CreateIndex(
                name: "IX_PlatformUsers_Email",
                table: "PlatformUsers",
                column: "Email",
                unique: true);

            // The unique index limits each school to one payment subaccount row and also covers
            // the foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolPaystackSubaccounts_SchoolId",
                table: "SchoolPaystackSubaccounts",
                column: "SchoolId",
                unique: true);

            // Domain is nullable, so many schools may have none, while no two may share one.
            migrationBuilder.CreateIndex(
                name: "IX_Schools_Domain",
                table: "Schools",
                column: "Domain",
                unique: true);

            // School names are unique over the whole platform, not per group.
            migrationBuilder.CreateIndex(
                name: "IX_Schools_Name",
                table: "Schools",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Schools_PlanId",
                table: "Schools",
                column: "PlanId");

            migrationBuilder.CreateIndex(
                name: "IX_Schools_SchoolGroupId",
                table: "Schools",
                column: "SchoolGroupId");

            // Slugs are unique over all schools.
            migrationBuilder.CreateIndex(
                name: "IX_Schools_Slug",
                table: "Schools",
                column: "Slug",
                unique: true);

            // Staff FirstName and LastName have separate non-unique indexes, so a search on either
            // name can seek.
            migrationBuilder.CreateIndex(
                name: "IX_Staff_FirstName",
                table: "Staff",
                column: "FirstName");

            migrationBuilder.CreateIndex(
                name: "IX_Staff_LastName",
                table: "Staff",
                column: "LastName");

            // Employee numbers are unique per school; the leading SchoolId also covers the foreign
            // key.
            migrationBuilder.CreateIndex(
                name: "IX_Staff_SchoolId_EmployeeNumber",
                table: "Staff",
                columns: new[] { "SchoolId", "EmployeeNumber" },
                unique: true);

            // Serves finding files by expiry time, for example those that expire before a given
            // moment.
            migrationBuilder.CreateIndex(
                name: "IX_StoredFiles_ExpiresAt",
                table: "StoredFiles",
                column: "ExpiresAt");

            // One assessment per enrollment, subject and term; the leading EnrollmentId also
            // covers that foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_StudentAssessments_EnrollmentId_SubjectId_TermId",
                table: "StudentAssessments",
                columns: new[] { "EnrollmentId", "SubjectId", "TermId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_StudentAssessments_SubjectId",
                table: "StudentAssessments",
                column: "SubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_StudentAssessments_TermId",
                table: "StudentAssessments",
                column: "TermId");

            // One bill per enrollment, fee template and term, so billing the same template twice
            // in a term fails.
            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_EnrollmentId_FeeTemplateId_TermId",
                table: "StudentBills",
                columns: new[] { "EnrollmentId", "FeeTemplateId", "TermId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_FeeTemplateId",
                table: "StudentBills",
                column: "FeeTemplateId");

            // Bill numbers are unique per school, and the leading SchoolId covers the school
            // foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_SchoolId_BillNumber",
                table: "StudentBills",
                columns: new[] { "SchoolId", "BillNumber" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_StudentId",
                table: "StudentBills",
                column: "StudentId");

            migrationBuilder.CreateIndex(
                name: "IX_StudentBills_TermId",
                table: "StudentBills",
                column: "TermId");

            // One remark row per enrollment per term.
            migrationBuilder.CreateIndex(
                name: "IX_StudentRemarks_EnrollmentId_TermId",
                table: "StudentRemarks",
                columns: new[] { "EnrollmentId", "TermId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_StudentRemarks_TermId",
                table: "StudentRemarks",
                column: "TermId");

            migrationBuilder.CreateIndex(
                name: "IX_Students_CurrentClassId",
                table: "Students",
                column: "CurrentClassId");

            migrationBuilder.CreateIndex(
                name: "IX_Students_FirstName",
                table: "Students",
                column: "FirstName");

            migrationBuilder.CreateIndex(
                name: "IX_Students_LastName",
                table: "Students",
                column: "LastName");

            // Admission numbers are unique per school.
            migrationBuilder.CreateIndex(
                name: "IX_Students_SchoolId_AdmissionNumber",
                table: "Students",
                columns: new[] { "SchoolId", "AdmissionNumber" },
                unique: true);

            // Serves a school's students filtered by the archived flag and ordered by UpdatedAt;
            // in ascending order PostgreSQL sorts rows with a null UpdatedAt last.
            migrationBuilder.CreateIndex(
                name: "IX_Students_SchoolId_IsArchived_UpdatedAt",
                table: "Students",
                columns: new[] { "SchoolId", "IsArchived", "UpdatedAt" });

            migrationBuilder.CreateIndex(
                name: "IX_Subjects_SchoolId_SubjectName",
                table: "Subjects",
                columns: new[] { "SchoolId", "SubjectName" },
                unique: true);

            // Reference numbers are unique across all subscription payments.
            migrationBuilder.CreateIndex(
                name: "IX_SubscriptionPayments_ReferenceNo",
                table: "SubscriptionPayments",
                column: "ReferenceNo",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SubscriptionPayments_SchoolId",
                table: "SubscriptionPayments",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_Terms_AcademicYearId",
                table: "Terms",
                column: "AcademicYearId");

            migrationBuilder.CreateIndex(
                name: "IX_Terms_SchoolId",
                table: "Terms",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_Testimonials_SchoolId",
                table: "Testimonials",
                column: "SchoolId");

            migrationBuilder.CreateIndex(
                name: "IX_Testimonials_SchoolUserId",
                table: "Testimonials",
                column: "SchoolUserId");

            // One status row per worker name.
            migrationBuilder.CreateIndex(
                name: "IX_WorkerRuns_WorkerName",
                table: "WorkerRuns",
                column: "WorkerName",
                unique: true);

            // StudentRemarks' other indexes lead with EnrollmentId or TermId and cannot serve a
            // school-only filter, so SchoolId gets its own index.
            migrationBuilder.CreateIndex(
                            name: "IX_StudentRemarks_SchoolId",
                            table: "StudentRemarks",
                            column: "SchoolId");

            // The same reasoning applies to StudentAssessments, whose other indexes lead with
            // EnrollmentId, SubjectId or TermId.
            migrationBuilder.CreateIndex(
                            name: "IX_StudentAssessments_SchoolId",
                            table: "StudentAssessments",
                            column: "SchoolId");

            // Enrollments' composite index leads with StudentId, so the ClassRoomId foreign key
            // needs its own.
            migrationBuilder.CreateIndex(
                            name: "IX_Enrollments_ClassRoomId",
                            table: "Enrollments",
                            column: "ClassRoomId");

            // Enrollments' SchoolId foreign key likewise needs its own index.
            migrationBuilder.CreateIndex(
                            name: "IX_Enrollments_SchoolId",
                            table: "Enrollments",
                            column: "SchoolId");

            // AttendanceRecords' composite index leads with EnrollmentId, so SchoolId gets a
            // separate index.
            migrationBuilder.CreateIndex(
                            name: "IX_AttendanceRecords_SchoolId",
                            table: "AttendanceRecords",
                            column: "SchoolId");

            // Seeds two system grading templates with fixed ids, a fixed zero-offset creation
            // time, null UpdatedAt and null Config. The first has IsDefault false and the second
            // true; both have IsSystem true. These rows must go in before the band rows that
            // reference their ids.
            migrationBuilder.InsertData(
                table: "GradingSystemTemplates",
                columns: new[] { "Id", "Config", "CreatedAt", "Description", "IsDefault", "IsSystem", "Name", "Type", "UpdatedAt" },
                columnTypes: new[] { "uuid", "text", "timestamp with time zone", "character varying(500)", "boolean", "boolean", "character varying(100)", "character varying(50)", "timestamp with time zone" },
                values: new object[,]
                {
                    { new Guid("a0000000-0000-0000-0000-000000000001"), null, new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "West African Senior School Certificate Examination grading (A1-F9).", false, true, "WASSCE Grading", "WASSCE", null },
                    { new Guid("b0000000-0000-0000-0000-000000000001"), null, new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "Basic Education Certificate Examination grading (grades 1-9).", true, true, "BECE Grading", "BECE", null }
                });

            // Seeds nine bands for each template, Order 1 for the top band down to Order 9. Both
            // templates use the same score bounds: 80–100, 70–79, 65–69, 60–64, 55–59, 50–54,
            // 45–49, 40–44 and 0–39. They differ only in grade labels and wording. A score of 67
            // lies in the Order 3 row of either template.
            migrationBuilder.InsertData(
                table: "GradingScaleTemplates",
                columns: new[] { "Id", "CreatedAt", "Grade", "GradingSystemTemplateId", "Interpretation", "MaxScore", "MinScore", "Order", "Remark", "UpdatedAt" },
                columnTypes: new[] { "uuid", "timestamp with time zone", "character varying(10)", "uuid", "character varying(100)", "numeric(6,2)", "numeric(6,2)", "integer", "character varying(100)", "timestamp with time zone" },
                values: new object[,]
                {
                    { new Guid("a0000000-0000-0000-0000-000000000101"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "A1", new Guid("a0000000-0000-0000-0000-000000000001"), "Distinction", 100m, 80m, 1, "Excellent", null },
                    { new Guid("a0000000-0000-0000-0000-000000000102"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "B2", new Guid("a0000000-0000-0000-0000-000000000001"), "Higher Credit", 79m, 70m, 2, "Very Good", null },
                    { new Guid("a0000000-0000-0000-0000-000000000103"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "B3", new Guid("a0000000-0000-0000-0000-000000000001"), "Higher Credit", 69m, 65m, 3, "Good", null },
                    { new Guid("a0000000-0000-0000-0000-000000000104"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "C4", new Guid("a0000000-0000-0000-0000-000000000001"), "Credit", 64m, 60m, 4, "Credit", null },
                    { new Guid("a0000000-0000-0000-0000-000000000105"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "C5", new Guid("a0000000-0000-0000-0000-000000000001"), "Credit", 59m, 55m, 5, "Credit", null },
                    { new Guid("a0000000-0000-0000-0000-000000000106"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "C6", new Guid("a0000000-0000-0000-0000-000000000001"), "Credit", 54m, 50m, 6, "Credit", null },
                    { new Guid("a0000000-0000-0000-0000-000000000107"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "D7", new Guid("a0000000-0000-0000-0000-000000000001"), "Pass", 49m, 45m, 7, "Pass", null },
                    { new Guid("a0000000-0000-0000-0000-000000000108"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "E8", new Guid("a0000000-0000-0000-0000-000000000001"), "Pass", 44m, 40m, 8, "Pass", null },
                    { new Guid("a0000000-0000-0000-0000-000000000109"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "F9", new Guid("a0000000-0000-0000-0000-000000000001"), "Fail", 39m, 0m, 9, "Fail", null },
                    { new Guid("b0000000-0000-0000-0000-000000000101"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "1", new Guid("b0000000-0000-0000-0000-000000000001"), "Excellent", 100m, 80m, 1, "Highest", null },
                    { new Guid("b0000000-0000-0000-0000-000000000102"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "2", new Guid("b0000000-0000-0000-0000-000000000001"), "Very Good", 79m, 70m, 2, "Higher", null },
                    { new Guid("b0000000-0000-0000-0000-000000000103"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "3", new Guid("b0000000-0000-0000-0000-000000000001"), "Good", 69m, 65m, 3, "High", null },
                    { new Guid("b0000000-0000-0000-0000-000000000104"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "4", new Guid("b0000000-0000-0000-0000-000000000001"), "Credit", 64m, 60m, 4, "High Average", null },
                    { new Guid("b0000000-0000-0000-0000-000000000105"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "5", new Guid("b0000000-0000-0000-0000-000000000001"), "Credit", 59m, 55m, 5, "Average", null },
                    { new Guid("b0000000-0000-0000-0000-000000000106"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "6", new Guid("b0000000-0000-0000-0000-000000000001"), "Credit", 54m, 50m, 6, "Low Average", null },
                    { new Guid("b0000000-0000-0000-0000-000000000107"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "7", new Guid("b0000000-0000-0000-0000-000000000001"), "Pass", 49m, 45m, 7, "Low", null },
                    { new Guid("b0000000-0000-0000-0000-000000000108"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "8", new Guid("b0000000-0000-0000-0000-000000000001"), "Pass", 44m, 40m, 8, "Lower", null },
                    { new Guid("b0000000-0000-0000-0000-000000000109"), new DateTimeOffset(new DateTime(2026, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "9", new Guid("b0000000-0000-0000-0000-000000000001"), "Fail", 39m, 0m, 9, "Lowest", null }
                });

            // TermAttendanceClosures is created after the seed data. It depends only on Terms,
            // which already exists at this point. ClosedAt is required and ClosedBy optional.
            migrationBuilder.CreateTable(
                name: "TermAttendanceClosures",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    TermId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClosedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    ClosedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TermAttendanceClosures", x => x.Id);
                    // Deleting a term deletes its closure row.
                    table.ForeignKey(
                        name: "FK_TermAttendanceClosures_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The unique TermId index allows at most one closure per term, so closing a term twice
            // needs an update, not an insert.
            migrationBuilder.CreateIndex(
                name: "IX_TermAttendanceClosures_TermId",
                table: "TermAttendanceClosures",
                column: "TermId",
                unique: true);

            // Created last, this unique index on the citext Email column makes school-user emails
            // unique across all schools, ignoring letter case.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolUsers_Email",
                table: "SchoolUsers",
                column: "Email",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops every table Up creates, dependents before principals, so no drop meets a
            // foreign key from a table that still exists. Indexes and seeded rows go with their
            // tables.
            migrationBuilder.DropTable(
                name: "AiCompletionLogs");

            migrationBuilder.DropTable(
                name: "GroupOwners");

            migrationBuilder.DropTable(
                name: "ActivityLogs");

            migrationBuilder.DropTable(
                name: "Alerts");

            migrationBuilder.DropTable(
                name: "Announcements");

            migrationBuilder.DropTable(
                name: "AppInformation");

            migrationBuilder.DropTable(
                name: "AssessmentWeights");

            // Attendance records are dropped before Enrollments and Terms, which they reference.
            migrationBuilder.DropTable(
                name: "AttendanceRecords");

            migrationBuilder.DropTable(
                name: "AttendanceSubmissions");

            migrationBuilder.DropTable(
                name: "AuthSessions");

            migrationBuilder.DropTable(
                name: "ClassSubjects");

            migrationBuilder.DropTable(
                name: "FeeAuditLogs");

            // FeePayments and FeeAuditLogs are dropped before StudentBills, which both reference.
            migrationBuilder.DropTable(
                name: "FeePayments");

            migrationBuilder.DropTable(
                name: "FeeProblems");

            migrationBuilder.DropTable(
                name: "FeeTemplateClasses");

            migrationBuilder.DropTable(
                name: "GradingScales");

            // The seeded band rows go here, ahead of their template table.
            migrationBuilder.DropTable(
                name: "GradingScaleTemplates");

            migrationBuilder.DropTable(
                name: "ImpersonationAudits");

            migrationBuilder.DropTable(
                name: "Invoices");

            migrationBuilder.DropTable(
                name: "ParentClaimRequests");

            migrationBuilder.DropTable(
                name: "ParentOtpRequests");

            migrationBuilder.DropTable(
                name: "ParentStudents");

            migrationBuilder.DropTable(
                name: "PasswordResetRequests");

            migrationBuilder.DropTable(
                name: "PlatformNotifications");

            migrationBuilder.DropTable(
                name: "PlatformUsers");

            migrationBuilder.DropTable(
                name: "SchoolOnboardingRequests");

            migrationBuilder.DropTable(
                name: "SchoolPaystackSubaccounts");

            migrationBuilder.DropTable(
                name: "SmsTopupPurchases");

            migrationBuilder.DropTable(
                name: "Staff");

            migrationBuilder.DropTable(
                name: "StoredFiles");

            migrationBuilder.DropTable(
                name: "StudentAssessments");

            migrationBuilder.DropTable(
                name: "StudentRemarks");

            migrationBuilder.DropTable(
                name: "SubjectTemplates");

            migrationBuilder.DropTable(
                name: "SubscriptionPayments");

            // TermAttendanceClosures is dropped before Terms, which it references.
            migrationBuilder.DropTable(
                name: "TermAttendanceClosures");

            migrationBuilder.DropTable(
                name: "Testimonials");

            migrationBuilder.DropTable(
                name: "WorkerRuns");

            // StudentBills can be dropped now that payments and audit logs are gone, and before
            // Enrollments, FeeTemplates, Students and Terms.
            migrationBuilder.DropTable(
                name: "StudentBills");

            migrationBuilder.DropTable(
                name: "GradingSystems");

            // The seeded template rows are removed with this table.
            migrationBuilder.DropTable(
                name: "GradingSystemTemplates");

            migrationBuilder.DropTable(
                name: "Parents");

            migrationBuilder.DropTable(
                name: "Subjects");

            // SchoolUsers goes after ActivityLogs, PasswordResetRequests and Testimonials, which
            // referenced it.
            migrationBuilder.DropTable(
                name: "SchoolUsers");

            // Enrollments goes after attendance, assessments, remarks and bills.
            migrationBuilder.DropTable(
                name: "Enrollments");

            migrationBuilder.DropTable(
                name: "FeeTemplates");

            // Students goes after Enrollments, ParentClaimRequests, ParentStudents and
            // FeePayments.
            migrationBuilder.DropTable(
                name: "Students");

            migrationBuilder.DropTable(
                name: "FeeCategories");

            // Terms goes after every table that referenced it, including FeeTemplates and
            // AttendanceSubmissions.
            migrationBuilder.DropTable(
                name: "Terms");

            migrationBuilder.DropTable(
                name: "ClassRooms");

            // AcademicYears goes after Terms, Enrollments, FeeTemplates and ClassSubjects.
            migrationBuilder.DropTable(
                name: "AcademicYears");

            // Schools goes after every table with a SchoolId foreign key.
            migrationBuilder.DropTable(
                name: "Schools");

            migrationBuilder.DropTable(
                name: "Plans");

            // SchoolGroups and Plans go last because Schools referenced them. The citext extension
            // enabled at the start of Up stays installed.
            migrationBuilder.DropTable(
                name: "SchoolGroups");
        }
    }
}
