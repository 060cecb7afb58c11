/*
 * Describes the data access the application layer codes against: one EF Core DbSet per domain
 * entity, the change tracker behind them, a save call, and two helpers that wrap a caller's
 * delegate, one of them keyed by a lock string. Handlers read and stage changes through the sets.
 * Every set belongs to the same context, so changes made through any of them wait in the shared
 * change tracker until SaveChangesAsync writes them together. Work that has to be grouped, or must
 * not overlap for the same key, goes through the two helpers instead of bare saves.
 */
using RalleTo.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace RalleTo.Application.Common;

/// <summary>
/// Uses EF Core's own DbSet and ChangeTracker types rather than wrappers, so handlers can write
/// LINQ queries with Include, AsNoTracking and the async operators directly against these
/// properties. A DbContext subclass can implement the whole interface with matching properties.
/// </summary>
public interface IApplicationDbContext
{
    /// <summary>
    /// The tracker is what SaveChangesAsync reads from: entries in the Added, Modified or Deleted
    /// state are written on the next save. Calling Clear on it stops tracking everything, so
    /// changes that were staged but not saved are dropped rather than persisted.
    /// </summary>
    Microsoft.EntityFrameworkCore.ChangeTracking.ChangeTracker ChangeTracker { get; }
    /// <summary>
    /// Entities returned by a tracking query on any set stay tracked, so changing their properties
    /// is enough for the next save to update them. Querying the same key twice through one context
    /// yields the same instance. Sets are get-only, so entities are added or removed through the
    /// set, never by replacing it.
    /// </summary>
    DbSet<School> Schools { get; }
    /// <summary>
    /// The property has the same name as its entity type here, as do Staff, SchoolStatutoryRates,
    /// PayrollScheduleSettings, AssessFeatureSeen, AssessBookingSettings and AssessBookingHours
    /// below. Member access on the context, such as db.AppInformation, always means the set.
    /// </summary>
    DbSet<AppInformation> AppInformation { get; }
    DbSet<SchoolPaystackSubaccount> SchoolPaystackSubaccounts { get; }
    DbSet<PlatformAdmin> PlatformAdmins { get; }
    DbSet<SchoolUser> SchoolUsers { get; }
    DbSet<AuthSession> AuthSessions { get; }
    DbSet<SchoolOnboardingRequest> SchoolOnboardingRequests { get; }
    DbSet<PasswordResetRequest> PasswordResetRequests { get; }
    DbSet<PendingSchoolUserEmailChange> PendingSchoolUserEmailChanges { get; }
    DbSet<ImpersonationAudit> ImpersonationAudits { get; }
    DbSet<Parent> Parents { get; }
    DbSet<ParentStudent> ParentStudents { get; }
    DbSet<ParentOtpRequest> ParentOtpRequests { get; }
    DbSet<ParentClaimRequest> ParentClaimRequests { get; }
    DbSet<WhatsAppSession> WhatsAppSessions { get; }
    DbSet<Student> Students { get; }
    DbSet<Staff> Staff { get; }
    DbSet<ClassRoom> ClassRooms { get; }
    DbSet<Subject> Subjects { get; }
    DbSet<SubjectTemplate> SubjectTemplates { get; }
    DbSet<AcademicYear> AcademicYears { get; }
    DbSet<Term> Terms { get; }
    DbSet<ClassSubject> ClassSubjects { get; }
    DbSet<TimetablePeriodGroup> TimetablePeriodGroups { get; }
    DbSet<TimetablePeriod> TimetablePeriods { get; }
    DbSet<TimetableSlot> TimetableSlots { get; }
    DbSet<TimetableSlotAlertLog> TimetableSlotAlertLogs { get; }
    DbSet<Enrollment> Enrollments { get; }
    DbSet<FeeCategory> FeeCategories { get; }
    DbSet<FeeTemplate> FeeTemplates { get; }
    DbSet<FeeTemplateClass> FeeTemplateClasses { get; }
    DbSet<StudentBill> StudentBills { get; }
    /// <summary>
    /// Sets are saved together. For example, adding a FeePayment here, changing a tracked
    /// StudentBill and then calling SaveChangesAsync once writes both rows and returns 2 when
    /// nothing else was pending.
    /// </summary>
    DbSet<FeePayment> FeePayments { get; }
    DbSet<PendingFeePayment> PendingFeePayments { get; }
    DbSet<SchoolHubtelAccount> SchoolHubtelAccounts { get; }
    DbSet<FeeAuditLog> FeeAuditLogs { get; }
    DbSet<AdmissionApplication> AdmissionApplications { get; }
    DbSet<AdmissionFormPayment> AdmissionFormPayments { get; }
    DbSet<AssessmentWeight> AssessmentWeights { get; }
    DbSet<StudentAssessment> StudentAssessments { get; }
    DbSet<StudentRemark> StudentRemarks { get; }
    DbSet<AttendanceRecord> AttendanceRecords { get; }
    DbSet<AttendanceSubmission> AttendanceSubmissions { get; }
    DbSet<SmsLog> SmsLogs { get; }
    DbSet<Announcement> Announcements { get; }
    DbSet<AiCompletionLog> AiCompletionLogs { get; }
    DbSet<PracticeQuestion> PracticeQuestions { get; }
    DbSet<SupportConversation> SupportConversations { get; }
    DbSet<SupportMessage> SupportMessages { get; }
    DbSet<GradingSystemTemplate> GradingSystemTemplates { get; }
    DbSet<GradingScaleTemplate> GradingScaleTemplates { get; }
    DbSet<GradingSystem> GradingSystems { get; }
    DbSet<GradingScale> GradingScales { get; }
    DbSet<HubtelBankChannel> HubtelBankChannels { get; }
    DbSet<StaffPayrollProfile> StaffPayrollProfiles { get; }
    DbSet<StatutoryRateTable> StatutoryRateTables { get; }
    DbSet<SchoolStatutoryRates> SchoolStatutoryRates { get; }
    DbSet<PayrollRun> PayrollRuns { get; }
    DbSet<PayslipLine> PayslipLines { get; }
    DbSet<PayrollScheduleSettings> PayrollScheduleSettings { get; }
    DbSet<PayrollActionCodeRequest> PayrollActionCodeRequests { get; }
    DbSet<SchoolAdminContactChangeAuthorization> SchoolAdminContactChangeAuthorizations { get; }
    DbSet<PendingSchoolAdminContactChange> PendingSchoolAdminContactChanges { get; }
    DbSet<StaffLoan> StaffLoans { get; }
    DbSet<StaffLoanRepayment> StaffLoanRepayments { get; }
    DbSet<StatutoryPaymentRecord> StatutoryPaymentRecords { get; }
    DbSet<StatutoryPaymentRecordRun> StatutoryPaymentRecordRuns { get; }
    DbSet<HubtelTransaction> HubtelTransactions { get; }
    DbSet<HubtelSavedRecipient> HubtelSavedRecipients { get; }
    DbSet<SchoolWallet> SchoolWallets { get; }
    DbSet<SchoolWalletEntry> SchoolWalletEntries { get; }
    DbSet<SchoolTransferRequest> SchoolTransferRequests { get; }
    DbSet<SchoolTransferRequestLine> SchoolTransferRequestLines { get; }
    DbSet<StoredFile> StoredFiles { get; }
    DbSet<SubscriptionPayment> SubscriptionPayments { get; }
    DbSet<Invoice> Invoices { get; }
    DbSet<SmsTopupPurchase> SmsTopupPurchases { get; }
    DbSet<LiteLicence> LiteLicences { get; }
    DbSet<LiteActivation> LiteActivations { get; }
    DbSet<Testimonial> Testimonials { get; }
    DbSet<ActivityLog> ActivityLogs { get; }
    DbSet<Alert> Alerts { get; }
    DbSet<WorkerRun> WorkerRuns { get; }
    DbSet<PlatformNotification> PlatformNotifications { get; }
    DbSet<FeeProblem> FeeProblems { get; }
    DbSet<ExpenseCategory> ExpenseCategories { get; }
    DbSet<Expense> Expenses { get; }
    DbSet<InventoryCategory> InventoryCategories { get; }
    DbSet<InventoryItem> InventoryItems { get; }
    DbSet<InventoryItemVariant> InventoryItemVariants { get; }
    DbSet<InventoryStockAdjustment> InventoryStockAdjustments { get; }
    DbSet<InventoryDispersalRecord> InventoryDispersalRecords { get; }
    DbSet<InventoryOrder> InventoryOrders { get; }
    DbSet<Plan> Plans { get; }
    DbSet<Certificate> Certificates { get; }
    DbSet<ExamCandidate> ExamCandidates { get; }
    DbSet<AuthorizedPickupPerson> AuthorizedPickupPersons { get; }
    DbSet<VisitorLogEntry> VisitorLogEntries { get; }
    DbSet<SchoolGroup> SchoolGroups { get; }
    DbSet<GroupOwner> GroupOwners { get; }
    DbSet<SchoolCensusSupplement> SchoolCensusSupplements { get; }
    DbSet<AnnouncementRead> AnnouncementReads { get; }
    DbSet<PushDevice> PushDevices { get; }
    DbSet<TwoFactorCredential> TwoFactorCredentials { get; }
    DbSet<SchoolDataExportRequest> SchoolDataExportRequests { get; }
    DbSet<ClassReportCardBulkJob> ClassReportCardBulkJobs { get; }
    DbSet<SchoolDeletionRequest> SchoolDeletionRequests { get; }
    DbSet<SchoolDeletionCodeRequest> SchoolDeletionCodeRequests { get; }
    DbSet<StatusPageComponent> StatusPageComponents { get; }
    DbSet<StatusIncident> StatusIncidents { get; }
    DbSet<StatusIncidentComponent> StatusIncidentComponents { get; }
    DbSet<StatusIncidentUpdate> StatusIncidentUpdates { get; }
    DbSet<StatusComponentDailyUptime> StatusComponentDailyUptimes { get; }
    DbSet<StatusSubscription> StatusSubscriptions { get; }
    DbSet<TenantSlug> TenantSlugs { get; }

