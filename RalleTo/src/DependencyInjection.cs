/*
 * Wires the application layer's services into the dependency-injection container through one
 * extension method that hosts call on their IServiceCollection at startup. Nearly every service is
 * mapped from its interface to one implementation with a scoped lifetime. Within one scope, such
 * as an ASP.NET Core request, every consumer of a service therefore shares a single instance, and
 * that instance is disposed when the scope ends. The exceptions are singletons: a help-content
 * provider, the system clock and one password hasher per kind of account. Two invoice providers
 * and a first-admin provisioner are also registered under their concrete classes, so callers can
 * ask for them by type rather than through an interface.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using RalleTo.Application.AcademicYears;
using RalleTo.Application.AI;
using RalleTo.Application.AssessmentWeights;
using RalleTo.Application.Assessments;
using RalleTo.Application.Accounts;
using RalleTo.Application.Activity;
using RalleTo.Application.Admissions;
using RalleTo.Application.Alerts;
using RalleTo.Application.Impersonation;
using RalleTo.Application.Attendance;
using RalleTo.Application.Announcements;
using RalleTo.Application.ClassRooms;
using RalleTo.Application.ExamCandidates;
using RalleTo.Application.Common;
using RalleTo.Application.Dashboard;
using RalleTo.Application.Enrollments;
using RalleTo.Application.PushNotifications;
using RalleTo.Application.Expenses;
using RalleTo.Application.FeeCategories;
using RalleTo.Application.FeePayments;
using RalleTo.Application.FeeTemplates;
using RalleTo.Application.GradingSystems;
using RalleTo.Application.GradingSystemTemplates;
using RalleTo.Application.GroupOwners;
using RalleTo.Application.Identity;
using RalleTo.Application.Inventory;
using RalleTo.Application.Payments;
using RalleTo.Application.Invoices;
using RalleTo.Application.LiteLicences;
using RalleTo.Application.Notifications;
using RalleTo.Application.Parents;
using RalleTo.Application.ParentApp;
using RalleTo.Application.Payroll;
using RalleTo.Application.PlatformAdmins;
using RalleTo.Application.Plans;
using RalleTo.Application.Platform;
using RalleTo.Application.PlatformJobs;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Application.PracticeQuestions;
using RalleTo.Application.Files;
using RalleTo.Application.Assess;
using RalleTo.Application.HubtelBankChannels;
using RalleTo.Application.Remarks;
using RalleTo.Application.SchoolDataExports;
using RalleTo.Application.SchoolDeletion;
using RalleTo.Application.Schools;
using RalleTo.Application.SchoolSignup;
using RalleTo.Application.Setup;
using RalleTo.Application.Slugs;
using RalleTo.Application.StatusPage;
using RalleTo.Application.StudentBills;
using RalleTo.Application.Subscriptions;
using RalleTo.Application.SchoolGroups;
using RalleTo.Application.SmsTopup;
using RalleTo.Application.Support;
using RalleTo.Application.StaffMembers;
using RalleTo.Application.Students;
using RalleTo.Application.SubjectTemplates;
using RalleTo.Application.Subjects;
using RalleTo.Application.Testimonials;
using RalleTo.Application.Timetables;
using RalleTo.Application.Certificates;
using RalleTo.Application.Terms;
using RalleTo.Application.TwoFactor;
using RalleTo.Application.VisitorManagement;
using RalleTo.Application.Waitlist;
using RalleTo.Application.WhatsApp;
using RalleTo.Domain.Entities;

namespace RalleTo;

/// <summary>
/// Static and non-generic because C# only allows extension methods to be declared in such a class.
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Only adds service descriptors; nothing is constructed or resolved here. An implementation's
    /// constructor dependencies are checked only when the built provider first creates it, or at
    /// build time if the host turns on validation. Calling this method twice appends every Add
    /// registration a second time. When one instance is resolved, the last descriptor for a service
    /// type wins, while the TryAdd entry is not duplicated. For the same reason, a test can swap in
    /// a fake by registering its own mapping after this call.
    /// </summary>
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        // Scoped services have to be resolved from a scope. Code that runs outside a request, such
        // as a hosted background worker, must create its own scope first. Resolving a scoped
        // service from the root provider either throws when scope validation is on, or silently
        // keeps that instance alive for the lifetime of the app.
        services.AddScoped<ISchoolDashboardService, SchoolDashboardService>();
        services.AddScoped<ISchoolDashboardChartService, SchoolDashboardChartService>();
        services.AddScoped<IPlatformAdminService, PlatformAdminService>();
        services.AddScoped<IPlatformDashboardService, PlatformDashboardService>();
        services.AddScoped<IPlatformDashboardChartService, PlatformDashboardChartService>();
        services.AddScoped<IPlatformSchoolService, PlatformSchoolService>();
        services.AddScoped<IPlatformSchoolStatsService, PlatformSchoolStatsService>();
        services.AddScoped<IWaitlistService, WaitlistService>();
        services.AddScoped<IPlatformNotchService, PlatformNotchService>();
        services.AddScoped<IPlatformJobsService, PlatformJobsService>();
        services.AddScoped<IPlatformPayoutAccountService, PlatformPayoutAccountService>();
        services.AddScoped<ISchoolService, SchoolService>();
        services.AddScoped<ISchoolAdminContactService, SchoolAdminContactService>();
        services.AddScoped<ISlugService, SlugService>();
        // The registrations from here through the Assess block are independent descriptors, so
        // their order carries no meaning. A service that depends on another one in the block
        // receives it from the same scope, wherever either line sits.
        services.AddScoped<IAssessPlanService, AssessPlanService>();
        services.AddScoped<IAssessApplicationService, AssessApplicationService>();
        services.AddScoped<IAssessAuditService, AssessAuditService>();
        services.AddScoped<IAssessCodeLoginService, AssessCodeLoginService>();
        services.AddScoped<IAssessPaymentReportService, AssessPaymentReportService>();
        services.AddScoped<IAssessAuthService, AssessAuthService>();
        services.AddScoped<IAssessSettingsService, AssessSettingsService>();
        services.AddScoped<IAssessTestimonialService, AssessTestimonialService>();
        services.AddScoped<IAssessLiveService, AssessLiveService>();
        services.AddScoped<IAssessSebService, AssessSebService>();
        services.AddScoped<IAssessWhatsNewService, AssessWhatsNewService>();
        services.AddScoped<IAssessAccountService, AssessAccountService>();
        services.AddScoped<IAssessResultsService, AssessResultsService>();
        services.AddScoped<IAssessSitService, AssessSitService>();
        services.AddScoped<IAssessPaymentService, AssessPaymentService>();
        services.AddScoped<IAssessContactService, AssessContactService>();
        services.AddScoped<IAssessCandidateService, AssessCandidateService>();
        services.AddScoped<IAssessSittingService, AssessSittingService>();
        services.AddScoped<IAssessEventService, AssessEventService>();
        services.AddScoped<IAssessBookingService, AssessBookingService>();
        services.AddScoped<IAssessInvoiceService, AssessInvoiceService>();
        services.AddScoped<IAssessStepUpService, AssessStepUpService>();
        services.AddScoped<IAssessSmsCreditsService, AssessSmsCreditsService>();
        services.AddScoped<IAssessBookingDiscountService, AssessBookingDiscountService>();
        services.AddScoped<IAssessPaperService, AssessPaperService>();
        services.AddScoped<IAssessTemplateService, AssessTemplateService>();
        services.AddScoped<IAssessQuestionBankService, AssessQuestionBankService>();
        services.AddScoped<IAssessAiPackService, AssessAiPackService>();
        services.AddScoped<IAssessAiBillingService, AssessAiBillingService>();
        services.AddScoped<IAssessSeatPackBillingService, AssessSeatPackBillingService>();
        services.AddScoped<IAssessAiCreditsService, AssessAiCreditsService>();
        services.AddScoped<IAssessAiQuestionsService, AssessAiQuestionsService>();
        services.AddScoped<IAssessDemoService, AssessDemoService>();
        services.AddScoped<IAssessPasswordResetService, AssessPasswordResetService>();
        services.AddScoped<IAssessDashboardService, AssessDashboardService>();
        services.AddScoped<IAssessOrganizationService, AssessOrganizationService>();
        services.AddScoped<IAssessSchoolLinkService, AssessSchoolLinkService>();
        services.AddScoped<IAssessTeamService, AssessTeamService>();
        // Idempotent first-admin provisioning: invoked by the payment return
        // flow as a belt-and-braces alongside the Hubtel callback, so a
        // purchaser is never left without an org admin.
        services.AddScoped<AssessFirstAdminProvisioner>();
        services.AddScoped<IAssessBillingService, AssessBillingService>();
        services.AddScoped<ISchoolOnboardingService, SchoolOnboardingService>();
        services.AddScoped<ISchoolSignupService, SchoolSignupService>();
        services.AddScoped<IPortalResolverService, PortalResolverService>();
        services.AddScoped<ISubjectService, SubjectService>();
        services.AddScoped<IClassRoomService, ClassRoomService>();
        services.AddScoped<IStudentService, StudentService>();
        services.AddScoped<IAdminReportCardService, AdminReportCardService>();
        services.AddScoped<IClassReportCardBulkJobService, ClassReportCardBulkJobService>();
        services.AddScoped<IClassReportCardGenerationService, ClassReportCardGenerationService>();
        services.AddScoped<IStudentDataReportService, StudentDataReportService>();
        services.AddScoped<IBulkStudentExcelService, BulkStudentExcelService>();
        services.AddScoped<IBulkStudentImportService, BulkStudentImportService>();
        services.AddScoped<IStudentBillsReportService, StudentBillsReportService>();
        services.AddScoped<IEnrollmentService, EnrollmentService>();
        services.AddScoped<IPushDeviceService, PushDeviceService>();
        services.AddScoped<IAcademicYearService, AcademicYearService>();
        services.AddScoped<ITermService, TermService>();
        services.AddScoped<ITermStructureAlertService, TermStructureAlertService>();
        services.AddScoped<IStaffService, StaffService>();
        services.AddScoped<IStaffDataReportService, StaffDataReportService>();
        services.AddScoped<IBulkStaffExcelService, BulkStaffExcelService>();
        services.AddScoped<IBulkStaffImportService, BulkStaffImportService>();
        services.AddScoped<IBulkImportNotificationService, BulkImportNotificationService>();
        services.AddScoped<ISubjectTemplateService, SubjectTemplateService>();
        services.AddScoped<IFeeCategoryService, FeeCategoryService>();
        services.AddScoped<IFeeTemplateService, FeeTemplateService>();
        services.AddScoped<IStudentBillService, StudentBillService>();
        services.AddScoped<IFeePaymentService, FeePaymentService>();
        services.AddScoped<ISchoolSmsService, SchoolSmsService>();
        // SMS delivery log (admin > Sms Logs).
        services.AddScoped<ISmsLogService, SmsLogService>();
        services.AddScoped<IPlatformSmsService, PlatformSmsService>();
        services.AddScoped<IPaymentAlertService, PaymentAlertService>();
        services.AddScoped<IAssessmentWeightService, AssessmentWeightService>();
        services.AddScoped<IAssessmentService, AssessmentService>();
        services.AddScoped<IAttendanceService, AttendanceService>();
        services.AddScoped<IAnnouncementService, AnnouncementService>();
        services.AddScoped<IAiCompletionService, AiCompletionService>();
        services.AddScoped<IAiUsageService, AiUsageService>();
        // Unlike the services around it, this provider is a singleton: one instance serves every
        // request for the life of the app. It must not take any of the scoped services in this
        // method as a constructor dependency, because it would keep the first scope's instance
        // long after that scope had ended. ASP.NET Core rejects such a graph when scope validation
        // is on, which is the default in Development. Scoped services may depend on this provider
        // freely.
        services.AddSingleton<IHelpContentProvider, HelpContentProvider>();
        services.AddScoped<ISupportCopilotService, SupportCopilotService>();
        services.AddScoped<IPracticeQuestionService, PracticeQuestionService>();
        services.AddScoped<IPracticeQuestionGenerationService, PracticeQuestionGenerationService>();
        services.AddScoped<IGradingSystemTemplateService, GradingSystemTemplateService>();
        services.AddScoped<IHubtelBankChannelService, HubtelBankChannelService>();
        services.AddScoped<IGradingSystemService, GradingSystemService>();
        services.AddScoped<IRemarkService, RemarkService>();
        services.AddScoped<IAccountService, AccountService>();
        services.AddScoped<IMobileSessionService, MobileSessionService>();
        services.AddScoped<ISchoolUserService, SchoolUserService>();
        // The server-side half of the new-school guide: academic year, terms,
        // classes, grading.
        services.AddScoped<ISchoolSetupService, SchoolSetupService>();
        services.AddScoped<IImpersonationService, ImpersonationService>();
        services.AddScoped<IParentService, ParentService>();
        services.AddScoped<IAdmissionService, AdmissionService>();
        // Staff side of admissions: the applications list and the approval step
        // that turns an application into a Student.
        services.AddScoped<IAdmissionAdminService, AdmissionAdminService>();
        services.AddScoped<ICertificateService, CertificateService>();
        services.AddScoped<ICertificateVerificationService, CertificateVerificationService>();
        services.AddScoped<IExamCandidateService, ExamCandidateService>();
        services.AddScoped<IVisitorManagementService, VisitorManagementService>();
        services.AddScoped<ISchoolGroupService, SchoolGroupService>();
        services.AddScoped<IGroupOwnerService, GroupOwnerService>();
        services.AddScoped<IPlanService, PlanService>();
        services.AddScoped<ISubscriptionPaymentService, SubscriptionPaymentService>();
        services.AddScoped<ISubscriptionRenewalInvoiceService, SubscriptionRenewalInvoiceService>();
        services.AddScoped<ISmsTopupService, SmsTopupService>();
        // TryAdd registers the clock only if no TimeProvider descriptor exists when this line
        // runs. A host or test that registers its own TimeProvider before calling AddApplication
        // keeps it. One registered afterwards is simply appended and still wins when a single
        // instance is resolved. The registered instance is TimeProvider.System, which reads the
        // machine's real clock and is shared by every consumer.
        services.TryAddSingleton(TimeProvider.System);
        services.AddScoped<ILiteLicenceService, LiteLicenceService>();
        services.AddScoped<ILiteLicenceSigner, LiteLicenceSigner>();
        services.AddScoped<ILiteActivationService, LiteActivationService>();
        services.AddScoped<ILiteLicenceAdminService, LiteLicenceAdminService>();
        // Parent access and student claims.
        services.AddScoped<IParentAuthService, ParentAuthService>();
        services.AddScoped<IParentStudentMatchService, ParentStudentMatchService>();
        services.AddScoped<IParentClaimService, ParentClaimService>();
        services.AddScoped<IParentAccountService, ParentAccountService>();
        // Parent app — academics.
        services.AddScoped<IParentAcademicsService, ParentAcademicsService>();
        services.AddScoped<IReportCardService, ReportCardService>();
        services.AddScoped<IParentBillsService, ParentBillsService>();
        services.AddScoped<IParentAttendanceService, ParentAttendanceService>();
        services.AddScoped<IParentInventoryDispersalService, ParentInventoryDispersalService>();
        services.AddScoped<IParentPaymentService, ParentPaymentService>();
        services.AddScoped<IParentInventoryPurchaseService, ParentInventoryPurchaseService>();
        services.AddScoped<IWhatsAppInboundService, WhatsAppInboundService>();
        services.AddScoped<ISchoolWalletService, SchoolWalletService>();
        services.AddScoped<ISchoolTransferService, SchoolTransferService>();
        // Server-side double-check of a payout's outcome.
        services.AddScoped<IHubtelPayoutVerificationService, HubtelPayoutVerificationService>();
        // The payroll services are all scoped. When a run, its disbursement, its notifications and
        // its confirmation step are resolved within one request, they share the same instance of
        // each scoped dependency they have in common. Work one of them stages on such a shared
        // object is visible to the others in that request.
        services.AddScoped<IStaffPayrollProfileService, StaffPayrollProfileService>();
        services.AddScoped<IPayrollRunService, PayrollRunService>();
        services.AddScoped<IStatutoryRateTableService, StatutoryRateTableService>();
        services.AddScoped<ISchoolStatutoryRatesService, SchoolStatutoryRatesService>();
        services.AddScoped<IPayrollScheduleSettingsService, PayrollScheduleSettingsService>();
        services.AddScoped<IPayrollDisbursementService, PayrollDisbursementService>();
        services.AddScoped<IPayrollNotificationService, PayrollNotificationService>();
        services.AddScoped<IPayslipNotificationService, PayslipNotificationService>();
        services.AddScoped<IPayrollActionConfirmationService, PayrollActionConfirmationService>();
        services.AddScoped<IStaffLoanService, StaffLoanService>();
        services.AddScoped<IStatutoryPaymentService, StatutoryPaymentService>();
        services.AddScoped<IExpenseCategoryService, ExpenseCategoryService>();
        services.AddScoped<IExpenseService, ExpenseService>();
        services.AddScoped<IInventoryCategoryService, InventoryCategoryService>();
        services.AddScoped<IInventoryItemService, InventoryItemService>();
        services.AddScoped<IInventoryDispersalService, InventoryDispersalService>();
        services.AddScoped<IInventoryOrderService, InventoryOrderService>();
        services.AddScoped<ITimetableService, TimetableService>();
        services.AddScoped<IFileProxyService, FileProxyService>();
        services.AddScoped<ITestimonialService, TestimonialService>();
        services.AddScoped<IActivityLogger, ActivityLogger>();
        services.AddScoped<IActivityPushService, ActivityPushService>();
        services.AddScoped<IActivityFeedService, ActivityFeedService>();
        services.AddScoped<IAlertService, AlertService>();
        services.AddScoped<IAlertDispatchService, AlertDispatchService>();
        services.AddScoped<IPlatformNotifier, PlatformNotifier>();
        // The platform's own engineering-status voice — incidents and
        // maintenance windows. One service for the whole platform, like the
        // platform notifier.
        services.AddScoped<IStatusPageService, StatusPageService>();
        services.AddScoped<IStatusSubscriptionNotifier, StatusSubscriptionNotifier>();
        services.AddScoped<IPlatformNotificationFeedService, PlatformNotificationFeedService>();
        // Per-gateway invoice connectors. Each one owns the whole construct
        // of its document — see IInvoiceProvider — so that switching which
        // gateway a school chose as its RECEIVING gateway cannot change the
        // shape of the invoice an older purchase points at. The concrete
        // types are registered alongside the interface solely so
        // InvoiceService can hand a LOCKED invoice back to the provider that
        // issued it, whatever the school's current choice has since moved to.
        services.AddScoped<IInvoiceProvider, PaystackInvoiceProvider>();
        // This descriptor is separate from the IInvoiceProvider mapping above it. Within one
        // scope, resolving IInvoiceProvider and resolving PaystackInvoiceProvider therefore yield
        // two different instances, and any state held on one is not seen by the other. In this
        // method the Paystack class is the only IInvoiceProvider implementation, so an injected
        // IEnumerable<IInvoiceProvider> contains just that one entry.
        services.AddScoped<PaystackInvoiceProvider>();
        // HubtelInvoiceProvider can be resolved here only by its concrete type, since this method
        // maps no interface to it.
        services.AddScoped<HubtelInvoiceProvider>();
        // Shares the scoped lifetime of the invoice providers, so it can take them as constructor
        // dependencies without holding them past the end of their scope.
        services.AddScoped<IInvoiceService, InvoiceService>();
        // Settlement of a gateway payment.
        services.AddScoped<ITransactionFinalizer, TransactionFinalizer>();
        // Hubtel account + callback verification.
        services.AddScoped<IHubtelSecretProtector, HubtelSecretProtector>();
        services.AddScoped<IHubtelAccountService, HubtelAccountService>();
        services.AddScoped<IHubtelCallbackProcessor, HubtelCallbackProcessor>();
        services.AddScoped<IHubtelStatusChecker, HubtelStatusChecker>();
        // Two money flows the payments SDK does not carry — wallet balance
        // and account readiness.
        services.AddScoped<IHubtelFinanceService, HubtelFinanceService>();
        // The payee details a parent or staff member keeps on file for
        // withdrawals.
        services.AddScoped<IHubtelSavedRecipientService, HubtelSavedRecipientService>();
        services.AddScoped<IAppInformationService, AppInformationService>();
        services.AddScoped<IPlatformPaymentGatewayResolver, PlatformPaymentGatewayResolver>();
        // Two-factor secret protection, used for both platform admins and
        // school users.
        services.AddScoped<ITwoFactorSecretProtector, TwoFactorSecretProtector>();
        services.AddScoped<ISchoolDataExportService, SchoolDataExportService>();
        services.AddScoped<ISchoolDataExportGenerationService, SchoolDataExportGenerationService>();
        services.AddScoped<ICensusSupplementService, CensusSupplementService>();
        // Destructive school deletion.
        services.AddScoped<ISchoolDeletionService, SchoolDeletionService>();
        // Password hashers are singletons, one closed generic type per kind of account. Each
        // account type resolves its own IPasswordHasher<T>, and a hasher for any other T is not
        // registered by this method. Injecting these singletons into the scoped services above
        // raises no lifetime conflict. PasswordHasher<T> marks each hash with its format version,
        // and VerifyHashedPassword can return SuccessRehashNeeded for an older format. Callers
        // that act on that result can rehash and store the password after a successful login.
        services.AddSingleton<IPasswordHasher<PlatformAdmin>, PasswordHasher<PlatformAdmin>>();
        services.AddSingleton<IPasswordHasher<SchoolUser>, PasswordHasher<SchoolUser>>();
        services.AddSingleton<IPasswordHasher<Parent>, PasswordHasher<Parent>>();
        services.AddSingleton<IPasswordHasher<GroupOwner>, PasswordHasher<GroupOwner>>();
        services.AddSingleton<IPasswordHasher<AssessOrgUser>, PasswordHasher<AssessOrgUser>>();

        // Hands back the same collection it was given, so startup code can chain further
        // registrations directly onto this call.
        return services;
    }
}
