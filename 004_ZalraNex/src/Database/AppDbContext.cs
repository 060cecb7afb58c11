using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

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
    public DbSet<PlatformAdmin> PlatformAdmins => Set<PlatformAdmin>();
    /// <summary>
    /// These sets are exposed through IApplicationDbContext. Removing or renaming one here breaks
    /// that interface contract as well as any queries against it.
    /// </summary>
    public DbSet<SchoolUser> SchoolUsers => Set<SchoolUser>();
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
    public DbSet<StudentBill> StudentBills => Set<StudentBill>();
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
}