    // Renvovex Assess.
    DbSet<AssessPlan> AssessPlans { get; }
    DbSet<AssessSeatPack> AssessSeatPacks { get; }
    DbSet<AssessAiPack> AssessAiPacks { get; }
    DbSet<AssessAiUsage> AssessAiUsages { get; }
    DbSet<AssessApplication> AssessApplications { get; }
    DbSet<AssessAuditLog> AssessAuditLogs { get; }
    DbSet<AssessPasswordResetRequest> AssessPasswordResetRequests { get; }
    DbSet<AssessLoginCode> AssessLoginCodes { get; }
    DbSet<AssessEmailChangeRequest> AssessEmailChangeRequests { get; }
    DbSet<AssessPaper> AssessPapers { get; }
    DbSet<AssessPaperVersion> AssessPaperVersions { get; }
    DbSet<AssessPayment> AssessPayments { get; }
    DbSet<AssessWalletEntry> AssessWalletEntries { get; }
    DbSet<AssessPayoutAccount> AssessPayoutAccounts { get; }
    DbSet<AssessWithdrawal> AssessWithdrawals { get; }
    DbSet<AssessFormTemplate> AssessFormTemplates { get; }
    DbSet<AssessBankQuestion> AssessBankQuestions { get; }
    DbSet<AssessQuestion> AssessQuestions { get; }
    DbSet<AssessSitting> AssessSittings { get; }
    DbSet<AssessSittingField> AssessSittingFields { get; }
    DbSet<AssessCandidate> AssessCandidates { get; }
    DbSet<AssessAttempt> AssessAttempts { get; }
    DbSet<AssessAttemptDetail> AssessAttemptDetails { get; }
    DbSet<AssessAnswer> AssessAnswers { get; }
    DbSet<AssessOrganization> AssessOrganizations { get; }
    DbSet<AssessOrgUser> AssessOrgUsers { get; }
    DbSet<AssessAccount> AssessAccounts { get; }
    DbSet<AssessOrgSelection> AssessOrgSelections { get; }
    DbSet<AssessTestimonial> AssessTestimonials { get; }
    DbSet<ExpansionWaitlistEntry> ExpansionWaitlistEntries { get; }
    DbSet<AssessFeatureSeen> AssessFeatureSeen { get; }
    DbSet<AssessHandoffCode> AssessHandoffCodes { get; }

