/*
 * Builds the Entity Framework Core model for a PostgreSQL database that holds the school entities
 * and the assessment entities in one schema, and exposes them as query roots. The constructor
 * takes typed options. OnModelCreating enables the citext extension, then passes one shared
 * ModelBuilder through a fixed sequence of static Configure methods. Each of those methods sets
 * column lengths, enum-to-text conversions, decimal precision, relationships with their delete
 * rules, and indexes for one area. The set properties are thin wrappers over Set<T>() and keep no
 * state of their own. EF Core builds the model once and caches it, so a change here reaches the
 * database only through a new migration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace ZalraNex.Database;

/// <summary>
/// EF Core database context. Implements IApplicationDbContext for the Application
/// layer and IDataProtectionKeyContext for Data Protection key storage.
/// </summary>
public partial class AppDbContext : DbContext, IApplicationDbContext, IDataProtectionKeyContext
{
    /// <summary>
    /// Taking the typed DbContextOptions&lt;AppDbContext&gt; lets dependency injection resolve this
    /// context's options separately from other contexts. The provider, connection and any pooling
    /// are chosen where the options are built, not here.
    /// </summary>
    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options) { }

    /// <summary>
    /// EF Core calls this when it first builds the model for this context type and reuses the
    /// result for later instances. Code here runs once per process, not per request or query, so it
    /// must not read per-tenant or per-request state.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder builder)
    {
        // The base implementation runs first, so any setting it makes can be overridden by the
        // explicit configuration that follows; fluent settings made later win.
        base.OnModelCreating(builder);

        // School user emails are compared case-insensitively through citext.
        builder.HasPostgresExtension("citext");

        // Every Configure call receives the same builder and adds to one model. If two of these
        // calls set the same property, index or relationship, the value from the later call in
        // this sequence is the one kept.
        ConfigureSchools(builder);
        ConfigureUsers(builder);
        ConfigureAcademics(builder);
        ConfigureFees(builder);
        ConfigureGrading(builder);
        ConfigureStaffPayrollProfiles(builder);
        ConfigurePayroll(builder);
        ConfigureHubtelBankChannels(builder);
        ConfigureExpenses(builder);
        ConfigureInventory(builder);
        // Configures both the assessment entities that have set properties below and many that are
        // reached only through builder.Entity<T>(); the builder call alone adds a type to the
        // model.
        ConfigureAssess(builder);
        ConfigureStatusPage(builder);
    }

    /// <summary>
    /// Each set is a getter-only expression over Set&lt;T&gt;(). EF Core does not assign these
    /// properties, and repeated reads return the same cached set for this context instance. EF Core
    /// still finds public DbSet properties by convention and adds their entity types to the model.
    /// Removing a line can take the entity out of the model unless a navigation or explicit
    /// configuration still reaches it, and the next migration would then drop its table.
    /// </summary>
    public DbSet<School> Schools => Set<School>();
    public DbSet<AppInformation> AppInformation => Set<AppInformation>();
    public DbSet<Invoice> Invoices => Set<Invoice>();
    public DbSet<Plan> Plans => Set<Plan>();

    /// <summary>
    /// ASP.NET Core Data Protection key storage.
    /// </summary>
    public DbSet<DataProtectionKey> DataProtectionKeys => Set<DataProtectionKey>();
    /// <summary>
    /// The name, and the table name EF Core derives from it by convention, are part of the model.
    /// Renaming a set property can therefore show up as a table rename in the next migration.
    /// </summary>
    public DbSet<SchoolPaystackSubaccount> SchoolPaystackSubaccounts => Set<SchoolPaystackSubaccount>();
    /// <summary>
    /// Queries through this set read and write the PlatformUsers table, because ConfigureSchools
    /// renames the table with ToTable; the entity name and the table name differ on purpose of the
    /// mapping, not by convention.
    /// </summary>
    public DbSet<PlatformAdmin> PlatformAdmins => Set<PlatformAdmin>();
    /// <summary>
    /// These sets are exposed through IApplicationDbContext. Removing or renaming one here breaks
    /// that interface contract as well as any queries against it.
    /// </summary>
    public DbSet<SchoolUser> SchoolUsers => Set<SchoolUser>();
    /// <summary>
    /// Sessions are found by hashed token values; the unique and lookup indexes that make those
    /// searches possible are set in ConfigureUsers.
    /// </summary>
    public DbSet<AuthSession> AuthSessions => Set<AuthSession>();
    public DbSet<SchoolOnboardingRequest> SchoolOnboardingRequests => Set<SchoolOnboardingRequest>();
    public DbSet<PasswordResetRequest> PasswordResetRequests => Set<PasswordResetRequest>();
    public DbSet<ImpersonationAudit> ImpersonationAudits => Set<ImpersonationAudit>();
    public DbSet<Parent> Parents => Set<Parent>();
    public DbSet<ParentStudent> ParentStudents => Set<ParentStudent>();
    public DbSet<ParentOtpRequest> ParentOtpRequests => Set<ParentOtpRequest>();
    public DbSet<ParentClaimRequest> ParentClaimRequests => Set<ParentClaimRequest>();
    public DbSet<WhatsAppSession> WhatsAppSessions => Set<WhatsAppSession>();
    public DbSet<Student> Students => Set<Student>();
    /// <summary>
    /// The property shares its name with its entity type. Inside this class, a bare Staff in an
    /// expression binds to the property, not the type.
    /// </summary>
    public DbSet<Staff> Staff => Set<Staff>();
    public DbSet<ClassRoom> ClassRooms => Set<ClassRoom>();
    public DbSet<Subject> Subjects => Set<Subject>();
    public DbSet<SubjectTemplate> SubjectTemplates => Set<SubjectTemplate>();
    public DbSet<AcademicYear> AcademicYears => Set<AcademicYear>();
    public DbSet<Term> Terms => Set<Term>();
    public DbSet<ClassSubject> ClassSubjects => Set<ClassSubject>();
    public DbSet<TimetablePeriodGroup> TimetablePeriodGroups => Set<TimetablePeriodGroup>();
    public DbSet<TimetablePeriod> TimetablePeriods => Set<TimetablePeriod>();
    public DbSet<TimetableSlot> TimetableSlots => Set<TimetableSlot>();
    public DbSet<TimetableSlotAlertLog> TimetableSlotAlertLogs => Set<TimetableSlotAlertLog>();
    public DbSet<Enrollment> Enrollments => Set<Enrollment>();
    public DbSet<FeeCategory> FeeCategories => Set<FeeCategory>();
    public DbSet<FeeTemplate> FeeTemplates => Set<FeeTemplate>();
    public DbSet<FeeTemplateClass> FeeTemplateClasses => Set<FeeTemplateClass>();
    /// <summary>
    /// Bills carry a shadow row-version property named xmin, configured in ConfigureFees. It has no
    /// CLR property, so code can read it only through the change tracker, for example
    /// Entry(bill).Property("xmin").
    /// </summary>
    public DbSet<StudentBill> StudentBills => Set<StudentBill>();
    /// <summary>
    /// Each payment points at one StudentBill, and the bill exposes them as its Payments
    /// collection; that pairing is configured in ConfigureFees.
    /// </summary>
    public DbSet<FeePayment> FeePayments => Set<FeePayment>();
    /// <summary>
    /// Pending and settled fee payments are separate entity types, so each gets its own table.
    /// Moving a row from one state to the other means adding to one set and removing from the
    /// other, and both changes must be in the same SaveChanges call to commit together.
    /// </summary>
    public DbSet<PendingFeePayment> PendingFeePayments => Set<PendingFeePayment>();
    public DbSet<SchoolHubtelAccount> SchoolHubtelAccounts => Set<SchoolHubtelAccount>();
    public DbSet<FeeAuditLog> FeeAuditLogs => Set<FeeAuditLog>();
    public DbSet<AdmissionApplication> AdmissionApplications => Set<AdmissionApplication>();
    public DbSet<AdmissionFormPayment> AdmissionFormPayments => Set<AdmissionFormPayment>();
    public DbSet<AssessmentWeight> AssessmentWeights => Set<AssessmentWeight>();
    public DbSet<StudentAssessment> StudentAssessments => Set<StudentAssessment>();
    public DbSet<StudentRemark> StudentRemarks => Set<StudentRemark>();
    public DbSet<AttendanceRecord> AttendanceRecords => Set<AttendanceRecord>();
    public DbSet<AttendanceSubmission> AttendanceSubmissions => Set<AttendanceSubmission>();
    public DbSet<SmsLog> SmsLogs => Set<SmsLog>();
    public DbSet<Announcement> Announcements => Set<Announcement>();
    public DbSet<AiCompletionLog> AiCompletionLogs => Set<AiCompletionLog>();
    public DbSet<PracticeQuestion> PracticeQuestions => Set<PracticeQuestion>();
    public DbSet<SupportConversation> SupportConversations => Set<SupportConversation>();
    public DbSet<SupportMessage> SupportMessages => Set<SupportMessage>();
    public DbSet<GradingSystemTemplate> GradingSystemTemplates => Set<GradingSystemTemplate>();
    public DbSet<GradingScaleTemplate> GradingScaleTemplates => Set<GradingScaleTemplate>();
    public DbSet<GradingSystem> GradingSystems => Set<GradingSystem>();
    public DbSet<GradingScale> GradingScales => Set<GradingScale>();
    public DbSet<HubtelBankChannel> HubtelBankChannels => Set<HubtelBankChannel>();
    public DbSet<StaffPayrollProfile> StaffPayrollProfiles => Set<StaffPayrollProfile>();
    public DbSet<StatutoryRateTable> StatutoryRateTables => Set<StatutoryRateTable>();
    public DbSet<SchoolStatutoryRates> SchoolStatutoryRates => Set<SchoolStatutoryRates>();
    public DbSet<PayrollRun> PayrollRuns => Set<PayrollRun>();
    public DbSet<PayslipLine> PayslipLines => Set<PayslipLine>();
    public DbSet<PayrollScheduleSettings> PayrollScheduleSettings => Set<PayrollScheduleSettings>();
    public DbSet<PayrollActionCodeRequest> PayrollActionCodeRequests => Set<PayrollActionCodeRequest>();
    public DbSet<SchoolAdminContactChangeAuthorization> SchoolAdminContactChangeAuthorizations => Set<SchoolAdminContactChangeAuthorization>();
    public DbSet<PendingSchoolAdminContactChange> PendingSchoolAdminContactChanges => Set<PendingSchoolAdminContactChange>();
    public DbSet<StaffLoan> StaffLoans => Set<StaffLoan>();
    public DbSet<StaffLoanRepayment> StaffLoanRepayments => Set<StaffLoanRepayment>();
    public DbSet<StatutoryPaymentRecord> StatutoryPaymentRecords => Set<StatutoryPaymentRecord>();
    public DbSet<StatutoryPaymentRecordRun> StatutoryPaymentRecordRuns => Set<StatutoryPaymentRecordRun>();
    public DbSet<HubtelTransaction> HubtelTransactions => Set<HubtelTransaction>();
    public DbSet<HubtelSavedRecipient> HubtelSavedRecipients => Set<HubtelSavedRecipient>();
    public DbSet<SchoolWallet> SchoolWallets => Set<SchoolWallet>();
    public DbSet<SchoolWalletEntry> SchoolWalletEntries => Set<SchoolWalletEntry>();
    public DbSet<SchoolTransferRequest> SchoolTransferRequests => Set<SchoolTransferRequest>();
    public DbSet<SchoolTransferRequestLine> SchoolTransferRequestLines => Set<SchoolTransferRequestLine>();
    /// <summary>
    /// Like every set here, this one is only a query root; nothing in this class filters by school.
    /// Any tenant scoping has to be applied by the caller or by model configuration.
    /// </summary>
    public DbSet<StoredFile> StoredFiles => Set<StoredFile>();
    public DbSet<SubscriptionPayment> SubscriptionPayments => Set<SubscriptionPayment>();
    public DbSet<SmsTopupPurchase> SmsTopupPurchases => Set<SmsTopupPurchase>();
    public DbSet<LiteLicence> LiteLicences => Set<LiteLicence>();
    public DbSet<LiteActivation> LiteActivations => Set<LiteActivation>();
    public DbSet<Testimonial> Testimonials => Set<Testimonial>();
    public DbSet<ActivityLog> ActivityLogs => Set<ActivityLog>();
    public DbSet<Alert> Alerts => Set<Alert>();
    public DbSet<WorkerRun> WorkerRuns => Set<WorkerRun>();
    public DbSet<PlatformNotification> PlatformNotifications => Set<PlatformNotification>();
    public DbSet<FeeProblem> FeeProblems => Set<FeeProblem>();
    public DbSet<ExpenseCategory> ExpenseCategories => Set<ExpenseCategory>();
    public DbSet<Expense> Expenses => Set<Expense>();
    public DbSet<InventoryCategory> InventoryCategories => Set<InventoryCategory>();
    public DbSet<InventoryItem> InventoryItems => Set<InventoryItem>();
    public DbSet<InventoryItemVariant> InventoryItemVariants => Set<InventoryItemVariant>();
    public DbSet<InventoryStockAdjustment> InventoryStockAdjustments => Set<InventoryStockAdjustment>();
    public DbSet<InventoryDispersalRecord> InventoryDispersalRecords => Set<InventoryDispersalRecord>();
    public DbSet<InventoryOrder> InventoryOrders => Set<InventoryOrder>();
    public DbSet<Certificate> Certificates => Set<Certificate>();
    public DbSet<ExamCandidate> ExamCandidates => Set<ExamCandidate>();
    public DbSet<AuthorizedPickupPerson> AuthorizedPickupPersons => Set<AuthorizedPickupPerson>();
    public DbSet<VisitorLogEntry> VisitorLogEntries => Set<VisitorLogEntry>();
    public DbSet<SchoolGroup> SchoolGroups => Set<SchoolGroup>();
    public DbSet<GroupOwner> GroupOwners => Set<GroupOwner>();
    public DbSet<AnnouncementRead> AnnouncementReads => Set<AnnouncementRead>();
    public DbSet<PushDevice> PushDevices => Set<PushDevice>();
    public DbSet<TwoFactorCredential> TwoFactorCredentials => Set<TwoFactorCredential>();
    public DbSet<SchoolDataExportRequest> SchoolDataExportRequests => Set<SchoolDataExportRequest>();
    public DbSet<ClassReportCardBulkJob> ClassReportCardBulkJobs => Set<ClassReportCardBulkJob>();
    public DbSet<SchoolCensusSupplement> SchoolCensusSupplements => Set<SchoolCensusSupplement>();

    /// <summary>
    /// Deletion requests and their code requests are separate sets. Neither one alone implies the
    /// other exists.
    /// </summary>
    public DbSet<SchoolDeletionRequest> SchoolDeletionRequests => Set<SchoolDeletionRequest>();
    public DbSet<SchoolDeletionCodeRequest> SchoolDeletionCodeRequests => Set<SchoolDeletionCodeRequest>();

    public DbSet<PendingSchoolUserEmailChange> PendingSchoolUserEmailChanges => Set<PendingSchoolUserEmailChange>();

    /// <summary>
    /// This set begins the assessment entities. They share this context, so they share its
    /// connection, transactions and migrations with the school entities above.
    /// </summary>
    public DbSet<TenantSlug> TenantSlugs => Set<TenantSlug>();
    public DbSet<AssessPlan> AssessPlans => Set<AssessPlan>();
    public DbSet<AssessSeatPack> AssessSeatPacks => Set<AssessSeatPack>();
    public DbSet<AssessAiPack> AssessAiPacks => Set<AssessAiPack>();
    public DbSet<AssessAiUsage> AssessAiUsages => Set<AssessAiUsage>();
    public DbSet<AssessApplication> AssessApplications => Set<AssessApplication>();
    public DbSet<AssessAuditLog> AssessAuditLogs => Set<AssessAuditLog>();
    public DbSet<AssessPasswordResetRequest> AssessPasswordResetRequests => Set<AssessPasswordResetRequest>();
    public DbSet<AssessLoginCode> AssessLoginCodes => Set<AssessLoginCode>();
    public DbSet<AssessEmailChangeRequest> AssessEmailChangeRequests => Set<AssessEmailChangeRequest>();
    public DbSet<AssessPaper> AssessPapers => Set<AssessPaper>();
    public DbSet<AssessFormTemplate> AssessFormTemplates => Set<AssessFormTemplate>();
    public DbSet<AssessBankQuestion> AssessBankQuestions => Set<AssessBankQuestion>();
    public DbSet<AssessQuestion> AssessQuestions => Set<AssessQuestion>();
    public DbSet<AssessSitting> AssessSittings => Set<AssessSitting>();
    public DbSet<AssessSittingField> AssessSittingFields => Set<AssessSittingField>();
    public DbSet<AssessCandidate> AssessCandidates => Set<AssessCandidate>();
    /// <summary>
    /// Attempts, their details and their answers are listed as independent sets. Saving them in one
    /// SaveChanges call lets EF Core order the inserts by any relationships configured in the
    /// model.
    /// </summary>
    public DbSet<AssessAttempt> AssessAttempts => Set<AssessAttempt>();
    public DbSet<AssessAttemptDetail> AssessAttemptDetails => Set<AssessAttemptDetail>();
    public DbSet<AssessAnswer> AssessAnswers => Set<AssessAnswer>();

    /// <summary>
    /// Configures the platform-level entities: schools with their plans, invoices and payment
    /// subaccounts, platform admins, onboarding and impersonation records, licences, notifications
    /// and the school lifecycle requests. Each entity is configured in its own lambda, and the
    /// relationships all point at School, Plan, SchoolGroup or SchoolUser.
    /// </summary>
    private static void ConfigureSchools(ModelBuilder builder)
    {
        builder.Entity<School>(school =>
        {
            // HasMaxLength becomes a character varying(n) column in PostgreSQL. EF Core does not
            // check string lengths before saving, so a 501-character address reaches the database
            // and the whole SaveChanges fails there.
            school.Property(s => s.Address).HasMaxLength(500);
            school.Property(s => s.AdminEmail).HasMaxLength(256);
            school.Property(s => s.AdminPhone).HasMaxLength(50);
            // HasConversion<string>() stores the enum member name as text instead of its number.
            // Renaming a member changes the text written from then on, and rows still holding the
            // old name no longer convert back on read.
            school.Property(s => s.AdmissionOptionalFields).HasConversion<string>().HasMaxLength(150);
            // A database default applies to inserts that omit the column, and to existing rows
            // when a migration adds the column.
            school.Property(s => s.AttendanceAbsentPushEnabled).HasDefaultValue(true);
            school.Property(s => s.AttendanceAbsentSmsEnabled).HasDefaultValue(false);
            school.Property(s => s.Domain).HasMaxLength(255);
            school.Property(s => s.Email).HasMaxLength(256);
            school.Property(s => s.LogoUrl).HasMaxLength(500);
            school.Property(s => s.Motto).HasMaxLength(255);
            // Name is plain character varying, so comparisons and the unique index below are
            // case-sensitive: "Alpha" and "alpha" count as different names.
            school.Property(s => s.Name).HasMaxLength(200);
            school.Property(s => s.NotificationEmail).HasMaxLength(256);
            school.Property(s => s.NotificationPhone).HasMaxLength(10);
            school.Property(s => s.Phone).HasMaxLength(50);
            school.Property(s => s.PrimaryColor).HasMaxLength(9);
            school.Property(s => s.SecondaryColor).HasMaxLength(9);
            school.Property(s => s.ShowPositionOnReportCard).HasDefaultValue(true);
            school.Property(s => s.Slug).HasMaxLength(63);
            // The 20-character cap applies to the stored member name; a member whose name is
            // longer than 20 characters cannot be saved in this column.
            school.Property(s => s.SubscriptionStatus).HasConversion<string>().HasMaxLength(20);
            // Deleting a Plan leaves its schools in place and sets their PlanId to null.
            // WithMany() has no collection on Plan, so the link can be followed only from
            // School.PlanRef.
            school.HasOne(s => s.PlanRef).WithMany().HasForeignKey(s => s.PlanId).OnDelete(DeleteBehavior.SetNull);
            // Deleting a SchoolGroup keeps its schools and clears SchoolGroupId; the group has no
            // collection of schools to navigate.
            school.HasOne(s => s.SchoolGroup).WithMany().HasForeignKey(s => s.SchoolGroupId).OnDelete(DeleteBehavior.SetNull);
            // A second school with the same Domain fails on insert. PostgreSQL unique indexes
            // still admit many rows whose Domain is null, so schools without a domain do not
            // collide.
            school.HasIndex(s => s.Domain).IsUnique();
            school.HasIndex(s => s.Name).IsUnique();
            // Slug is unique across all schools, so the index, not application code, is the final
            // guard when two onboardings pick the same slug at once.
            school.HasIndex(s => s.Slug).IsUnique();
        });

        // At most one row per Key; inserting a row whose Key already exists fails, so a value
        // change has to update the existing row.
        builder.Entity<AppInformation>().HasIndex(i => i.Key).IsUnique();
        // Invoices outlive their school: deleting the school keeps each invoice with SchoolId set
        // to null.
        builder.Entity<Invoice>().HasOne(i => i.School).WithMany().HasForeignKey(i => i.SchoolId).OnDelete(DeleteBehavior.SetNull);

        builder.Entity<Plan>(plan =>
        {
            // Precision 10 with scale 2 allows up to eight digits before the point, so the largest
            // value is 99999999.99. PostgreSQL rounds extra decimals on write, so 12.345 is stored
            // as 12.35.
            plan.Property(p => p.AmountMajor).HasPrecision(10, 2);
            // A jsonb column makes PostgreSQL parse the text on write, so malformed JSON fails the
            // save. jsonb does not keep the original whitespace or key order when read back.
            plan.Property(p => p.AvailableFeaturesJson).HasColumnType("jsonb");
            plan.Property(p => p.Code).HasMaxLength(20);
            plan.Property(p => p.Name).HasMaxLength(50);
            plan.Property(p => p.NotAvailableFeaturesJson).HasColumnType("jsonb");
            // Plan codes are unique across all plans and limited to 20 characters.
            plan.HasIndex(p => p.Code).IsUnique();
        });

        builder.Entity<SchoolPaystackSubaccount>(subaccount =>
        {
            subaccount.Property(s => s.AccountName).HasMaxLength(200);
            subaccount.Property(s => s.AccountNumber).HasMaxLength(50);
            subaccount.Property(s => s.AccountType).HasMaxLength(10);
            subaccount.Property(s => s.AddedBy).HasMaxLength(256);
            subaccount.Property(s => s.BankCode).HasMaxLength(20);
            subaccount.Property(s => s.BankName).HasMaxLength(200);
            subaccount.Property(s => s.PrimaryContactEmail).HasMaxLength(256);
            subaccount.Property(s => s.PrimaryContactName).HasMaxLength(200);
            subaccount.Property(s => s.SubaccountCode).HasMaxLength(100);
            // A one-to-one link with the foreign key on the subaccount; deleting the school
            // deletes its subaccount row in the database as well.
            subaccount.HasOne(s => s.School).WithOne().HasForeignKey<SchoolPaystackSubaccount>(s => s.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // The unique index allows at most one subaccount per school; a second insert for the
            // same SchoolId fails.
            subaccount.HasIndex(s => s.SchoolId).IsUnique();
        });

        builder.Entity<PlatformAdmin>(admin =>
        {
            admin.Property(a => a.Email).HasMaxLength(256);
            // A new admin row that omits IsOwner gets false from the database default.
            admin.Property(a => a.IsOwner).HasDefaultValue(false);
            admin.Property(a => a.Name).HasMaxLength(200);
            // Roles are stored by enum name, so the role text in the table is readable and ties
            // the data to the enum's member names.
            admin.Property(a => a.Role).HasConversion<string>().HasMaxLength(20);
            // A database default of true for TwoFactorRequired applies to inserts that leave the
            // column out and to existing rows when the column is added.
            admin.Property(a => a.TwoFactorRequired).HasDefaultValue(true);
            // Overrides the table name derived from the set, so the entity PlatformAdmin lives in
            // PlatformUsers.
            admin.ToTable("PlatformUsers");
            // Admin emails are unique but compared case-sensitively, since this column is not
            // citext.
            admin.HasIndex(a => a.Email).IsUnique();
        });

        // Onboarding requests have no foreign key to School, and their Name and Slug carry no
        // unique index here, so their values are checked against School only when code does so.
        builder.Entity<SchoolOnboardingRequest>(request =>
        {
            request.Property(r => r.Address).HasMaxLength(500);
            request.Property(r => r.AdminEmail).HasMaxLength(256);
            request.Property(r => r.AdminPhone).HasMaxLength(50);
            request.Property(r => r.CodeHash).HasMaxLength(64);
            request.Property(r => r.Email).HasMaxLength(256);
            request.Property(r => r.Motto).HasMaxLength(255);
            request.Property(r => r.Name).HasMaxLength(200);
            request.Property(r => r.Phone).HasMaxLength(50);
            request.Property(r => r.Slug).HasMaxLength(63);
        });

        builder.Entity<ImpersonationAudit>(audit =>
        {
            audit.Property(a => a.PlatformAdminEmail).HasMaxLength(256);
            audit.Property(a => a.SchoolName).HasMaxLength(200);
            audit.Property(a => a.SchoolUserEmail).HasMaxLength(256);
            // Both indexes are non-unique and serve lookups by school and by start time; one
            // school can have any number of impersonation audits.
            audit.HasIndex(a => a.SchoolId);
            audit.HasIndex(a => a.StartedAt);
        });

        builder.Entity<SchoolGroup>(group =>
        {
            group.Property(g => g.Name).HasMaxLength(200);
            group.Property(g => g.OwnerEmail).HasMaxLength(256);
            group.Property(g => g.OwnerName).HasMaxLength(200);
            group.Property(g => g.OwnerPhone).HasMaxLength(50);
        });

        // One GroupOwner row per email; a second owner with the same exact email fails on insert.
        builder.Entity<GroupOwner>().HasIndex(o => o.Email).IsUnique();

        builder.Entity<LiteLicence>(licence =>
        {
            licence.Property(l => l.BuyerName).HasMaxLength(200);
            licence.Property(l => l.Currency).HasMaxLength(3);
            licence.Property(l => l.Email).HasMaxLength(256);
            licence.Property(l => l.IssuedBy).HasMaxLength(200);
            licence.Property(l => l.LicenceKey).HasMaxLength(40);
            licence.Property(l => l.Note).HasMaxLength(500);
            licence.Property(l => l.Phone).HasMaxLength(32);
            licence.Property(l => l.Reference).HasMaxLength(64);
            licence.Property(l => l.SchoolName).HasMaxLength(200);
            // The default is written through the string conversion, so the column's database
            // default is the text name of the Purchase member, not its number.
            licence.Property(l => l.Source).HasConversion<string>().HasMaxLength(16).HasDefaultValue(LiteLicenceSource.Purchase);
            // As a concurrency token, Status is added to the WHERE clause of each update. If two
            // requests both read Active and one saves Revoked first, the second update matches
            // zero rows and SaveChanges throws DbUpdateConcurrencyException.
            licence.Property(l => l.Status).HasConversion<string>().HasMaxLength(16).IsConcurrencyToken();
            licence.HasIndex(l => l.Email);
            // Each licence key maps to exactly one licence; lookups by key can rely on getting at
            // most one row.
            licence.HasIndex(l => l.LicenceKey).IsUnique();
            // Reference is unique, so recording the same external reference twice fails with a
            // unique violation instead of creating a second licence.
            licence.HasIndex(l => l.Reference).IsUnique();
        });

        builder.Entity<LiteActivation>(activation =>
        {
            activation.Property(a => a.AppVersion).HasMaxLength(32);
            activation.Property(a => a.FingerprintHash).HasMaxLength(128);
            // This composite index is not unique, so the same licence and installation pair can
            // appear in more than one activation row.
            activation.HasIndex(a => new { a.LicenceId, a.InstallationId });
        });

        builder.Entity<Testimonial>(testimonial =>
        {
            testimonial.Property(t => t.Status).HasConversion<string>().HasMaxLength(20);
            // Testimonials have no navigations; deleting the school removes its testimonials,
            // while deleting the author only clears SchoolUserId.
            testimonial.HasOne<School>().WithMany().HasForeignKey(t => t.SchoolId).OnDelete(DeleteBehavior.Cascade);
            testimonial.HasOne<SchoolUser>().WithMany().HasForeignKey(t => t.SchoolUserId).OnDelete(DeleteBehavior.SetNull);
        });

        builder.Entity<ActivityLog>(log =>
        {
            // A log row is removed with its school but kept when either referenced user is
            // deleted; the two user links are told apart only by their foreign key properties,
            // since neither has a navigation.
            log.HasOne<School>().WithMany().HasForeignKey(l => l.SchoolId).OnDelete(DeleteBehavior.Cascade);
            log.HasOne<SchoolUser>().WithMany().HasForeignKey(l => l.ActorUserId).OnDelete(DeleteBehavior.SetNull);
            log.HasOne<SchoolUser>().WithMany().HasForeignKey(l => l.AudienceUserId).OnDelete(DeleteBehavior.SetNull);
        });

        builder.Entity<Alert>(alert =>
        {
            // Dispatch status is stored as the enum name and indexed, so filtering pending alerts
            // compares text values.
            alert.Property(a => a.DispatchStatus).HasConversion<string>().HasMaxLength(20);
            alert.Property(a => a.Message).HasMaxLength(500);
            alert.Property(a => a.TargetType).HasConversion<string>().HasMaxLength(20);
            alert.HasIndex(a => a.CreatedAt);
            alert.HasIndex(a => a.DispatchStatus);
            alert.HasIndex(a => a.TargetType);
        });

        // One WorkerRun row per worker name; each worker updates its own row instead of adding a
        // new one on every run.
        builder.Entity<WorkerRun>().HasIndex(r => r.WorkerName).IsUnique();

        builder.Entity<PlatformNotification>(notification =>
        {
            notification.Property(n => n.DedupeKey).HasMaxLength(200);
            notification.Property(n => n.Kind).HasMaxLength(50);
            notification.Property(n => n.Message).HasMaxLength(1000);
            notification.Property(n => n.Title).HasMaxLength(200);
            notification.HasIndex(n => n.CreatedAt);
            // A second notification with the same DedupeKey fails on insert, which is how a
            // repeated notification is turned away at the database.
            notification.HasIndex(n => n.DedupeKey).IsUnique();
        });

        builder.Entity<SchoolDataExportRequest>(request =>
        {
            request.Property(r => r.FailureReason).HasMaxLength(1000);
            request.Property(r => r.RequestedByEmail).HasMaxLength(256);
            request.Property(r => r.RequestedByName).HasMaxLength(200);
            request.Property(r => r.Status).HasConversion<string>().HasMaxLength(20);
            // Restrict means deleting a school fails in the database while any export request
            // still references it.
            request.HasOne<School>().WithMany().HasForeignKey(r => r.SchoolId).OnDelete(DeleteBehavior.Restrict);
            // The index leads with SchoolId, so it serves queries that filter by school, or by
            // school and status, but not status alone.
            request.HasIndex(r => new { r.SchoolId, r.Status });
        });

        builder.Entity<SchoolCensusSupplement>(supplement =>
        {
            supplement.Property(s => s.UpdatedBy).HasMaxLength(256);
            // The supplement is deleted when either its school or its academic year is deleted.
            supplement.HasOne(s => s.AcademicYear).WithMany().HasForeignKey(s => s.AcademicYearId).OnDelete(DeleteBehavior.Cascade);
            supplement.HasOne<School>().WithMany().HasForeignKey(s => s.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // At most one census supplement per school per academic year; a second save for the
            // same pair fails.
            supplement.HasIndex(s => new { s.SchoolId, s.AcademicYearId }).IsUnique();
        });

        builder.Entity<SchoolDeletionRequest>(request =>
        {
            request.Property(r => r.FailureReason).HasMaxLength(1000);
            request.Property(r => r.Origin).HasConversion<string>().HasMaxLength(20);
            request.Property(r => r.Status).HasConversion<string>().HasMaxLength(20);
            // Unlike export requests, deletion requests cascade, so removing the school removes
            // them too.
            request.HasOne<School>().WithMany().HasForeignKey(r => r.SchoolId).OnDelete(DeleteBehavior.Cascade);
            request.HasIndex(r => new { r.SchoolId, r.Status });
        });

        // The code requests and the contact-change records below all cascade from School and have
        // no navigation on either side.
        builder.Entity<SchoolDeletionCodeRequest>().HasOne<School>().WithMany().HasForeignKey(r => r.SchoolId).OnDelete(DeleteBehavior.Cascade);
        builder.Entity<SchoolAdminContactChangeAuthorization>().HasOne<School>().WithMany().HasForeignKey(a => a.SchoolId).OnDelete(DeleteBehavior.Cascade);
        builder.Entity<PendingSchoolAdminContactChange>().HasOne<School>().WithMany().HasForeignKey(c => c.SchoolId).OnDelete(DeleteBehavior.Cascade);
    }

    /// <summary>
    /// Configures user identity and access: school users, auth sessions, password resets,
    /// two-factor credentials, email changes, parents with their student links and sessions, and
    /// the relationships that tie them to schools, staff and students.
    /// </summary>
    private static void ConfigureUsers(ModelBuilder builder)
    {
        builder.Entity<SchoolUser>(user =>
        {
            user.Property(u => u.Email).HasMaxLength(256).HasColumnType("citext");
            // Invitation status is stored as text limited to 20 characters.
            user.Property(u => u.InvitationStatus).HasConversion<string>().HasMaxLength(20);
            user.Property(u => u.Name).HasMaxLength(200);
            user.Property(u => u.Role).HasConversion<string>().HasMaxLength(20);
            // Restrict means a school row cannot be deleted while any user still references it;
            // users have to be removed first.
            user.HasOne<School>().WithMany().HasForeignKey(u => u.SchoolId).OnDelete(DeleteBehavior.Restrict);
            // Deleting a staff record keeps the user account and clears its StaffId.
            user.HasOne(u => u.Staff).WithMany().HasForeignKey(u => u.StaffId).OnDelete(DeleteBehavior.SetNull);
            // Because Email is citext, two users of one school cannot differ only by letter case.
            // The same email may still exist in two different schools.
            user.HasIndex(u => new { u.SchoolId, u.Email }).IsUnique();
            // The filter keeps null StaffId rows out of the index, so only linked users are
            // checked: one staff record can be linked to at most one user.
            user.HasIndex(u => u.StaffId).IsUnique().HasFilter("\"StaffId\" IS NOT NULL");
        });

        builder.Entity<AuthSession>(session =>
        {
            session.Property(s => s.Client).HasMaxLength(20);
            session.Property(s => s.PreviousRefreshTokenHash).HasMaxLength(64);
            session.Property(s => s.RefreshTokenHash).HasMaxLength(64);
            session.Property(s => s.Scheme).HasMaxLength(50);
            session.Property(s => s.TokenHash).HasMaxLength(64);
            // Lookups by expiry let expired sessions be found without a full table scan.
            session.HasIndex(s => s.ExpiresAt);
            // Non-unique, so looking up a session by the refresh token hash it replaced is indexed
            // without requiring those old hashes to be unique.
            session.HasIndex(s => s.PreviousRefreshTokenHash);
            session.HasIndex(s => s.RefreshExpiresAt);
            // Only sessions with a refresh token are in this index, and no two of them may share a
            // refresh token hash.
            session.HasIndex(s => s.RefreshTokenHash).IsUnique().HasFilter("\"RefreshTokenHash\" IS NOT NULL");
            // Every session has a distinct token hash; a lookup by hash returns at most one
            // session.
            session.HasIndex(s => s.TokenHash).IsUnique();
            // Serves listing a user's sessions for one scheme; a user may hold many sessions per
            // scheme.
            session.HasIndex(s => new { s.UserId, s.Scheme });
        });

        builder.Entity<PasswordResetRequest>(request =>
        {
            request.Property(r => r.CodeHash).HasMaxLength(64);
            // Deleting a school user deletes that user's password reset requests.
            request.HasOne<SchoolUser>().WithMany().HasForeignKey(r => r.SchoolUserId).OnDelete(DeleteBehavior.Cascade);
        });

        builder.Entity<TwoFactorCredential>(credential =>
        {
            credential.Property(c => c.Scheme).HasMaxLength(50);
            credential.Property(c => c.SecretEncrypted).HasMaxLength(1000);
            // One credential per owner per scheme; saving a second one for the same pair fails, so
            // re-enrolment has to replace the existing row.
            credential.HasIndex(c => new { c.Scheme, c.OwnerId }).IsUnique();
        });

        // Pending email changes are deleted together with the user they belong to.
        builder.Entity<PendingSchoolUserEmailChange>().HasOne<SchoolUser>().WithMany().HasForeignKey(c => c.SchoolUserId).OnDelete(DeleteBehavior.Cascade);

        builder.Entity<Parent>(parent =>
        {
            parent.Property(p => p.Actor).HasMaxLength(200);
            parent.Property(p => p.Email).HasMaxLength(256);
            parent.Property(p => p.Name).HasMaxLength(200);
            // The stored password is a hash; the column holds at most 200 characters.
            parent.Property(p => p.PasswordHash).HasMaxLength(200);
            parent.Property(p => p.PhoneNumber).HasMaxLength(20);
            // Parents without an email are left out of the index, and those with one must each
            // have a distinct email, compared case-sensitively.
            parent.HasIndex(p => p.Email).IsUnique().HasFilter("\"Email\" IS NOT NULL");
            // Phone number has no filter, so every parent row is checked and two parents cannot
            // share a phone number.
            parent.HasIndex(p => p.PhoneNumber).IsUnique();
        });

        builder.Entity<ParentStudent>(link =>
        {
            // Deleting either the parent or the student deletes the links between them.
            link.HasOne<Parent>().WithMany().HasForeignKey(l => l.ParentId).OnDelete(DeleteBehavior.Cascade);
            link.HasOne<Student>().WithMany().HasForeignKey(l => l.StudentId).OnDelete(DeleteBehavior.Cascade);
            // One link per parent and student.
            link.HasIndex(l => new { l.ParentId, l.StudentId }).IsUnique();
        });

        // OTP requests go with their parent, and claim requests go with their student.
        builder.Entity<ParentOtpRequest>().HasOne<Parent>().WithMany().HasForeignKey(r => r.ParentId).OnDelete(DeleteBehavior.Cascade);
        builder.Entity<ParentClaimRequest>().HasOne<Student>().WithMany().HasForeignKey(r => r.StudentId).OnDelete(DeleteBehavior.Cascade);

        builder.Entity<WhatsAppSession>(session =>
        {
            // Sessions survive deletion of the parent or the active student; the matching foreign
            // key is set to null instead.
            session.HasOne<Parent>().WithMany().HasForeignKey(s => s.ParentId).OnDelete(DeleteBehavior.SetNull);
            session.HasOne<Student>().WithMany().HasForeignKey(s => s.ActiveStudentId).OnDelete(DeleteBehavior.SetNull);
            // One conversation per phone number.
            session.HasIndex(s => s.PhoneNumber).IsUnique();
        });
    }

    /// <summary>
    /// Configures the academic side of a school: students, staff, classes, subjects, years, terms,
    /// timetables, enrollments, admissions, assessment scores, remarks, attendance, report jobs,
    /// announcements, AI logs, practice questions, support chat and SMS logs.
    /// </summary>
    private static void ConfigureAcademics(ModelBuilder builder)
    {
        builder.Entity<Student>(student =>
        {
            student.Property(s => s.AdmissionNumber).HasMaxLength(50);
            student.Property(s => s.BloodGroup).HasMaxLength(10);
            student.Property(s => s.FirstName).HasMaxLength(100);
            student.Property(s => s.Gender).HasMaxLength(20);
            student.Property(s => s.LastName).HasMaxLength(100);
            student.Property(s => s.OtherNames).HasMaxLength(100);
            student.Property(s => s.PreviousSchool).HasMaxLength(200);
            student.Property(s => s.Religion).HasMaxLength(50);
            // Student status is stored by enum name, which keeps the (SchoolId, Status) index
            // below comparing text values.
            student.Property(s => s.Status).HasConversion<string>().HasMaxLength(20);
            // A class room cannot be deleted while any student has it as the current class.
            student.HasOne(s => s.CurrentClass).WithMany().HasForeignKey(s => s.CurrentClassId).OnDelete(DeleteBehavior.Restrict);
            // Deleting the school deletes its students in the database.
            student.HasOne<School>().WithMany().HasForeignKey(s => s.SchoolId).OnDelete(DeleteBehavior.Cascade);
            student.HasIndex(s => s.FirstName);
            student.HasIndex(s => s.LastName);
            // Admission numbers are unique within a school and may repeat across schools.
            student.HasIndex(s => new { s.SchoolId, s.AdmissionNumber }).IsUnique();
            student.HasIndex(s => new { s.SchoolId, s.CurrentClassId });
            // Column order matters: this index serves queries filtering by school, then archive
            // flag, then ordering or ranging on UpdatedAt.
            student.HasIndex(s => new { s.SchoolId, s.IsArchived, s.UpdatedAt });
            student.HasIndex(s => new { s.SchoolId, s.Status });
        });

        builder.Entity<Staff>(staff =>
        {
            staff.Property(s => s.EmployeeNumber).HasMaxLength(50);
            staff.Property(s => s.FirstName).HasMaxLength(100);
            staff.Property(s => s.Gender).HasMaxLength(20);
            staff.Property(s => s.HighestQualification).HasMaxLength(100);
            staff.Property(s => s.LastName).HasMaxLength(100);
            staff.Property(s => s.Status).HasConversion<string>().HasMaxLength(20);
            staff.HasOne<School>().WithMany().HasForeignKey(s => s.SchoolId).OnDelete(DeleteBehavior.Cascade);
            staff.HasIndex(s => s.FirstName);
            staff.HasIndex(s => s.LastName);
            // Employee numbers are unique per school; two schools may use the same one.
            staff.HasIndex(s => new { s.SchoolId, s.EmployeeNumber }).IsUnique();
            staff.HasIndex(s => new { s.SchoolId, s.Status });
        });

        builder.Entity<ClassRoom>(room =>
        {
            room.HasOne<School>().WithMany().HasForeignKey(r => r.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // Deleting a period group keeps the class rooms and clears their
            // TimetablePeriodGroupId.
            room.HasOne(r => r.TimetablePeriodGroup).WithMany().HasForeignKey(r => r.TimetablePeriodGroupId).OnDelete(DeleteBehavior.SetNull);
        });

        builder.Entity<Subject>(subject =>
        {
            subject.Property(s => s.SubjectCode).HasMaxLength(20);
            subject.Property(s => s.SubjectName).HasMaxLength(100);
            subject.HasOne<School>().WithMany().HasForeignKey(s => s.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // Subject names are unique within a school but compared case-sensitively, so "Maths"
            // and "maths" can both exist.
            subject.HasIndex(s => new { s.SchoolId, s.SubjectName }).IsUnique();
        });

        builder.Entity<AcademicYear>(year =>
        {
            // Years are deleted with their school; the filtered index below is the only limit on
            // them.
            year.HasOne<School>().WithMany().HasForeignKey(y => y.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // At most one current academic year per school; the other years of the school are not
            // limited by this index.
            year.HasIndex(y => y.SchoolId).IsUnique().HasFilter("\"IsCurrent\" = true");
        });

        // Terms cascade from the school and have no navigation back to it.
        builder.Entity<Term>().HasOne<School>().WithMany().HasForeignKey(t => t.SchoolId).OnDelete(DeleteBehavior.Cascade);

        builder.Entity<ClassSubject>(subject =>
        {
            subject.HasOne<School>().WithMany().HasForeignKey(s => s.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // Removing the teacher leaves the class subject in place with TeacherId null.
            subject.HasOne(s => s.Teacher).WithMany().HasForeignKey(s => s.TeacherId).OnDelete(DeleteBehavior.SetNull);
        });

        builder.Entity<TimetablePeriodGroup>().HasOne<School>().WithMany().HasForeignKey(g => g.SchoolId).OnDelete(DeleteBehavior.Cascade);

        builder.Entity<TimetablePeriod>(period =>
        {
            // A new period that omits IsTeachingPeriod is stored as a teaching period.
            period.Property(p => p.IsTeachingPeriod).HasDefaultValue(true);
            period.Property(p => p.Name).HasMaxLength(50);
            // Order defaults to 0, so periods inserted without an explicit order all share the
            // first position.
            period.Property(p => p.Order).HasDefaultValue(0);
            period.HasOne<School>().WithMany().HasForeignKey(p => p.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // The index serves reading a group's periods in Order; it is not unique, so two
            // periods can share an Order.
            period.HasIndex(p => new { p.TimetablePeriodGroupId, p.Order });
        });

        builder.Entity<TimetableSlot>(slot =>
        {
            slot.Property(s => s.RoomLabel).HasMaxLength(100);
            slot.HasOne<School>().WithMany().HasForeignKey(s => s.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // A period cannot be deleted while any timetable slot uses it.
            slot.HasOne(s => s.TimetablePeriod).WithMany().HasForeignKey(s => s.TimetablePeriodId).OnDelete(DeleteBehavior.Restrict);
            // In one term a class has at most one slot per weekday and period; a clashing insert
            // fails on this index.
            slot.HasIndex(s => new { s.TermId, s.ClassRoomId, s.DayOfWeek, s.TimetablePeriodId }).IsUnique();
        });

        builder.Entity<TimetableSlotAlertLog>(log =>
        {
            log.HasOne<School>().WithMany().HasForeignKey(l => l.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // One reminder per slot per day.
            log.HasIndex(l => new { l.TimetableSlotId, l.Date }).IsUnique();
        });

        builder.Entity<Enrollment>(enrollment =>
        {
            enrollment.Property(e => e.Status).HasConversion<string>().HasMaxLength(20);
            // Enrollments block deletion of their school in the database, even though they cascade
            // from their student.
            enrollment.HasOne<School>().WithMany().HasForeignKey(e => e.SchoolId).OnDelete(DeleteBehavior.Restrict);
            // This pairs Enrollment.Student with Student.Enrollments, so both navigations describe
            // one relationship instead of two.
            enrollment.HasOne(e => e.Student).WithMany(s => s.Enrollments).HasForeignKey(e => e.StudentId).OnDelete(DeleteBehavior.Cascade);
            enrollment.HasIndex(e => new { e.ClassRoomId, e.AcademicYearId });
            enrollment.HasIndex(e => new { e.SchoolId, e.AcademicYearId });
            // A student has at most one enrollment per academic year; a second enrollment for the
            // same year fails.
            enrollment.HasIndex(e => new { e.StudentId, e.AcademicYearId }).IsUnique();
        });

        builder.Entity<AdmissionApplication>(application =>
        {
            application.Property(a => a.Status).HasConversion<string>().HasMaxLength(20);
            application.HasOne<School>().WithMany().HasForeignKey(a => a.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // One-to-one with the key on the application; deleting the form payment keeps the
            // application and clears AdmissionFormPaymentId.
            application.HasOne(a => a.AdmissionFormPayment).WithOne(p => p.Application).HasForeignKey<AdmissionApplication>(a => a.AdmissionFormPaymentId).OnDelete(DeleteBehavior.SetNull);
        });

        builder.Entity<AdmissionFormPayment>(payment =>
        {
            payment.Property(p => p.PayerEmail).HasMaxLength(256);
            payment.Property(p => p.PayerPhone).HasMaxLength(20);
            payment.Property(p => p.ReferenceNo).HasMaxLength(100);
            payment.Property(p => p.Status).HasConversion<string>().HasMaxLength(20);
            payment.HasOne<School>().WithMany().HasForeignKey(p => p.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // Payment reference numbers are unique across all schools, not only within one.
            payment.HasIndex(p => p.ReferenceNo).IsUnique();
            payment.HasIndex(p => new { p.SchoolId, p.CreatedAt });
        });

        builder.Entity<AssessmentWeight>().HasOne<School>().WithMany().HasForeignKey(w => w.SchoolId).OnDelete(DeleteBehavior.Cascade);

        builder.Entity<StudentAssessment>(assessment =>
        {
            assessment.Property(a => a.ApprovedBy).HasMaxLength(256);
            // Precision 6 with scale 2 caps scores at 9999.99; the same limits apply to Exam and
            // TotalScore.
            assessment.Property(a => a.ClassWork).HasPrecision(6, 2);
            assessment.Property(a => a.ClosedBy).HasMaxLength(256);
            assessment.Property(a => a.Exam).HasPrecision(6, 2);
            assessment.Property(a => a.ReturnedReason).HasMaxLength(500);
            assessment.Property(a => a.Status).HasConversion<string>().HasMaxLength(20);
            assessment.Property(a => a.SubjectNameSnapshot).HasMaxLength(100);
            assessment.Property(a => a.SubmittedBy).HasMaxLength(256);
            assessment.Property(a => a.TotalScore).HasPrecision(6, 2);
            assessment.HasOne<School>().WithMany().HasForeignKey(a => a.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // A subject or term cannot be deleted while scores reference it.
            assessment.HasOne(a => a.Subject).WithMany().HasForeignKey(a => a.SubjectId).OnDelete(DeleteBehavior.Restrict);
            assessment.HasOne(a => a.Term).WithMany().HasForeignKey(a => a.TermId).OnDelete(DeleteBehavior.Restrict);
            // One score row per enrollment, subject and term; entering a second set of scores for
            // the same trio fails.
            assessment.HasIndex(a => new { a.EnrollmentId, a.SubjectId, a.TermId }).IsUnique();
            assessment.HasIndex(a => new { a.SchoolId, a.Status });
        });

        builder.Entity<StudentRemark>(remark =>
        {
            remark.Property(r => r.ApprovedBy).HasMaxLength(256);
            remark.Property(r => r.Attitude).HasMaxLength(500);
            remark.Property(r => r.ClosedBy).HasMaxLength(256);
            remark.Property(r => r.Conduct).HasMaxLength(500);
            remark.Property(r => r.Interest).HasMaxLength(500);
            remark.Property(r => r.ReturnedReason).HasMaxLength(500);
            remark.Property(r => r.Status).HasConversion<string>().HasMaxLength(20);
            remark.Property(r => r.SubmittedBy).HasMaxLength(256);
            remark.Property(r => r.TeachersRemarks).HasMaxLength(1000);
            remark.HasOne<School>().WithMany().HasForeignKey(r => r.SchoolId).OnDelete(DeleteBehavior.Cascade);
            remark.HasOne(r => r.Term).WithMany().HasForeignKey(r => r.TermId).OnDelete(DeleteBehavior.Restrict);
            // One remark row per enrollment per term.
            remark.HasIndex(r => new { r.EnrollmentId, r.TermId }).IsUnique();
            remark.HasIndex(r => new { r.SchoolId, r.Status });
        });

        builder.Entity<AttendanceRecord>(record =>
        {
            record.Property(r => r.MarkedBy).HasMaxLength(256);
            record.Property(r => r.Note).HasMaxLength(500);
            record.Property(r => r.Status).HasConversion<string>().HasMaxLength(20);
            record.HasOne<School>().WithMany().HasForeignKey(r => r.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // Terms referenced by attendance records cannot be deleted.
            record.HasOne(r => r.Term).WithMany().HasForeignKey(r => r.TermId).OnDelete(DeleteBehavior.Restrict);
            // One attendance record per enrollment per day.
            record.HasIndex(r => new { r.EnrollmentId, r.Date }).IsUnique();
            record.HasIndex(r => new { r.SchoolId, r.Date });
        });

        builder.Entity<AttendanceSubmission>(submission =>
        {
            submission.Property(s => s.SubmittedBy).HasMaxLength(256);
            submission.HasOne<ClassRoom>().WithMany().HasForeignKey(s => s.ClassRoomId).OnDelete(DeleteBehavior.Cascade);
            submission.HasOne<School>().WithMany().HasForeignKey(s => s.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // ClientSetNull clears TermId only on submissions the context is tracking; in the
            // database the constraint takes no action, so deleting a term that untracked
            // submissions still reference fails.
            submission.HasOne<Term>().WithMany().HasForeignKey(s => s.TermId).OnDelete(DeleteBehavior.ClientSetNull);
            // One attendance submission per class per day.
            submission.HasIndex(s => new { s.ClassRoomId, s.Date }).IsUnique();
        });

        builder.Entity<ClassReportCardBulkJob>(job =>
        {
            job.Property(j => j.FailureReason).HasMaxLength(1000);
            job.Property(j => j.RequestedByName).HasMaxLength(200);
            job.Property(j => j.Status).HasConversion<string>().HasMaxLength(20);
            // Report card jobs cascade from the school and are indexed for lookups by school and
            // status.
            job.HasOne<School>().WithMany().HasForeignKey(j => j.SchoolId).OnDelete(DeleteBehavior.Cascade);
            job.HasIndex(j => new { j.SchoolId, j.Status });
        });

        builder.Entity<Announcement>(announcement =>
        {
            // Body is limited to 120 characters and Title to 40; longer text fails when saved.
            announcement.Property(a => a.Body).HasMaxLength(120);
            announcement.Property(a => a.Category).HasConversion<string>().HasMaxLength(20);
            announcement.Property(a => a.CreatedBy).HasMaxLength(256);
            announcement.Property(a => a.TargetType).HasConversion<string>().HasMaxLength(20);
            announcement.Property(a => a.Title).HasMaxLength(40);
            announcement.HasOne<School>().WithMany().HasForeignKey(a => a.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // Deleting a subject keeps its announcements and clears their SubjectId.
            announcement.HasOne(a => a.Subject).WithMany().HasForeignKey(a => a.SubjectId).OnDelete(DeleteBehavior.SetNull);
            announcement.HasIndex(a => new { a.SchoolId, a.IsActive });
        });

        builder.Entity<AiCompletionLog>(log =>
        {
            log.Property(l => l.Feature).HasMaxLength(60);
            log.Property(l => l.RequestedBy).HasMaxLength(256);
            log.HasOne<School>().WithMany().HasForeignKey(l => l.SchoolId).OnDelete(DeleteBehavior.Cascade);
            log.HasIndex(l => new { l.SchoolId, l.CreatedAt });
        });

        builder.Entity<PracticeQuestion>(question =>
        {
            question.Property(q => q.CreatedBy).HasMaxLength(256);
            question.Property(q => q.Level).HasConversion<string>().HasMaxLength(10);
            question.Property(q => q.PublishedBy).HasMaxLength(256);
            question.Property(q => q.Status).HasConversion<string>().HasMaxLength(20);
            question.Property(q => q.Subject).HasMaxLength(100);
            question.Property(q => q.Topic).HasMaxLength(200);
            question.Property(q => q.Type).HasConversion<string>().HasMaxLength(20);
            // Practice questions have no school foreign key here; the index leads with Status,
            // then Subject, then Level, matching queries that filter in that order.
            question.HasIndex(q => new { q.Status, q.Subject, q.Level });
        });

        builder.Entity<SupportConversation>(conversation =>
        {
            conversation.Property(c => c.Title).HasMaxLength(200);
            conversation.HasOne<School>().WithMany().HasForeignKey(c => c.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // Deleting a school user deletes that user's support conversations.
            conversation.HasOne(c => c.SchoolUser).WithMany().HasForeignKey(c => c.SchoolUserId).OnDelete(DeleteBehavior.Cascade);
            // Serves listing one user's conversations by latest message.
            conversation.HasIndex(c => new { c.SchoolUserId, c.LastMessageAt });
        });

        builder.Entity<SupportMessage>(message =>
        {
            message.Property(m => m.Role).HasConversion<string>().HasMaxLength(20);
            // Messages are indexed by conversation and time for reading a thread in order.
            message.HasIndex(m => new { m.ConversationId, m.CreatedAt });
        });

        builder.Entity<SmsLog>(log =>
        {
            log.Property(l => l.MessageType).HasMaxLength(60);
            log.Property(l => l.Recipient).HasMaxLength(20);
            // SMS logs are kept when their school is deleted, with SchoolId set to null.
            log.HasOne<School>().WithMany().HasForeignKey(l => l.SchoolId).OnDelete(DeleteBehavior.SetNull);
            log.HasIndex(l => new { l.SchoolId, l.SentAt });
        });
    }

    /// <summary>
    /// Configures fee setup and collection: categories, templates, student bills with their
    /// optimistic concurrency check, payments, the per-school payment account and the fee audit
    /// trail.
    /// </summary>
    private static void ConfigureFees(ModelBuilder builder)
    {
        builder.Entity<FeeCategory>(category =>
        {
            category.Property(c => c.Description).HasMaxLength(500);
            category.Property(c => c.Name).HasMaxLength(100);
            category.HasOne<School>().WithMany().HasForeignKey(c => c.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // Fee category names are unique within a school, case-sensitively.
            category.HasIndex(c => new { c.SchoolId, c.Name }).IsUnique();
        });

        // Templates and their class links cascade from the school.
        builder.Entity<FeeTemplate>().HasOne<School>().WithMany().HasForeignKey(t => t.SchoolId).OnDelete(DeleteBehavior.Cascade);
        builder.Entity<FeeTemplateClass>().HasOne<School>().WithMany().HasForeignKey(c => c.SchoolId).OnDelete(DeleteBehavior.Cascade);

        builder.Entity<StudentBill>(bill =>
        {
            // Bill numbers are at most 12 characters; the unique index below makes each one
            // distinct within its school.
            bill.Property(b => b.BillNumber).HasMaxLength(12);
            bill.Property(b => b.CancellationReason).HasMaxLength(500);
            bill.Property(b => b.ClassName).HasMaxLength(100);
            bill.Property(b => b.ExclusionReason).HasMaxLength(500);
            bill.Property(b => b.FeeCategoryName).HasMaxLength(100);
            bill.Property(b => b.Status).HasConversion<string>().HasMaxLength(20);
            // xmin is PostgreSQL's system column that changes on every row update. As a row
            // version, EF compares it on each update, so if the bill changed after it was read,
            // SaveChanges matches zero rows and throws DbUpdateConcurrencyException instead of
            // overwriting.
            bill.Property<uint>("xmin").IsRowVersion();
            // Enrollment, fee template, student and term all use Restrict, so none of them can be
            // deleted while a bill references it.
            bill.HasOne(b => b.Enrollment).WithMany().HasForeignKey(b => b.EnrollmentId).OnDelete(DeleteBehavior.Restrict);
            bill.HasOne(b => b.FeeTemplate).WithMany().HasForeignKey(b => b.FeeTemplateId).OnDelete(DeleteBehavior.Restrict);
            bill.HasOne<School>().WithMany().HasForeignKey(b => b.SchoolId).OnDelete(DeleteBehavior.Cascade);
            bill.HasOne(b => b.Student).WithMany().HasForeignKey(b => b.StudentId).OnDelete(DeleteBehavior.Restrict);
            bill.HasOne(b => b.Term).WithMany().HasForeignKey(b => b.TermId).OnDelete(DeleteBehavior.Restrict);
            // A fee template bills one enrollment at most once per term; generating the same bill
            // twice fails on this index.
            bill.HasIndex(b => new { b.EnrollmentId, b.FeeTemplateId, b.TermId }).IsUnique();
            // The same bill number may appear in two schools, but not twice in one.
            bill.HasIndex(b => new { b.SchoolId, b.BillNumber }).IsUnique();
            bill.HasIndex(b => new { b.SchoolId, b.CreatedAt });
            bill.HasIndex(b => new { b.SchoolId, b.Status });
        });

        builder.Entity<FeePayment>(payment =>
        {
            payment.Property(p => p.Method).HasConversion<string>().HasMaxLength(20);
            payment.Property(p => p.Note).HasMaxLength(500);
            payment.Property(p => p.ReferenceNo).HasMaxLength(100);
            payment.HasOne<School>().WithMany().HasForeignKey(p => p.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // Pairs FeePayment.StudentBill with StudentBill.Payments; a bill with payments cannot
            // be deleted.
            payment.HasOne(p => p.StudentBill).WithMany(s => s.Payments).HasForeignKey(p => p.StudentBillId).OnDelete(DeleteBehavior.Restrict);
            payment.HasOne(p => p.Student).WithMany().HasForeignKey(p => p.StudentId).OnDelete(DeleteBehavior.Restrict);
            payment.HasIndex(p => new { p.SchoolId, p.CreatedAt });
        });

        builder.Entity<SchoolHubtelAccount>(account =>
        {
            account.Property(a => a.ApiKey).HasMaxLength(200);
            account.Property(a => a.DisbursementAccountNumber).HasMaxLength(200);
            account.Property(a => a.GraCertificateContentType).HasMaxLength(100);
            account.Property(a => a.GraCertificateFileName).HasMaxLength(260);
            account.Property(a => a.MerchantAccount).HasMaxLength(200);
            account.Property(a => a.RejectedReason).HasMaxLength(1000);
            account.Property(a => a.ReviewedByActor).HasMaxLength(256);
            account.Property(a => a.SchoolCertificateContentType).HasMaxLength(100);
            account.Property(a => a.SchoolCertificateFileName).HasMaxLength(260);
            account.Property(a => a.SubmittedByActor).HasMaxLength(256);
            // One-to-one with the key on the account; deleting the school deletes its payment
            // account.
            account.HasOne(a => a.School).WithOne().HasForeignKey<SchoolHubtelAccount>(a => a.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // At most one payment account per school.
            account.HasIndex(a => a.SchoolId).IsUnique();
        });

        builder.Entity<FeeAuditLog>(log =>
        {
            log.Property(l => l.Action).HasConversion<string>().HasMaxLength(30);
            log.Property(l => l.Actor).HasMaxLength(256);
            log.Property(l => l.Note).HasMaxLength(1000);
            log.HasOne<School>().WithMany().HasForeignKey(l => l.SchoolId).OnDelete(DeleteBehavior.Cascade);
            // Audit rows outlive the bill they describe; deleting the bill sets StudentBillId to
            // null.
            log.HasOne(l => l.StudentBill).WithMany().HasForeignKey(l => l.StudentBillId).OnDelete(DeleteBehavior.SetNull);
            log.HasIndex(l => new { l.SchoolId, l.CreatedAt });
            log.HasIndex(l => new { l.SchoolId, l.StudentBillId });
        });
    }

    /// <summary>
    /// Configures the assessment area: tenant slugs, plans and packs, accounts and organisations,
    /// papers, questions, sittings, candidates, attempts and answers, then payments, wallets,
    /// withdrawals, events, bookings, invoices and discounts. Most of these entities link by plain
    /// id columns with indexes; only some relationships are declared here.
    /// </summary>
    private static void ConfigureAssess(ModelBuilder builder)
    {
        builder.Entity<TenantSlug>(slug =>
        {
            // The tenant kind is stored by enum name in at most 20 characters.
            slug.Property(s => s.Kind).HasConversion<string>().HasMaxLength(20);
            // One registry row per slug, whatever kind of tenant holds it.
            slug.HasIndex(s => s.Slug).IsUnique();
        });

        builder.Entity<AssessPlan>(plan =>
        {
            // Price columns use precision 10 with scale 2, capping them at 99999999.99.
            plan.Property(p => p.AmountMajor).HasPrecision(10, 2);
            plan.Property(p => p.AnnualAmountMajor).HasPrecision(10, 2);
            plan.Property(p => p.BadgeText).HasMaxLength(30);
            plan.Property(p => p.Code).HasMaxLength(30);
            plan.Property(p => p.Description).HasMaxLength(300);
            plan.Property(p => p.ExtraPricesJson).HasColumnType("jsonb");
            plan.Property(p => p.Kind).HasConversion<string>().HasMaxLength(20);
            plan.Property(p => p.Name).HasMaxLength(50);
            plan.Property(p => p.OveragePerSeatMajor).HasPrecision(10, 2);
            plan.HasIndex(p => p.Code).IsUnique();
            // Serves listing active, public plans by SortOrder.
            plan.HasIndex(p => new { p.IsActive, p.IsPublic, p.SortOrder });
            // The filter keeps only active rows whose Kind text is Trial, so at most one active
            // trial plan can exist while other kinds are not limited. The filter compares against
            // the stored enum name, so renaming that member would leave it matching nothing.
            plan.HasIndex(p => p.Kind).IsUnique().HasFilter("\"Kind\" = 'Trial' AND \"IsActive\"");
            // Plan names must be unique as well as codes.
            plan.HasIndex(p => p.Name).IsUnique();
        });

        builder.Entity<AssessSeatPack>(pack =>
        {
            pack.Property(p => p.ExtraPricesJson).HasColumnType("jsonb");
            pack.Property(p => p.Name).HasMaxLength(60);
            pack.Property(p => p.PriceMajor).HasPrecision(10, 2);
            pack.HasIndex(p => new { p.IsActive, p.IsPublic, p.SortOrder });
            pack.HasIndex(p => p.Name).IsUnique();
        });

        builder.Entity<AssessAiPack>(pack =>
        {
            pack.Property(p => p.Name).HasMaxLength(60);
            pack.Property(p => p.PriceMajor).HasPrecision(10, 2);
        });

        builder.Entity<AssessAiUsage>(usage =>
        {
            usage.Property(u => u.Feature).HasMaxLength(40);
            usage.Property(u => u.Source).HasConversion<string>().HasMaxLength(10);
            // Serves usage totals per organisation over a time range.
            usage.HasIndex(u => new { u.OrganizationId, u.CreatedAt });
        });

        builder.Entity<AssessApplication>(application =>
        {
            application.Property(a => a.CodeHash).HasMaxLength(64);
            application.Property(a => a.ContactName).HasMaxLength(200);
            // Inserts that omit Country get the database default; the column holds two characters.
            application.Property(a => a.Country).HasMaxLength(2).HasDefaultValue("GH");
            application.Property(a => a.Details).HasMaxLength(1000);
            application.Property(a => a.Email).HasMaxLength(256);
            application.Property(a => a.OrganisationName).HasMaxLength(200);
            application.Property(a => a.PhoneCodeHash).HasMaxLength(64);
            application.Property(a => a.Phone).HasMaxLength(50);
            application.Property(a => a.Slug).HasMaxLength(63);
            application.Property(a => a.Usage).HasMaxLength(50);
            // Neither index is unique, so one email can have several applications.
            application.HasIndex(a => a.Email);
            application.HasIndex(a => a.ExpiresAt);
        });

        builder.Entity<AssessAuditLog>(log =>
        {
            log.Property(l => l.ActorEmail).HasMaxLength(256);
            log.Property(l => l.ActorName).HasMaxLength(200);
            log.Property(l => l.Country).HasMaxLength(2);
            log.Property(l => l.Event).HasMaxLength(60);
            log.Property(l => l.IpAddress).HasMaxLength(45);
            // Meta is capped at 2000 characters; a longer value fails the save.
            log.Property(l => l.Meta).HasMaxLength(2000);
            log.Property(l => l.Outcome).HasMaxLength(10);
            log.Property(l => l.Summary).HasMaxLength(300);
            log.Property(l => l.TargetType).HasMaxLength(40);
            log.HasIndex(l => l.ActorEmail);
            log.HasIndex(l => l.CreatedAt);
            log.HasIndex(l => new { l.Event, l.CreatedAt });
            log.HasIndex(l => new { l.OrganizationId, l.CreatedAt });
            // Serves finding all log rows for one target by type and id.
            log.HasIndex(l => new { l.TargetType, l.TargetId });
        });

        builder.Entity<AssessPasswordResetRequest>(request =>
        {
            request.Property(r => r.CodeHash).HasMaxLength(64);
            request.HasIndex(r => r.AccountId);
            // Each reset code hash maps to one request, so a lookup by hash returns at most one
            // row.
            request.HasIndex(r => r.CodeHash).IsUnique();
        });

        builder.Entity<AssessLoginCode>(code =>
        {
            code.Property(c => c.CodeHash).HasMaxLength(64);
            code.HasIndex(c => c.AccountId);
            // Serves finding expired login codes; codes for one account are not limited in number.
            code.HasIndex(c => c.ExpiresAt);
        });

        builder.Entity<AssessEmailChangeRequest>().HasIndex(r => r.AccountId);

        builder.Entity<AssessPaper>(paper =>
        {
            paper.Property(p => p.CompletionMessage).HasMaxLength(1000);
            paper.Property(p => p.Description).HasMaxLength(1000);
            paper.Property(p => p.HeaderImageUrl).HasMaxLength(500);
            paper.Property(p => p.Instructions).HasMaxLength(4000);
            // The default is stored as the text name of the Quiz member.
            paper.Property(p => p.Kind).HasConversion<string>().HasMaxLength(10).HasDefaultValue(AssessFormKind.Quiz);
            // Revision is compared on each update, and a save whose Revision no longer matches the
            // database throws DbUpdateConcurrencyException. The check only catches a conflicting
            // edit if that edit changed Revision, since this line does not change it.
            paper.Property(p => p.Revision).IsConcurrencyToken();
            paper.Property(p => p.Title).HasMaxLength(200);
        });

        builder.Entity<AssessFormTemplate>().Property(t => t.Kind).HasConversion<string>().HasMaxLength(10);

        builder.Entity<AssessBankQuestion>(question =>
        {
            question.Property(q => q.Category).HasMaxLength(60);
            question.Property(q => q.Kind).HasConversion<string>().HasMaxLength(10);
            question.Property(q => q.Text).HasMaxLength(4000);
            question.Property(q => q.Type).HasMaxLength(20);
            // Bank questions are indexed for listing one organisation's questions by creation
            // time.
            question.HasIndex(q => new { q.OrganizationId, q.CreatedAt });
        });

        builder.Entity<AssessQuestion>(question =>
        {
            question.Property(q => q.Category).HasMaxLength(60);
            question.Property(q => q.CorrectFeedback).HasMaxLength(500);
            question.Property(q => q.Explanation).HasMaxLength(2000);
            question.Property(q => q.GroupInstructions).HasMaxLength(2000);
            question.Property(q => q.GroupTitle).HasMaxLength(120);
            question.Property(q => q.ImageUrl).HasMaxLength(500);
            question.Property(q => q.IncorrectFeedback).HasMaxLength(500);
            // Marks and penalty marks allow up to 99999.99.
            question.Property(q => q.Marks).HasPrecision(7, 2);
            // Precision 18 with scale 6 keeps six decimals, so a numeric answer such as 3.141593
            // is stored exactly and anything finer is rounded on write.
            question.Property(q => q.NumberAnswer).HasPrecision(18, 6);
            question.Property(q => q.NumberTolerance).HasPrecision(18, 6);
            question.Property(q => q.PenaltyMarks).HasPrecision(7, 2);
            question.Property(q => q.SectionTitle).HasMaxLength(120);
            question.Property(q => q.Text).HasMaxLength(4000);
            question.Property(q => q.Type).HasConversion<string>().HasMaxLength(20);
            // Serves reading a paper's questions in SortOrder.
            question.HasIndex(q => new { q.PaperId, q.SortOrder });
        });

        builder.Entity<AssessSitting>(sitting =>
        {
            sitting.Property(s => s.AccessMode).HasConversion<string>().HasMaxLength(20);
            sitting.Property(s => s.CodeStyle).HasConversion<string>().HasMaxLength(10);
            sitting.Property(s => s.CompletionMessage).HasMaxLength(1000);
            sitting.Property(s => s.NavigationMode).HasConversion<string>().HasMaxLength(20);
            // Inserts that omit PaymentMode get the text name of the None member.
            sitting.Property(s => s.PaymentMode).HasConversion<string>().HasMaxLength(12).HasDefaultValue(AssessPaymentMode.None);
            sitting.Property(s => s.ResultsVisibility).HasConversion<string>().HasMaxLength(20);
            sitting.Property(s => s.SharedCode).HasMaxLength(12);
            sitting.Property(s => s.ShortId).HasMaxLength(16);
            sitting.Property(s => s.Slug).HasMaxLength(63);
            sitting.Property(s => s.Status).HasConversion<string>().HasMaxLength(20);
            sitting.Property(s => s.Title).HasMaxLength(200);
            // A paper cannot be deleted while any sitting uses it.
            sitting.HasOne(s => s.Paper).WithMany().HasForeignKey(s => s.PaperId).OnDelete(DeleteBehavior.Restrict);
            sitting.HasIndex(s => s.DeletedAt);
            // Slugs are unique within an organisation, but rows whose Slug is empty or null are
            // outside the index, so those sittings never clash.
            sitting.HasIndex(s => new { s.OrganizationId, s.Slug }).IsUnique().HasFilter("\"Slug\" <> ''");
            // ShortId is unique across all organisations among rows that have one.
            sitting.HasIndex(s => s.ShortId).IsUnique().HasFilter("\"ShortId\" <> ''");
            sitting.HasIndex(s => s.OrganizationId);
        });

        builder.Entity<AssessSittingField>(field =>
        {
            field.Property(f => f.HelpText).HasMaxLength(300);
            field.Property(f => f.Label).HasMaxLength(100);
            field.Property(f => f.MaxNumber).HasPrecision(18, 4);
            field.Property(f => f.MinNumber).HasPrecision(18, 4);
            field.Property(f => f.Type).HasConversion<string>().HasMaxLength(20);
            field.HasIndex(f => new { f.SittingId, f.SortOrder });
        });

        builder.Entity<AssessCandidate>(candidate =>
        {
            candidate.Property(c => c.Email).HasMaxLength(256);
            // Makes the Name column nullable in the database whatever the CLR type says.
            candidate.Property(c => c.Name).HasMaxLength(200).IsRequired(false);
            candidate.Property(c => c.Phone).HasMaxLength(20);
            candidate.Property(c => c.SeatCode).HasMaxLength(12);
            // Each payment can be tied to at most one candidate; candidates without a payment are
            // not checked.
            candidate.HasIndex(c => c.PaymentId).IsUnique().HasFilter("\"PaymentId\" IS NOT NULL");
            // Seat codes are unique within a sitting and may repeat across sittings.
            candidate.HasIndex(c => new { c.SittingId, c.SeatCode }).IsUnique();
        });

        builder.Entity<AssessAttempt>(attempt =>
        {
            attempt.Property(a => a.ActiveTabId).HasMaxLength(64);
            attempt.Property(a => a.Email).HasMaxLength(256);
            attempt.Property(a => a.IpAddress).HasMaxLength(64);
            attempt.Property(a => a.MaxScore).HasPrecision(8, 2);
            attempt.Property(a => a.Name).HasMaxLength(200);
            // The column accepts null, so an attempt can be saved before its question list is set.
            attempt.Property(a => a.QuestionIds).IsRequired(false);
            attempt.Property(a => a.Score).HasPrecision(8, 2);
            attempt.Property(a => a.SubmitReason).HasMaxLength(30);
            attempt.Property(a => a.TokenHash).HasMaxLength(64);
            // Deleting a candidate keeps the attempt and clears CandidateId.
            attempt.HasOne(a => a.Candidate).WithMany().HasForeignKey(a => a.CandidateId).OnDelete(DeleteBehavior.SetNull);
            // A candidate can hold only one attempt that is not voided. Voiding an attempt takes
            // it out of the index, so a new attempt for that candidate can then be inserted.
            attempt.HasIndex(a => a.CandidateId).IsUnique().HasFilter("\"IsVoided\" = false AND \"CandidateId\" IS NOT NULL");
            // The same rule applies per student within a sitting: one live attempt per sitting and
            // student, with voided ones excluded.
            attempt.HasIndex(a => new { a.SittingId, a.StudentId }).IsUnique().HasFilter("\"IsVoided\" = false AND \"StudentId\" IS NOT NULL");
            // Non-unique, so the lookup by token hash is indexed without the index rejecting equal
            // hashes.
            attempt.HasIndex(a => a.TokenHash);
            attempt.HasIndex(a => a.SittingId);
        });

        builder.Entity<AssessAnswer>(answer =>
        {
            // Awarded marks share the 99999.99 limit used for question marks.
            answer.Property(a => a.AwardedMarks).HasPrecision(7, 2);
            answer.Property(a => a.Feedback).HasMaxLength(2000);
            // Answer text can be up to 10000 characters.
            answer.Property(a => a.Text).HasMaxLength(10000);
            // NoAction leaves the constraint in place without cascading, so deleting a question
            // that has answers fails in the database.
            answer.HasOne(a => a.Question).WithMany().HasForeignKey(a => a.QuestionId).OnDelete(DeleteBehavior.NoAction);
            // One answer per question per attempt; saving a second answer for the same question
            // needs an update, not an insert.
            answer.HasIndex(a => new { a.AttemptId, a.QuestionId }).IsUnique();
        });

        // Calling Entity<T>() adds the type to the model by itself, so this configuration keeps
        // the table in the model whether or not a set property exposes it.
        builder.Entity<AssessOrganization>(organization =>
        {
            organization.Property(o => o.Status).HasConversion<string>().HasMaxLength(20);
            organization.Property(o => o.BillingSource).HasConversion<string>().HasMaxLength(20);
            organization.Property(o => o.SubscriptionStatus).HasConversion<string>().HasMaxLength(20);
            organization.Property(o => o.BillingCycle).HasConversion<string>().HasMaxLength(20);
            organization.Property(o => o.BillingNoticeSent).HasMaxLength(20);
            // Price overrides use the same 10-digit, 2-decimal precision as plan prices.
            organization.Property(o => o.PriceOverrideMajor).HasPrecision(10, 2);
            organization.Property(o => o.DefaultNavigationMode).HasConversion<string>().HasMaxLength(20);
            organization.Property(o => o.DefaultResultsVisibility).HasConversion<string>().HasMaxLength(20);
            organization.Property(o => o.Country).HasMaxLength(2).HasDefaultValue("GH");
            // Deleting a linked school keeps the organisation and clears SchoolId; deleting its
            // plan clears AssessPlanId the same way.
            organization.HasOne(o => o.School).WithMany().HasForeignKey(o => o.SchoolId).OnDelete(DeleteBehavior.SetNull);
            organization.HasOne(o => o.AssessPlan).WithMany().HasForeignKey(o => o.AssessPlanId).OnDelete(DeleteBehavior.SetNull);
            // Organisation slugs are unique across all organisations.
            organization.HasIndex(o => o.Slug).IsUnique();
        });

        builder.Entity<AssessOrgUser>(user =>
        {
            user.Property(u => u.Role).HasConversion<string>().HasMaxLength(20);
            // An account cannot be deleted while any organisation membership still references it.
            user.HasOne(u => u.Account).WithMany().HasForeignKey(u => u.AccountId).OnDelete(DeleteBehavior.Restrict);
            // An email is a member of an organisation at most once.
            user.HasIndex(u => new { u.OrganizationId, u.Email }).IsUnique();
        });

        builder.Entity<AssessAccount>(account =>
        {
            account.Property(a => a.Email).HasMaxLength(256);
            // Account emails are unique across the assessment area, compared case-sensitively.
            account.HasIndex(a => a.Email).IsUnique();
        });

        builder.Entity<AssessOrgSelection>(selection =>
        {
            selection.Property(s => s.CodeHash).HasMaxLength(64);
            // Selection codes are deleted with their account.
            selection.HasOne<AssessAccount>().WithMany().HasForeignKey(s => s.AccountId).OnDelete(DeleteBehavior.Cascade);
            // Each selection code hash maps to one row.
            selection.HasIndex(s => s.CodeHash).IsUnique();
            selection.HasIndex(s => s.ExpiresAt);
        });

        builder.Entity<AssessTestimonial>(testimonial =>
        {
            testimonial.Property(t => t.Status).HasConversion<string>().HasMaxLength(20);
            // Testimonials go with their organisation; deleting the member who wrote one only
            // clears AssessOrgUserId.
            testimonial.HasOne<AssessOrganization>().WithMany().HasForeignKey(t => t.OrganizationId).OnDelete(DeleteBehavior.Cascade);
            testimonial.HasOne<AssessOrgUser>().WithMany().HasForeignKey(t => t.AssessOrgUserId).OnDelete(DeleteBehavior.SetNull);
            testimonial.HasIndex(t => new { t.Status, t.CreatedAt });
        });

        builder.Entity<ExpansionWaitlistEntry>(entry =>
        {
            entry.Property(e => e.ContactedBy).HasMaxLength(200);
            entry.Property(e => e.Country).HasMaxLength(2);
            entry.Property(e => e.Email).HasMaxLength(254);
            entry.Property(e => e.InternalNote).HasMaxLength(1000);
            entry.Property(e => e.Name).HasMaxLength(100);
            entry.Property(e => e.Notes).HasMaxLength(500);
            entry.Property(e => e.Organisation).HasMaxLength(200);
            entry.Property(e => e.Phone).HasMaxLength(30);
            entry.Property(e => e.Role).HasMaxLength(60);
            entry.Property(e => e.Source).HasMaxLength(30);
            entry.HasIndex(e => new { e.Country, e.CreatedAt });
            // One waitlist entry per email; a repeat sign-up with the same exact email fails on
            // insert.
            entry.HasIndex(e => e.Email).IsUnique();
        });

        // A feature is marked seen once per user.
        builder.Entity<AssessFeatureSeen>().HasIndex(s => new { s.UserId, s.FeatureKey }).IsUnique();

        builder.Entity<AssessPaperVersion>(version =>
        {
            version.Property(v => v.Title).HasMaxLength(200);
            // Serves listing a paper's saved versions in time order.
            version.HasIndex(v => new { v.PaperId, v.CreatedAt });
        });

        builder.Entity<AssessPayment>(payment =>
        {
            payment.Property(p => p.Currency).HasMaxLength(3);
            payment.Property(p => p.Email).HasMaxLength(256);
            // Payment mode is stored by name in up to 24 characters.
            payment.Property(p => p.Mode).HasConversion<string>().HasMaxLength(24);
            payment.Property(p => p.Name).HasMaxLength(200);
            payment.Property(p => p.PaymentUrl).HasMaxLength(500);
            payment.Property(p => p.Phone).HasMaxLength(20);
            payment.Property(p => p.ReceiptTokenHash).HasMaxLength(100);
            payment.Property(p => p.Reference).HasMaxLength(80);
            payment.Property(p => p.RefundReturnReference).HasMaxLength(100);
            payment.Property(p => p.RefundedByName).HasMaxLength(200);
            payment.Property(p => p.Status).HasConversion<string>().HasMaxLength(12);
            // Deleting a sitting keeps its payments and sets SittingId to null.
            payment.HasOne(p => p.Sitting).WithMany().HasForeignKey(p => p.SittingId).OnDelete(DeleteBehavior.SetNull);
            payment.HasIndex(p => new { p.InvoiceId, p.Status });
            payment.HasIndex(p => new { p.OrganizationId, p.CreatedAt });
            // Receipt token hashes are unique, so a hash finds at most one payment.
            payment.HasIndex(p => p.ReceiptTokenHash).IsUnique();
            // Each payment reference is unique, so recording one provider reference twice fails on
            // insert.
            payment.HasIndex(p => p.Reference).IsUnique();
            payment.HasIndex(p => new { p.SittingId, p.Status });
        });

        builder.Entity<AssessWalletEntry>(entry =>
        {
            entry.Property(e => e.Kind).HasConversion<string>().HasMaxLength(20);
            // One wallet entry per idempotency key, as for school wallet entries.
            entry.HasIndex(e => e.IdempotencyKey).IsUnique();
            entry.HasIndex(e => new { e.OrganizationId, e.CreatedAt });
        });

        builder.Entity<AssessPayoutAccount>(account =>
        {
            account.Property(a => a.AccountName).HasMaxLength(200);
            account.Property(a => a.AccountNumber).HasMaxLength(30);
            account.Property(a => a.BankCode).HasMaxLength(30);
            account.Property(a => a.BankName).HasMaxLength(100);
            account.Property(a => a.Kind).HasConversion<string>().HasMaxLength(12);
            // At most one payout account per organisation.
            account.HasIndex(a => a.OrganizationId).IsUnique();
        });

        builder.Entity<AssessWithdrawal>(withdrawal =>
        {
            withdrawal.Property(w => w.AccountName).HasMaxLength(200);
            withdrawal.Property(w => w.AccountNumber).HasMaxLength(30);
            withdrawal.Property(w => w.BankCode).HasMaxLength(30);
            withdrawal.Property(w => w.BankName).HasMaxLength(100);
            withdrawal.Property(w => w.Kind).HasConversion<string>().HasMaxLength(12);
            withdrawal.Property(w => w.Note).HasMaxLength(300);
            withdrawal.Property(w => w.RecipientCode).HasMaxLength(60);
            withdrawal.Property(w => w.RequestedByName).HasMaxLength(200);
            withdrawal.Property(w => w.ReviewedBy).HasMaxLength(256);
            // Withdrawal status is stored by name and indexed on its own for queues by status.
            withdrawal.Property(w => w.Status).HasConversion<string>().HasMaxLength(12);
            withdrawal.Property(w => w.TransferReference).HasMaxLength(60);
            withdrawal.HasIndex(w => new { w.OrganizationId, w.CreatedAt });
            withdrawal.HasIndex(w => w.Status);
            // Withdrawals without a transfer reference are outside the index; those with one must
            // each be distinct.
            withdrawal.HasIndex(w => w.TransferReference).IsUnique().HasFilter("\"TransferReference\" IS NOT NULL");
        });

        builder.Entity<AssessHandoffCode>(code =>
        {
            code.Property(c => c.CodeHash).HasMaxLength(64);
            // Each handoff code hash maps to one row; the expiry index serves finding stale codes.
            code.HasIndex(c => c.CodeHash).IsUnique();
            code.HasIndex(c => c.ExpiresAt);
        });

        builder.Entity<AssessEvent>(assessEvent =>
        {
            assessEvent.Property(e => e.Status).HasConversion<string>().HasMaxLength(20);
            // This index serves lookups by organisation and slug but is not unique, so it does not
            // stop two events sharing a slug.
            assessEvent.HasIndex(e => new { e.OrganizationId, e.Slug });
        });

        builder.Entity<AssessEventTicketType>(type =>
        {
            type.Property(t => t.Description).HasMaxLength(300);
            type.Property(t => t.Name).HasMaxLength(100);
            // Ticket types and fields are each indexed for reading an event's rows in SortOrder.
            type.HasIndex(t => new { t.EventId, t.SortOrder });
        });

        builder.Entity<AssessEventField>(field =>
        {
            field.Property(f => f.HelpText).HasMaxLength(300);
            field.Property(f => f.Label).HasMaxLength(100);
            field.Property(f => f.Type).HasConversion<string>().HasMaxLength(20);
            field.HasIndex(f => new { f.EventId, f.SortOrder });
        });

        builder.Entity<AssessEventRegistration>(registration =>
        {
            // AdmittedCount is compared on update. If two check-ins both read 2 and one saves 3
            // first, the other's update matches zero rows and throws DbUpdateConcurrencyException
            // instead of also writing 3.
            registration.Property(r => r.AdmittedCount).IsConcurrencyToken();
            registration.Property(r => r.Email).HasMaxLength(256);
            registration.Property(r => r.Name).HasMaxLength(200);
            registration.Property(r => r.Note).HasMaxLength(500);
            registration.Property(r => r.Phone).HasMaxLength(20);
            registration.Property(r => r.Source).HasConversion<string>().HasMaxLength(10);
            registration.Property(r => r.Status).HasConversion<string>().HasMaxLength(16);
            registration.Property(r => r.TicketCode).HasMaxLength(12);
            // A ticket type cannot be deleted while registrations use it.
            registration.HasOne(r => r.TicketType).WithMany().HasForeignKey(r => r.TicketTypeId).OnDelete(DeleteBehavior.Restrict);
            registration.HasIndex(r => new { r.EventId, r.Status });
            // Ticket codes are unique within an event and may repeat across events.
            registration.HasIndex(r => new { r.EventId, r.TicketCode }).IsUnique();
        });

        builder.Entity<AssessEventCheckIn>(checkIn =>
        {
            checkIn.Property(c => c.Kind).HasConversion<string>().HasMaxLength(20);
            checkIn.HasIndex(c => c.EventId);
        });

        builder.Entity<AssessBookingSettings>(settings =>
        {
            settings.Property(s => s.ConfirmationMessage).HasMaxLength(1000);
            settings.Property(s => s.ContactEmail).HasMaxLength(256);
            settings.Property(s => s.ContactPhone).HasMaxLength(30);
            settings.Property(s => s.ManualPayAccountName).HasMaxLength(120);
            settings.Property(s => s.ManualPayKind).HasConversion<string>().HasMaxLength(12);
            settings.Property(s => s.ManualPayNote).HasMaxLength(300);
            settings.Property(s => s.ManualPayNumber).HasMaxLength(40);
            settings.Property(s => s.ManualPayProvider).HasMaxLength(60);
            settings.Property(s => s.PaymentHandling).HasConversion<string>().HasMaxLength(12);
            settings.Property(s => s.RefundPolicy).HasConversion<string>().HasMaxLength(20);
            // Settings edits are checked against Revision in the same way as paper edits.
            settings.Property(s => s.Revision).IsConcurrencyToken();
            settings.Property(s => s.ServiceLabel).HasMaxLength(30);
            settings.Property(s => s.TimeZone).HasMaxLength(64);
            // ClientSetNull clears the key only on tracked settings; in the database the
            // constraint takes no action, so deleting an organisation whose settings row remains
            // fails.
            settings.HasOne(s => s.Organization).WithOne().HasForeignKey<AssessBookingSettings>(s => s.OrganizationId).OnDelete(DeleteBehavior.ClientSetNull);
            // At most one settings row per organisation.
            settings.HasIndex(s => s.OrganizationId).IsUnique();
        });

        builder.Entity<AssessBookingOffer>(offer =>
        {
            offer.Property(o => o.PayMode).HasConversion<string>().HasMaxLength(20);
            offer.Property(o => o.DepositKind).HasConversion<string>().HasMaxLength(20);
        });

        builder.Entity<AssessBookingOfferImage>(image =>
        {
            image.Property(i => i.Url).HasMaxLength(500);
            // Serves reading an offer's images in SortOrder.
            image.HasIndex(i => new { i.OfferId, i.SortOrder });
        });

        // Hours and blocks are indexed per organisation; blocks also by start time for range
        // queries.
        builder.Entity<AssessBookingHours>().HasIndex(h => h.OrganizationId);
        builder.Entity<AssessBookingBlock>().HasIndex(b => new { b.OrganizationId, b.StartsAt });

        builder.Entity<AssessBookingField>(field =>
        {
            field.Property(f => f.HelpText).HasMaxLength(300);
            field.Property(f => f.Label).HasMaxLength(100);
            // IsRequired makes the Options column non-nullable in the database.
            field.Property(f => f.Options).IsRequired();
            field.Property(f => f.Type).HasConversion<string>().HasMaxLength(20);
            field.HasIndex(f => new { f.OrganizationId, f.SortOrder });
        });

        builder.Entity<AssessBooking>(booking =>
        {
            booking.Property(b => b.CancelReason).HasMaxLength(300);
            booking.Property(b => b.ClientKey).HasMaxLength(256);
            booking.Property(b => b.Code).HasMaxLength(12);
            booking.Property(b => b.DiscountLabel).HasMaxLength(120);
            booking.Property(b => b.Email).HasMaxLength(256);
            booking.Property(b => b.Name).HasMaxLength(200);
            booking.Property(b => b.Note).HasMaxLength(1000);
            booking.Property(b => b.Phone).HasMaxLength(30);
            booking.Property(b => b.Source).HasConversion<string>().HasMaxLength(12);
            booking.Property(b => b.Status).HasConversion<string>().HasMaxLength(24);
            // Non-unique, so one client key can have many bookings in an organisation.
            booking.HasIndex(b => new { b.OrganizationId, b.ClientKey });
            // Booking codes are unique within an organisation.
            booking.HasIndex(b => new { b.OrganizationId, b.Code }).IsUnique();
            booking.HasIndex(b => new { b.OrganizationId, b.StartsAt });
            // Serves scans by status across organisations ordered by start time.
            booking.HasIndex(b => new { b.Status, b.StartsAt });
        });

        builder.Entity<AssessBookingAnswer>(answer =>
        {
            answer.Property(a => a.Label).HasMaxLength(100);
            answer.Property(a => a.Value).HasMaxLength(2000);
        });

        builder.Entity<AssessInvoice>(invoice =>
        {
            invoice.Property(i => i.Address).HasMaxLength(500);
            invoice.Property(i => i.CreatedByName).HasMaxLength(200);
            invoice.Property(i => i.Currency).HasMaxLength(3);
            invoice.Property(i => i.Email).HasMaxLength(256);
            invoice.Property(i => i.Name).HasMaxLength(200);
            invoice.Property(i => i.Note).HasMaxLength(2000);
            invoice.Property(i => i.Phone).HasMaxLength(30);
            invoice.Property(i => i.Status).HasConversion<string>().HasMaxLength(16);
            invoice.Property(i => i.Terms).HasMaxLength(2000);
            invoice.Property(i => i.VoidReason).HasMaxLength(300);
            invoice.HasIndex(i => i.BookingId);
            // Invoice numbers are unique within an organisation; two organisations can both have
            // invoice 1.
            invoice.HasIndex(i => new { i.OrganizationId, i.Number }).IsUnique();
            invoice.HasIndex(i => new { i.OrganizationId, i.Status, i.DueDate });
            // Serves finding invoices by status and due date across all organisations.
            invoice.HasIndex(i => new { i.Status, i.DueDate });
        });

        builder.Entity<AssessInvoiceLine>(line =>
        {
            line.Property(l => l.Description).HasMaxLength(300);
            line.HasIndex(l => new { l.InvoiceId, l.SortOrder });
        });

        builder.Entity<AssessInvoicePayment>(payment =>
        {
            payment.Property(p => p.Method).HasConversion<string>().HasMaxLength(16);
            payment.Property(p => p.RecordedByName).HasMaxLength(200);
            payment.Property(p => p.Reference).HasMaxLength(100);
        });

        // One counter row per organisation, so every organisation's numbering comes from a single
        // row.
        builder.Entity<AssessInvoiceNumberCounter>().HasIndex(c => c.OrganizationId).IsUnique();

        builder.Entity<AssessInvoiceTax>(tax =>
        {
            tax.Property(t => t.Name).HasMaxLength(40);
            tax.HasIndex(t => new { t.InvoiceId, t.SortOrder });
        });

        builder.Entity<AssessStepUpCode>(code =>
        {
            code.Property(c => c.Action).HasConversion<string>().HasMaxLength(20);
            // Step-up codes are indexed per organisation and user; this index does not limit how
            // many exist.
            code.HasIndex(c => new { c.OrganizationId, c.UserId });
        });

        builder.Entity<AssessTaxRate>().HasIndex(r => r.OrganizationId);

        builder.Entity<AssessSmsCreditEntry>(entry =>
        {
            entry.Property(e => e.Reason).HasMaxLength(40);
            // Serves an organisation's credit history in time order.
            entry.HasIndex(e => new { e.OrganizationId, e.CreatedAt });
        });

        builder.Entity<AssessSeatPackPurchase>(purchase =>
        {
            // Purchase amounts allow up to 9999999999.99 with precision 12 and scale 2.
            purchase.Property(p => p.AmountMajor).HasPrecision(12, 2);
            purchase.Property(p => p.Currency).HasMaxLength(3);
            purchase.Property(p => p.PackName).HasMaxLength(60);
            // Each invoice can back at most one seat pack purchase.
            purchase.HasIndex(p => p.InvoiceId).IsUnique();
            purchase.HasIndex(p => new { p.OrganizationId, p.ExpiresAt });
        });

        builder.Entity<AssessBookingDiscount>(discount =>
        {
            discount.Property(d => d.Code).HasMaxLength(24);
            discount.Property(d => d.Kind).HasConversion<string>().HasMaxLength(8);
            discount.Property(d => d.Name).HasMaxLength(80);
            discount.Property(d => d.Scope).HasConversion<string>().HasMaxLength(12);
            // Non-unique, so this index does not stop one organisation reusing a discount code.
            discount.HasIndex(d => new { d.OrganizationId, d.Code });
        });

        // A discount is linked to each offer at most once.
        builder.Entity<AssessBookingDiscountOffer>().HasIndex(o => new { o.DiscountId, o.OfferId }).IsUnique();

        builder.Entity<AssessBookingDiscountRedemption>(redemption =>
        {
            redemption.Property(r => r.ClientKey).HasMaxLength(256);
            redemption.Property(r => r.Phone).HasMaxLength(30);
            redemption.HasIndex(r => r.BookingId);
            // A discount can be redeemed at most once per booking; the other indexes serve lookups
            // by booking and by client.
            redemption.HasIndex(r => new { r.DiscountId, r.BookingId }).IsUnique();
            redemption.HasIndex(r => new { r.DiscountId, r.ClientKey });
        });
    }

    /// <summary>
    /// Configures the status page: components, incidents, the links between them, incident updates,
    /// daily uptime rows and per-user subscriptions, with incident and component children cascading
    /// from their parents.
    /// </summary>
    private static void ConfigureStatusPage(ModelBuilder builder)
    {
        builder.Entity<StatusPageComponent>(component =>
        {
            component.Property(c => c.ComputedStatusKey).HasMaxLength(100);
            // Computed status and manual override are both stored as enum names in up to 30
            // characters.
            component.Property(c => c.ComputedStatus).HasConversion<string>().HasMaxLength(30);
            component.Property(c => c.Description).HasMaxLength(500);
            component.Property(c => c.ManualStatusOverride).HasConversion<string>().HasMaxLength(30);
            component.Property(c => c.Name).HasMaxLength(100);
            // Each computed status key belongs to one component.
            component.HasIndex(c => c.ComputedStatusKey).IsUnique();
            // Serves listing active components in display order.
            component.HasIndex(c => new { c.IsActive, c.DisplayOrder });
        });

        builder.Entity<StatusIncident>(incident =>
        {
            incident.Property(i => i.Impact).HasConversion<string>().HasMaxLength(20);
            incident.Property(i => i.Status).HasConversion<string>().HasMaxLength(20);
            incident.Property(i => i.Title).HasMaxLength(200);
            incident.HasIndex(i => i.StartedAt);
            // Incidents are indexed by start time and by status for lists and filters.
            incident.HasIndex(i => i.Status);
        });

        builder.Entity<StatusIncidentComponent>(link =>
        {
            // Deleting an incident or a component deletes the links between them.
            link.HasOne<StatusIncident>().WithMany().HasForeignKey(l => l.StatusIncidentId).OnDelete(DeleteBehavior.Cascade);
            link.HasOne<StatusPageComponent>().WithMany().HasForeignKey(l => l.StatusPageComponentId).OnDelete(DeleteBehavior.Cascade);
            // An incident is linked to each component at most once.
            link.HasIndex(l => new { l.StatusIncidentId, l.StatusPageComponentId }).IsUnique();
        });

        builder.Entity<StatusIncidentUpdate>(update =>
        {
            update.Property(u => u.Body).HasMaxLength(2000);
            update.Property(u => u.Status).HasConversion<string>().HasMaxLength(20);
            // Updates are deleted with their incident and indexed for reading them in posting
            // order.
            update.HasOne<StatusIncident>().WithMany().HasForeignKey(u => u.StatusIncidentId).OnDelete(DeleteBehavior.Cascade);
            update.HasIndex(u => new { u.StatusIncidentId, u.PostedAt });
        });

        builder.Entity<StatusComponentDailyUptime>(uptime =>
        {
            uptime.HasOne<StatusPageComponent>().WithMany().HasForeignKey(u => u.StatusPageComponentId).OnDelete(DeleteBehavior.Cascade);
            // One uptime row per component per date; a second write for the same day must update
            // the existing row.
            uptime.HasIndex(u => new { u.StatusPageComponentId, u.Date }).IsUnique();
        });

        builder.Entity<StatusSubscription>(subscription =>
        {
            // One-to-one with the key on the subscription; deleting the school user deletes the
            // subscription.
            subscription.HasOne<SchoolUser>().WithOne().HasForeignKey<StatusSubscription>(s => s.SchoolUserId).OnDelete(DeleteBehavior.Cascade);
            // At most one subscription per school user.
            subscription.HasIndex(s => s.SchoolUserId).IsUnique();
        });
    }
}