    // Renvovex Events.
    DbSet<AssessEvent> AssessEvents { get; }
    DbSet<AssessEventTicketType> AssessEventTicketTypes { get; }
    DbSet<AssessEventField> AssessEventFields { get; }
    DbSet<AssessEventRegistration> AssessEventRegistrations { get; }
    DbSet<AssessEventRegistrationAnswer> AssessEventRegistrationAnswers { get; }
    DbSet<AssessEventCheckIn> AssessEventCheckIns { get; }
    // Renvovex Book (scheduling).
    DbSet<AssessBookingSettings> AssessBookingSettings { get; }
    DbSet<AssessBookingOffer> AssessBookingOffers { get; }
    DbSet<AssessBookingOfferImage> AssessBookingOfferImages { get; }
    DbSet<AssessBookingHours> AssessBookingHours { get; }
    DbSet<AssessBookingBlock> AssessBookingBlocks { get; }
    DbSet<AssessBookingField> AssessBookingFields { get; }
    DbSet<AssessBooking> AssessBookings { get; }
    DbSet<AssessBookingLine> AssessBookingLines { get; }
    DbSet<AssessBookingAnswer> AssessBookingAnswers { get; }

    // Renvovex Assess platform invoicing.
    DbSet<AssessInvoice> AssessInvoices { get; }
    DbSet<AssessInvoiceLine> AssessInvoiceLines { get; }
    DbSet<AssessInvoicePayment> AssessInvoicePayments { get; }
    DbSet<AssessInvoiceNumberCounter> AssessInvoiceNumberCounters { get; }
    DbSet<AssessInvoiceTax> AssessInvoiceTaxes { get; }
    DbSet<AssessStepUpCode> AssessStepUpCodes { get; }
    DbSet<AssessTaxRate> AssessTaxRates { get; }
    DbSet<AssessSmsCreditEntry> AssessSmsCreditEntries { get; }
    DbSet<AssessSeatPackPurchase> AssessSeatPackPurchases { get; }

    // Renvovex Book discount codes.
    DbSet<AssessBookingDiscount> AssessBookingDiscounts { get; }
    DbSet<AssessBookingDiscountOffer> AssessBookingDiscountOffers { get; }
    DbSet<AssessBookingDiscountRedemption> AssessBookingDiscountRedemptions { get; }

    /// <summary>
    /// Has the same signature as DbContext.SaveChangesAsync(CancellationToken), so an EF Core
    /// context satisfies it with its inherited method. That method writes every pending change
    /// across all sets and returns the count of state entries written, which is 0 when nothing is
    /// pending. A failed save there throws and leaves the entries tracked in their changed state.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The delegate receives the cancellation token as an argument instead of capturing one. It
    /// returns a bare Task, so any value it computes must be assigned to a variable it closes over.
    /// </summary>
    Task ExecuteInTransactionAsync(
        Func<CancellationToken, Task> operation,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Runs <paramref name="operation"/> inside a database transaction that holds
    /// a lock keyed on <paramref name="lockKey"/>.
    /// </summary>
    Task ExecuteLockedAsync(
        string lockKey,
        Func<CancellationToken, Task> operation,
        CancellationToken cancellationToken = default);
}
