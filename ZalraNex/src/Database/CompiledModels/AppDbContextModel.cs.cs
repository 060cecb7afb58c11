#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    public partial class AppDbContextModel
    {
        /// <summary>
        /// Builds every entity type, then every foreign key, then every annotation. The three
        /// phases must stay in this order, as explained at the start of each phase below.
        /// </summary>
        partial void Initialize()
        {
            // Phase one creates all entity types before any relationship is wired. Each
            // CreateForeignKey call below takes both the dependent and the principal type. A
            // principal that has not been created yet would leave its variable unassigned, so
            // every type used in phase two must appear in this list first. A new entity type needs
            // a Create call here, a CreateAnnotations call in phase three, and CreateForeignKey
            // calls for any relationships it takes part in. Otherwise it is missing from the
            // runtime model or missing its settings.
            var dataProtectionKey = DataProtectionKeyEntityType.Create(this);
            // AcademicYear is the principal for eight dependents below: AdmissionApplication,
            // Certificate, ClassSubject, Enrollment, ExamCandidate, FeeTemplate,
            // SchoolCensusSupplement and Term. Every one of those calls passes the academicYear
            // local. Deleting this line leaves that name undeclared, so the wiring phase stops
            // compiling instead of failing at run time.
            var academicYear = AcademicYearEntityType.Create(this);
            // ActivityLog is only a dependent. It takes two keys to SchoolUser and one to School,
            // and no call below names it as a principal.
            var activityLog = ActivityLogEntityType.Create(this);
            // AdmissionApplication takes four keys, to AcademicYear, AdmissionFormPayment,
            // ClassRoom and School. It is also the principal for InventoryDispersalRecord, so it
            // sits in the middle of a chain rather than at one end.
            var admissionApplication = AdmissionApplicationEntityType.Create(this);
            // AdmissionFormPayment is a principal for AdmissionApplication and a dependent of
            // School. Its own key is wired after the application's key that points to it, which
            // works because both locals are already assigned when phase two starts.
            var admissionFormPayment = AdmissionFormPaymentEntityType.Create(this);
            // AiCompletionLog has exactly one relationship, a key to School, and no type takes a
            // key to it.
            var aiCompletionLog = AiCompletionLogEntityType.Create(this);
            // Alert, like AppInformation three lines down, appears in no CreateForeignKey call. It
            // is still created here because phase three needs this local to attach its settings,
            // and a type left out of this list would be left out of the model.
            var alert = AlertEntityType.Create(this);
            var announcement = AnnouncementEntityType.Create(this);
            var announcementRead = AnnouncementReadEntityType.Create(this);
            var appInformation = AppInformationEntityType.Create(this);
            // AssessAccount takes no key of its own. It is only a principal, for
            // AssessOrgSelection and AssessOrgUser. AssessOrgUser is in turn the principal for
            // AssessFeatureSeen and AssessTestimonial, so an account reaches those two only
            // through an org user.
            var assessAccount = AssessAccountEntityType.Create(this);
            // AssessAiPack, AssessApplication and AssessAuditLog in this block have no
            // relationships in either direction. Apart from Create, their only call is
            // CreateAnnotations in phase three.
            var assessAiPack = AssessAiPackEntityType.Create(this);
            var assessAiUsage = AssessAiUsageEntityType.Create(this);
            var assessAnswer = AssessAnswerEntityType.Create(this);
            var assessApplication = AssessApplicationEntityType.Create(this);
            var assessAttempt = AssessAttemptEntityType.Create(this);
            var assessAttemptDetail = AssessAttemptDetailEntityType.Create(this);
            var assessAuditLog = AssessAuditLogEntityType.Create(this);
            var assessBankQuestion = AssessBankQuestionEntityType.Create(this);
            // AssessBooking keys to AssessOrganization and is the principal for
            // AssessBookingAnswer and AssessBookingLine. The neighbouring AssessBookingBlock,
            // AssessBookingDiscountRedemption, AssessBookingField and AssessBookingHours take part
            // in no relationship below.
            var assessBooking = AssessBookingEntityType.Create(this);
            var assessBookingAnswer = AssessBookingAnswerEntityType.Create(this);
            var assessBookingBlock = AssessBookingBlockEntityType.Create(this);
            // AssessBookingDiscount keys only to AssessOrganization and is the principal for
            // AssessBookingDiscountOffer. It has no key to AssessBooking or AssessBookingOffer.
            var assessBookingDiscount = AssessBookingDiscountEntityType.Create(this);
            var assessBookingDiscountOffer = AssessBookingDiscountOfferEntityType.Create(this);
            var assessBookingDiscountRedemption = AssessBookingDiscountRedemptionEntityType.Create(this);
            var assessBookingField = AssessBookingFieldEntityType.Create(this);
            var assessBookingHours = AssessBookingHoursEntityType.Create(this);
            var assessBookingLine = AssessBookingLineEntityType.Create(this);
            // AssessBookingOffer keys to AssessOrganization and is the principal for
            // AssessBookingOfferImage, which has no other key. AssessBookingSettings on the line
            // after the image also keys only to AssessOrganization.
            var assessBookingOffer = AssessBookingOfferEntityType.Create(this);
            var assessBookingOfferImage = AssessBookingOfferImageEntityType.Create(this);
            var assessBookingSettings = AssessBookingSettingsEntityType.Create(this);
            // AssessCandidate keys only to AssessSitting and is the principal for AssessAttempt.
            // It has no key to AssessAccount or AssessOrgUser.
            var assessCandidate = AssessCandidateEntityType.Create(this);
            var assessEmailChangeRequest = AssessEmailChangeRequestEntityType.Create(this);
            // AssessEvent is the principal for AssessEventField, AssessEventRegistration and
            // AssessEventTicketType. AssessEventRegistration is the principal for
            // AssessEventCheckIn, AssessEventRegistrationAnswer and AssessPayment, so check-ins
            // and answers reach an event only through a registration.
            var assessEvent = AssessEventEntityType.Create(this);
            var assessEventCheckIn = AssessEventCheckInEntityType.Create(this);
            var assessEventField = AssessEventFieldEntityType.Create(this);
            var assessEventRegistration = AssessEventRegistrationEntityType.Create(this);
            var assessEventRegistrationAnswer = AssessEventRegistrationAnswerEntityType.Create(this);
            var assessEventTicketType = AssessEventTicketTypeEntityType.Create(this);
            var assessFeatureSeen = AssessFeatureSeenEntityType.Create(this);
            var assessFormTemplate = AssessFormTemplateEntityType.Create(this);
            // AssessHandoffCode, AssessInvoiceNumberCounter, AssessLoginCode and
            // AssessPasswordResetRequest, spread over the next lines, have no keys in either
            // direction. Phase three is their only other call.
            var assessHandoffCode = AssessHandoffCodeEntityType.Create(this);
            // AssessInvoice keys to AssessOrganization and is the principal for AssessInvoiceLine,
            // AssessInvoicePayment and AssessInvoiceTax. Each of those three has that single key
            // and nothing else.
            var assessInvoice = AssessInvoiceEntityType.Create(this);
            var assessInvoiceLine = AssessInvoiceLineEntityType.Create(this);
            var assessInvoiceNumberCounter = AssessInvoiceNumberCounterEntityType.Create(this);
            var assessInvoicePayment = AssessInvoicePaymentEntityType.Create(this);
            var assessInvoiceTax = AssessInvoiceTaxEntityType.Create(this);
            var assessLoginCode = AssessLoginCodeEntityType.Create(this);
            var assessOrgSelection = AssessOrgSelectionEntityType.Create(this);
            var assessOrgUser = AssessOrgUserEntityType.Create(this);
            var assessOrganization = AssessOrganizationEntityType.Create(this);
            // AssessPaper keys to AssessOrganization and is the principal for AssessPaperVersion,
            // AssessQuestion and AssessSitting. AssessQuestion is the principal for AssessAnswer.
            // So an answer reaches a paper both through its question and through its attempt's
            // sitting.
            var assessPaper = AssessPaperEntityType.Create(this);
            var assessPaperVersion = AssessPaperVersionEntityType.Create(this);
            var assessPasswordResetRequest = AssessPasswordResetRequestEntityType.Create(this);
            var assessPayment = AssessPaymentEntityType.Create(this);
            var assessPayoutAccount = AssessPayoutAccountEntityType.Create(this);
            // AssessPlan takes no key itself and is only a principal, for AssessOrganization.
            // AssessPayoutAccount just above it has no relationships.
            var assessPlan = AssessPlanEntityType.Create(this);
            var assessQuestion = AssessQuestionEntityType.Create(this);
            // AssessSeatPack and AssessSeatPackPurchase have no keys, not even between the two of
            // them.
            var assessSeatPack = AssessSeatPackEntityType.Create(this);
            var assessSeatPackPurchase = AssessSeatPackPurchaseEntityType.Create(this);
            // AssessSitting keys to AssessOrganization and AssessPaper. It is the principal for
            // AssessAttempt, AssessCandidate, AssessPayment and AssessSittingField.
            var assessSitting = AssessSittingEntityType.Create(this);
            var assessSittingField = AssessSittingFieldEntityType.Create(this);
            // AssessSmsCreditEntry, AssessStepUpCode, AssessTaxRate, AssessWalletEntry and
            // AssessWithdrawal have no relationships. AssessTestimonial among them does have keys,
            // to AssessOrgUser and AssessOrganization.
            var assessSmsCreditEntry = AssessSmsCreditEntryEntityType.Create(this);
            var assessStepUpCode = AssessStepUpCodeEntityType.Create(this);
            var assessTaxRate = AssessTaxRateEntityType.Create(this);
            var assessTestimonial = AssessTestimonialEntityType.Create(this);
            var assessWalletEntry = AssessWalletEntryEntityType.Create(this);
            var assessWithdrawal = AssessWithdrawalEntityType.Create(this);
            // AssessmentWeight comes after the last Assess type, AssessWithdrawal, and is not one
            // of that block. It keys only to School.
            var assessmentWeight = AssessmentWeightEntityType.Create(this);
            var attendanceRecord = AttendanceRecordEntityType.Create(this);
            var attendanceSubmission = AttendanceSubmissionEntityType.Create(this);
            // AuthSession has no relationships, so no key ties a session to SchoolUser, Parent or
            // PlatformAdmin in this model.
            var authSession = AuthSessionEntityType.Create(this);
            // AuthorizedPickupPerson keys to School and Student and is the principal for
            // VisitorLogEntry.
            var authorizedPickupPerson = AuthorizedPickupPersonEntityType.Create(this);
            // Certificate takes four keys, to AcademicYear, School, Student and Term. It is the
            // principal for ExamCandidate, which no type takes a key to.
            var certificate = CertificateEntityType.Create(this);
            var classReportCardBulkJob = ClassReportCardBulkJobEntityType.Create(this);
            // ClassRoom keys to School and TimetablePeriodGroup. Its dependents include
            // AdmissionApplication, AttendanceSubmission, ClassSubject, Enrollment,
            // FeeTemplateClass, Student and TimetableSlot.
            var classRoom = ClassRoomEntityType.Create(this);
            // ClassSubject takes five keys, to AcademicYear, ClassRoom, School, Subject and Staff,
            // which is why its builder has methods up to CreateForeignKey5. A sixth relationship
            // would need a CreateForeignKey6 on that builder and a matching call in phase two.
            var classSubject = ClassSubjectEntityType.Create(this);
            // Enrollment keys to AcademicYear, ClassRoom, School and Student. It is the principal
            // for AttendanceRecord, StudentAssessment, StudentBill and StudentRemark, and each of
            // these also keys to Term. So per-term rows hang off an enrollment rather than
            // directly off a student.
            var enrollment = EnrollmentEntityType.Create(this);
            var examCandidate = ExamCandidateEntityType.Create(this);
            // ExpansionWaitlistEntry has no relationships. The same holds for FeeProblem a few
            // lines down, which has no key to StudentBill or FeePayment.
            var expansionWaitlistEntry = ExpansionWaitlistEntryEntityType.Create(this);
            var expense = ExpenseEntityType.Create(this);
            var expenseCategory = ExpenseCategoryEntityType.Create(this);
            var feeAuditLog = FeeAuditLogEntityType.Create(this);
            // FeeCategory keys to School and is the principal for FeeTemplate. FeeTemplate keys to
            // AcademicYear, FeeCategory, School and Term, and is the principal for
            // FeeTemplateClass and StudentBill.
            var feeCategory = FeeCategoryEntityType.Create(this);
            var feePayment = FeePaymentEntityType.Create(this);
            var feeProblem = FeeProblemEntityType.Create(this);
            var feeTemplate = FeeTemplateEntityType.Create(this);
            var feeTemplateClass = FeeTemplateClassEntityType.Create(this);
            // GradingScale keys to GradingSystem and School, and GradingSystem keys to School. The
            // template pair, in which GradingScaleTemplate keys to GradingSystemTemplate, has no
            // key to School and none to the non-template pair.
            var gradingScale = GradingScaleEntityType.Create(this);
            var gradingScaleTemplate = GradingScaleTemplateEntityType.Create(this);
            var gradingSystem = GradingSystemEntityType.Create(this);
            var gradingSystemTemplate = GradingSystemTemplateEntityType.Create(this);
            var groupOwner = GroupOwnerEntityType.Create(this);
            // Of the three types that start here, the first has no relationships, the second keys
            // only to School, and the third keys to PayslipLine and School.
            var hubtelBankChannel = HubtelBankChannelEntityType.Create(this);
            var hubtelSavedRecipient = HubtelSavedRecipientEntityType.Create(this);
            var hubtelTransaction = HubtelTransactionEntityType.Create(this);
            // ImpersonationAudit has no relationships, so no key ties it to PlatformAdmin,
            // SchoolUser or School.
            var impersonationAudit = ImpersonationAuditEntityType.Create(this);
            var inventoryCategory = InventoryCategoryEntityType.Create(this);
            var inventoryDispersalRecord = InventoryDispersalRecordEntityType.Create(this);
            var inventoryItem = InventoryItemEntityType.Create(this);
            var inventoryItemVariant = InventoryItemVariantEntityType.Create(this);
            var inventoryOrder = InventoryOrderEntityType.Create(this);
            var inventoryStockAdjustment = InventoryStockAdjustmentEntityType.Create(this);
            // Invoice keys only to School. It has no key to StudentBill, FeePayment or the Assess
            // invoice types.
            var invoice = InvoiceEntityType.Create(this);
            // LiteActivation and LiteLicence have no keys, not even between the two of them.
            var liteActivation = LiteActivationEntityType.Create(this);
            var liteLicence = LiteLicenceEntityType.Create(this);
            // Parent takes no key itself. It is the principal for AnnouncementRead,
            // InventoryOrder, ParentOtpRequest, ParentStudent, PushDevice and the session type
            // near the end of this list.
            var parent = ParentEntityType.Create(this);
            // ParentClaimRequest keys only to Student and has no key to Parent. ParentOtpRequest
            // on the next line keys only to Parent, and ParentStudent keys to both.
            var parentClaimRequest = ParentClaimRequestEntityType.Create(this);
            var parentOtpRequest = ParentOtpRequestEntityType.Create(this);
            var parentStudent = ParentStudentEntityType.Create(this);
            // PasswordResetRequest keys to SchoolUser. The separate AssessPasswordResetRequest has
            // no keys at all.
            var passwordResetRequest = PasswordResetRequestEntityType.Create(this);
            var payrollActionCodeRequest = PayrollActionCodeRequestEntityType.Create(this);
            // PayrollRun takes no key itself, not even to School. It is the principal for
            // PayslipLine, SchoolTransferRequest and StatutoryPaymentRecordRun.
            var payrollRun = PayrollRunEntityType.Create(this);
            var payrollScheduleSettings = PayrollScheduleSettingsEntityType.Create(this);
            // PayslipLine keys to PayrollRun and Staff. It is the principal for
            // SchoolTransferRequestLine, StaffLoanRepayment and the transaction type keyed to it
            // further up.
            var payslipLine = PayslipLineEntityType.Create(this);
            // PendingFeePayment has no relationships, so it has no key to StudentBill, Student or
            // School.
            var pendingFeePayment = PendingFeePaymentEntityType.Create(this);
            var pendingSchoolAdminContactChange = PendingSchoolAdminContactChangeEntityType.Create(this);
            var pendingSchoolUserEmailChange = PendingSchoolUserEmailChangeEntityType.Create(this);
            // Plan is only a principal, and only for School. PlatformAdmin on the next line is
            // likewise only a principal, for PushDevice. PlatformNotification and PracticeQuestion
            // after it have no relationships.
            var plan = PlanEntityType.Create(this);
            var platformAdmin = PlatformAdminEntityType.Create(this);
            var platformNotification = PlatformNotificationEntityType.Create(this);
            var practiceQuestion = PracticeQuestionEntityType.Create(this);
            var pushDevice = PushDeviceEntityType.Create(this);
            // School keys to Plan and SchoolGroup and is the principal for a large share of the
            // types here. Neither Plan nor SchoolGroup takes any key of its own.
            var school = SchoolEntityType.Create(this);
            // SchoolAdminContactChangeAuthorization, SchoolDataExportRequest,
            // SchoolDeletionCodeRequest and SchoolDeletionRequest each key only to School.
            // SchoolCensusSupplement also keys to AcademicYear. SchoolOnboardingRequest and
            // SchoolStatutoryRates have no relationships.
            var schoolAdminContactChangeAuthorization = SchoolAdminContactChangeAuthorizationEntityType.Create(this);
            var schoolCensusSupplement = SchoolCensusSupplementEntityType.Create(this);
            var schoolDataExportRequest = SchoolDataExportRequestEntityType.Create(this);
            var schoolDeletionCodeRequest = SchoolDeletionCodeRequestEntityType.Create(this);
            var schoolDeletionRequest = SchoolDeletionRequestEntityType.Create(this);
            // SchoolGroup is the principal for GroupOwner and School, so owners and schools meet
            // at the group. No key links a GroupOwner to a School directly.
            var schoolGroup = SchoolGroupEntityType.Create(this);
            var schoolHubtelAccount = SchoolHubtelAccountEntityType.Create(this);
            var schoolOnboardingRequest = SchoolOnboardingRequestEntityType.Create(this);
            var schoolPaystackSubaccount = SchoolPaystackSubaccountEntityType.Create(this);
            var schoolStatutoryRates = SchoolStatutoryRatesEntityType.Create(this);
            var schoolTransferRequest = SchoolTransferRequestEntityType.Create(this);
            var schoolTransferRequestLine = SchoolTransferRequestLineEntityType.Create(this);
            // SchoolUser keys to School and Staff. Its dependents include ActivityLog,
            // InventoryDispersalRecord, InventoryOrder, InventoryStockAdjustment,
            // PasswordResetRequest, PendingSchoolUserEmailChange, PushDevice, StatusSubscription,
            // SupportConversation and Testimonial.
            var schoolUser = SchoolUserEntityType.Create(this);
            // SchoolWallet and SchoolWalletEntry each key only to School. The entry has no key to
            // the wallet.
            var schoolWallet = SchoolWalletEntityType.Create(this);
            var schoolWalletEntry = SchoolWalletEntryEntityType.Create(this);
            // SmsLog keys to School, while SmsTopupPurchase on the next line has no relationships.
            var smsLog = SmsLogEntityType.Create(this);
            var smsTopupPurchase = SmsTopupPurchaseEntityType.Create(this);
            // Staff keys to School. It is the principal for ClassSubject,
            // InventoryDispersalRecord, PayslipLine, SchoolUser, StaffLoan and
            // StaffPayrollProfile.
            var staff = StaffEntityType.Create(this);
            var staffLoan = StaffLoanEntityType.Create(this);
            var staffLoanRepayment = StaffLoanRepaymentEntityType.Create(this);
            var staffPayrollProfile = StaffPayrollProfileEntityType.Create(this);
            // None of the status types keys to School. StatusSubscription's key to SchoolUser is
            // the only relationship from this group to a type outside it.
            var statusComponentDailyUptime = StatusComponentDailyUptimeEntityType.Create(this);
            var statusIncident = StatusIncidentEntityType.Create(this);
            var statusIncidentComponent = StatusIncidentComponentEntityType.Create(this);
            var statusIncidentUpdate = StatusIncidentUpdateEntityType.Create(this);
            var statusPageComponent = StatusPageComponentEntityType.Create(this);
            var statusSubscription = StatusSubscriptionEntityType.Create(this);
            // StatutoryPaymentRecord is only a principal, for StatutoryPaymentRecordRun.
            // StatutoryRateTable two lines down has no relationships.
            var statutoryPaymentRecord = StatutoryPaymentRecordEntityType.Create(this);
            var statutoryPaymentRecordRun = StatutoryPaymentRecordRunEntityType.Create(this);
            var statutoryRateTable = StatutoryRateTableEntityType.Create(this);
            // StoredFile has no relationships, so no other type's key points at a stored file in
            // this model.
            var storedFile = StoredFileEntityType.Create(this);
            // Student keys to ClassRoom and School. Its dependents include AuthorizedPickupPerson,
            // Certificate, Enrollment, ExamCandidate, FeePayment, InventoryDispersalRecord,
            // InventoryOrder, ParentClaimRequest, ParentStudent, StudentBill and VisitorLogEntry.
            var student = StudentEntityType.Create(this);
            var studentAssessment = StudentAssessmentEntityType.Create(this);
            var studentBill = StudentBillEntityType.Create(this);
            var studentRemark = StudentRemarkEntityType.Create(this);
            var subject = SubjectEntityType.Create(this);
            // SubjectTemplate has no relationships and no key to Subject. TenantSlug,
            // TwoFactorCredential and WorkerRun further down also have none.
            var subjectTemplate = SubjectTemplateEntityType.Create(this);
            var subscriptionPayment = SubscriptionPaymentEntityType.Create(this);
            // SupportConversation keys to School and SchoolUser. SupportMessage keys only to its
            // conversation.
            var supportConversation = SupportConversationEntityType.Create(this);
            var supportMessage = SupportMessageEntityType.Create(this);
            var tenantSlug = TenantSlugEntityType.Create(this);
            // Term keys to AcademicYear and School. It is the principal for AttendanceRecord,
            // AttendanceSubmission, Certificate, FeeTemplate, StudentAssessment, StudentBill,
            // StudentRemark and TimetableSlot.
            var term = TermEntityType.Create(this);
            var testimonial = TestimonialEntityType.Create(this);
            // TimetablePeriod keys to School and TimetablePeriodGroup, and the group keys to
            // School. ClassRoom also keys to the group, so a class and its periods share a group.
            var timetablePeriod = TimetablePeriodEntityType.Create(this);
            var timetablePeriodGroup = TimetablePeriodGroupEntityType.Create(this);
            var timetableSlot = TimetableSlotEntityType.Create(this);
            var timetableSlotAlertLog = TimetableSlotAlertLogEntityType.Create(this);
            var twoFactorCredential = TwoFactorCredentialEntityType.Create(this);
            var visitorLogEntry = VisitorLogEntryEntityType.Create(this);
            // The session type here keys to Student and Parent, and nothing depends on it.
            var whatsAppSession = WhatsAppSessionEntityType.Create(this);
            var workerRun = WorkerRunEntityType.Create(this);

            // Phase two wires relationships. It runs only after every type exists. Each call
            // passes the dependent type first and the principal type second, and the numeric
            // suffix only tells apart several keys on the same dependent. Types that never appear
            // in this phase have no foreign keys, either to or from them.
            AcademicYearEntityType.CreateForeignKey1(academicYear, school);
            // ActivityLog has two separate foreign keys to SchoolUser. They are distinct
            // relationships on different properties, so neither call can be dropped as a
            // duplicate.
            ActivityLogEntityType.CreateForeignKey1(activityLog, schoolUser);
            ActivityLogEntityType.CreateForeignKey2(activityLog, schoolUser);
            ActivityLogEntityType.CreateForeignKey3(activityLog, school);
            // CreateForeignKey methods are static members of the dependent's builder and take both
            // entity types as arguments. Any value they return is discarded, so each call matters
            // only for the relationship it adds.
            AdmissionApplicationEntityType.CreateForeignKey1(admissionApplication, academicYear);
            // An admission application points to both the school and its form payment. The form
            // payment must be created in phase one even though it sorts after the application.
            AdmissionApplicationEntityType.CreateForeignKey2(admissionApplication, admissionFormPayment);
            AdmissionApplicationEntityType.CreateForeignKey3(admissionApplication, classRoom);
            AdmissionApplicationEntityType.CreateForeignKey4(admissionApplication, school);
            AdmissionFormPaymentEntityType.CreateForeignKey1(admissionFormPayment, school);
            AiCompletionLogEntityType.CreateForeignKey1(aiCompletionLog, school);
            AnnouncementEntityType.CreateForeignKey1(announcement, school);
            AnnouncementEntityType.CreateForeignKey2(announcement, subject);
            AnnouncementReadEntityType.CreateForeignKey1(announcementRead, announcement);
            AnnouncementReadEntityType.CreateForeignKey2(announcementRead, parent);
            // From here to AssessTestimonial the calls wire the Assess block. Every principal in
            // this stretch is an Assess type, except School at AssessOrganization's second key.
            AssessAiUsageEntityType.CreateForeignKey1(assessAiUsage, assessOrganization);
            AssessAnswerEntityType.CreateForeignKey1(assessAnswer, assessAttempt);
            AssessAnswerEntityType.CreateForeignKey2(assessAnswer, assessQuestion);
            // AssessAttempt keys to AssessCandidate and AssessSitting, and AssessCandidate also
            // keys to AssessSitting. So an attempt is linked to a sitting both directly and
            // through its candidate.
            AssessAttemptEntityType.CreateForeignKey1(assessAttempt, assessCandidate);
            AssessAttemptEntityType.CreateForeignKey2(assessAttempt, assessSitting);
            AssessAttemptDetailEntityType.CreateForeignKey1(assessAttemptDetail, assessAttempt);
            AssessBankQuestionEntityType.CreateForeignKey1(assessBankQuestion, assessOrganization);
            AssessBookingEntityType.CreateForeignKey1(assessBooking, assessOrganization);
            AssessBookingAnswerEntityType.CreateForeignKey1(assessBookingAnswer, assessBooking);
            AssessBookingDiscountEntityType.CreateForeignKey1(assessBookingDiscount, assessOrganization);
            AssessBookingDiscountOfferEntityType.CreateForeignKey1(assessBookingDiscountOffer, assessBookingDiscount);
            AssessBookingLineEntityType.CreateForeignKey1(assessBookingLine, assessBooking);
            AssessBookingOfferEntityType.CreateForeignKey1(assessBookingOffer, assessOrganization);
            AssessBookingOfferImageEntityType.CreateForeignKey1(assessBookingOfferImage, assessBookingOffer);
            AssessBookingSettingsEntityType.CreateForeignKey1(assessBookingSettings, assessOrganization);
            AssessCandidateEntityType.CreateForeignKey1(assessCandidate, assessSitting);
            AssessEventEntityType.CreateForeignKey1(assessEvent, assessOrganization);
            AssessEventCheckInEntityType.CreateForeignKey1(assessEventCheckIn, assessEventRegistration);
            AssessEventFieldEntityType.CreateForeignKey1(assessEventField, assessEvent);
            AssessEventRegistrationEntityType.CreateForeignKey1(assessEventRegistration, assessEvent);
            // A registration keys to its event directly, and also to a ticket type that keys to an
            // event in turn. So a registration reaches an event along two paths.
            AssessEventRegistrationEntityType.CreateForeignKey2(assessEventRegistration, assessEventTicketType);
            AssessEventRegistrationAnswerEntityType.CreateForeignKey1(assessEventRegistrationAnswer, assessEventRegistration);
            AssessEventTicketTypeEntityType.CreateForeignKey1(assessEventTicketType, assessEvent);
            AssessFeatureSeenEntityType.CreateForeignKey1(assessFeatureSeen, assessOrgUser);
            AssessFormTemplateEntityType.CreateForeignKey1(assessFormTemplate, assessOrganization);
            AssessInvoiceEntityType.CreateForeignKey1(assessInvoice, assessOrganization);
            AssessInvoiceLineEntityType.CreateForeignKey1(assessInvoiceLine, assessInvoice);
            AssessInvoicePaymentEntityType.CreateForeignKey1(assessInvoicePayment, assessInvoice);
            AssessInvoiceTaxEntityType.CreateForeignKey1(assessInvoiceTax, assessInvoice);
            AssessOrgSelectionEntityType.CreateForeignKey1(assessOrgSelection, assessAccount);
            AssessOrgUserEntityType.CreateForeignKey1(assessOrgUser, assessAccount);
            AssessOrgUserEntityType.CreateForeignKey2(assessOrgUser, assessOrganization);
            AssessOrganizationEntityType.CreateForeignKey1(assessOrganization, assessPlan);
            // This is the only key from the Assess block to a type outside it. No call outside the
            // block names an Assess type as principal.
            AssessOrganizationEntityType.CreateForeignKey2(assessOrganization, school);
            AssessPaperEntityType.CreateForeignKey1(assessPaper, assessOrganization);
            AssessPaperVersionEntityType.CreateForeignKey1(assessPaperVersion, assessPaper);
            // AssessPayment has two keys, to AssessEventRegistration and to AssessSitting. The
            // same payment type is therefore a dependent of both a registration and a sitting.
            AssessPaymentEntityType.CreateForeignKey1(assessPayment, assessEventRegistration);
            AssessPaymentEntityType.CreateForeignKey2(assessPayment, assessSitting);
            AssessQuestionEntityType.CreateForeignKey1(assessQuestion, assessPaper);
            AssessSittingEntityType.CreateForeignKey1(assessSitting, assessOrganization);
            AssessSittingEntityType.CreateForeignKey2(assessSitting, assessPaper);
            AssessSittingFieldEntityType.CreateForeignKey1(assessSittingField, assessSitting);
            AssessTestimonialEntityType.CreateForeignKey1(assessTestimonial, assessOrgUser);
            AssessTestimonialEntityType.CreateForeignKey2(assessTestimonial, assessOrganization);
            AssessmentWeightEntityType.CreateForeignKey1(assessmentWeight, school);
            // AttendanceRecord reaches a student only through Enrollment. AttendanceSubmission
            // below keys to ClassRoom instead, so the two attendance types hang off different
            // principals.
            AttendanceRecordEntityType.CreateForeignKey1(attendanceRecord, enrollment);
            AttendanceRecordEntityType.CreateForeignKey2(attendanceRecord, school);
            AttendanceRecordEntityType.CreateForeignKey3(attendanceRecord, term);
            AttendanceSubmissionEntityType.CreateForeignKey1(attendanceSubmission, classRoom);
            AttendanceSubmissionEntityType.CreateForeignKey2(attendanceSubmission, school);
            AttendanceSubmissionEntityType.CreateForeignKey3(attendanceSubmission, term);
            AuthorizedPickupPersonEntityType.CreateForeignKey1(authorizedPickupPerson, school);
            AuthorizedPickupPersonEntityType.CreateForeignKey2(authorizedPickupPerson, student);
            CertificateEntityType.CreateForeignKey1(certificate, academicYear);
            CertificateEntityType.CreateForeignKey2(certificate, school);
            CertificateEntityType.CreateForeignKey3(certificate, student);
            CertificateEntityType.CreateForeignKey4(certificate, term);
            ClassReportCardBulkJobEntityType.CreateForeignKey1(classReportCardBulkJob, school);
            ClassRoomEntityType.CreateForeignKey1(classRoom, school);
            ClassRoomEntityType.CreateForeignKey2(classRoom, timetablePeriodGroup);
            ClassSubjectEntityType.CreateForeignKey1(classSubject, academicYear);
            ClassSubjectEntityType.CreateForeignKey2(classSubject, classRoom);
            ClassSubjectEntityType.CreateForeignKey3(classSubject, school);
            ClassSubjectEntityType.CreateForeignKey4(classSubject, subject);
            ClassSubjectEntityType.CreateForeignKey5(classSubject, staff);
            EnrollmentEntityType.CreateForeignKey1(enrollment, academicYear);
            EnrollmentEntityType.CreateForeignKey2(enrollment, classRoom);
            EnrollmentEntityType.CreateForeignKey3(enrollment, school);
            EnrollmentEntityType.CreateForeignKey4(enrollment, student);
            ExamCandidateEntityType.CreateForeignKey1(examCandidate, academicYear);
            // ExamCandidate references Certificate, and Certificate in turn references
            // AcademicYear, School, Student and Term. All of these must exist before these calls
            // run.
            ExamCandidateEntityType.CreateForeignKey2(examCandidate, certificate);
            ExamCandidateEntityType.CreateForeignKey3(examCandidate, school);
            ExamCandidateEntityType.CreateForeignKey4(examCandidate, student);
            // Expense keys to ExpenseCategory and School, and ExpenseCategory keys to School as
            // well. So an expense reaches a school both directly and through its category.
            ExpenseEntityType.CreateForeignKey1(expense, expenseCategory);
            ExpenseEntityType.CreateForeignKey2(expense, school);
            ExpenseCategoryEntityType.CreateForeignKey1(expenseCategory, school);
            FeeAuditLogEntityType.CreateForeignKey1(feeAuditLog, school);
            FeeAuditLogEntityType.CreateForeignKey2(feeAuditLog, studentBill);
            FeeCategoryEntityType.CreateForeignKey1(feeCategory, school);
            FeePaymentEntityType.CreateForeignKey1(feePayment, school);
            // StudentBill also keys to Student, so a fee payment names its student both directly
            // and through its bill.
            FeePaymentEntityType.CreateForeignKey2(feePayment, studentBill);
            FeePaymentEntityType.CreateForeignKey3(feePayment, student);
            FeeTemplateEntityType.CreateForeignKey1(feeTemplate, academicYear);
            FeeTemplateEntityType.CreateForeignKey2(feeTemplate, feeCategory);
            FeeTemplateEntityType.CreateForeignKey3(feeTemplate, school);
            FeeTemplateEntityType.CreateForeignKey4(feeTemplate, term);
            FeeTemplateClassEntityType.CreateForeignKey1(feeTemplateClass, classRoom);
            FeeTemplateClassEntityType.CreateForeignKey2(feeTemplateClass, feeTemplate);
            FeeTemplateClassEntityType.CreateForeignKey3(feeTemplateClass, school);
            GradingScaleEntityType.CreateForeignKey1(gradingScale, gradingSystem);
            GradingScaleEntityType.CreateForeignKey2(gradingScale, school);
            GradingScaleTemplateEntityType.CreateForeignKey1(gradingScaleTemplate, gradingSystemTemplate);
            GradingSystemEntityType.CreateForeignKey1(gradingSystem, school);
            GroupOwnerEntityType.CreateForeignKey1(groupOwner, schoolGroup);
            HubtelSavedRecipientEntityType.CreateForeignKey1(hubtelSavedRecipient, school);
            // HubtelTransaction references PayslipLine, which ties this transaction type into the
            // payroll relationships further down.
            HubtelTransactionEntityType.CreateForeignKey1(hubtelTransaction, payslipLine);
            HubtelTransactionEntityType.CreateForeignKey2(hubtelTransaction, school);
            InventoryCategoryEntityType.CreateForeignKey1(inventoryCategory, school);
            // InventoryDispersalRecord has six foreign keys. Its principals include SchoolUser,
            // AdmissionApplication, Staff, Student, School and a variant, so all of them must
            // already be created.
            InventoryDispersalRecordEntityType.CreateForeignKey1(inventoryDispersalRecord, schoolUser);
            InventoryDispersalRecordEntityType.CreateForeignKey2(inventoryDispersalRecord, admissionApplication);
            InventoryDispersalRecordEntityType.CreateForeignKey3(inventoryDispersalRecord, staff);
            InventoryDispersalRecordEntityType.CreateForeignKey4(inventoryDispersalRecord, student);
            InventoryDispersalRecordEntityType.CreateForeignKey5(inventoryDispersalRecord, school);
            InventoryDispersalRecordEntityType.CreateForeignKey6(inventoryDispersalRecord, inventoryItemVariant);
            // With these keys, an InventoryOrder reaches a school by two paths: its own key to
            // School, and the chain InventoryItemVariant to InventoryItem to InventoryCategory to
            // School.
            InventoryItemEntityType.CreateForeignKey1(inventoryItem, inventoryCategory);
            InventoryItemEntityType.CreateForeignKey2(inventoryItem, school);
            InventoryItemVariantEntityType.CreateForeignKey1(inventoryItemVariant, inventoryItem);
            InventoryOrderEntityType.CreateForeignKey1(inventoryOrder, schoolUser);
            InventoryOrderEntityType.CreateForeignKey2(inventoryOrder, parent);
            InventoryOrderEntityType.CreateForeignKey3(inventoryOrder, school);
            InventoryOrderEntityType.CreateForeignKey4(inventoryOrder, student);
            InventoryOrderEntityType.CreateForeignKey5(inventoryOrder, inventoryItemVariant);
            InventoryStockAdjustmentEntityType.CreateForeignKey1(inventoryStockAdjustment, schoolUser);
            InventoryStockAdjustmentEntityType.CreateForeignKey2(inventoryStockAdjustment, school);
            InventoryStockAdjustmentEntityType.CreateForeignKey3(inventoryStockAdjustment, inventoryItemVariant);
            InvoiceEntityType.CreateForeignKey1(invoice, school);
            // ParentClaimRequest is the only parent-named type here whose single key goes to
            // Student rather than Parent.
            ParentClaimRequestEntityType.CreateForeignKey1(parentClaimRequest, student);
            ParentOtpRequestEntityType.CreateForeignKey1(parentOtpRequest, parent);
            ParentStudentEntityType.CreateForeignKey1(parentStudent, parent);
            ParentStudentEntityType.CreateForeignKey2(parentStudent, student);
            PasswordResetRequestEntityType.CreateForeignKey1(passwordResetRequest, schoolUser);
            PayrollActionCodeRequestEntityType.CreateForeignKey1(payrollActionCodeRequest, school);
            PayrollScheduleSettingsEntityType.CreateForeignKey1(payrollScheduleSettings, school);
            // PayslipLine's two keys join payroll to staff. The transaction type,
            // SchoolTransferRequestLine and StaffLoanRepayment all reach PayrollRun through this
            // line type.
            PayslipLineEntityType.CreateForeignKey1(payslipLine, payrollRun);
            PayslipLineEntityType.CreateForeignKey2(payslipLine, staff);
            PendingSchoolAdminContactChangeEntityType.CreateForeignKey1(pendingSchoolAdminContactChange, school);
            PendingSchoolUserEmailChangeEntityType.CreateForeignKey1(pendingSchoolUserEmailChange, schoolUser);
            // PushDevice has foreign keys to three different owner types: Parent, PlatformAdmin
            // and SchoolUser.
            PushDeviceEntityType.CreateForeignKey1(pushDevice, parent);
            PushDeviceEntityType.CreateForeignKey2(pushDevice, platformAdmin);
            PushDeviceEntityType.CreateForeignKey3(pushDevice, schoolUser);
            // School is itself a dependent of Plan and SchoolGroup, as well as the principal for
            // most other types. This is why phase one creates every type before any relationship.
            SchoolEntityType.CreateForeignKey1(school, plan);
            SchoolEntityType.CreateForeignKey2(school, schoolGroup);
            SchoolAdminContactChangeAuthorizationEntityType.CreateForeignKey1(schoolAdminContactChangeAuthorization, school);
            SchoolCensusSupplementEntityType.CreateForeignKey1(schoolCensusSupplement, academicYear);
            SchoolCensusSupplementEntityType.CreateForeignKey2(schoolCensusSupplement, school);
            SchoolDataExportRequestEntityType.CreateForeignKey1(schoolDataExportRequest, school);
            SchoolDeletionCodeRequestEntityType.CreateForeignKey1(schoolDeletionCodeRequest, school);
            SchoolDeletionRequestEntityType.CreateForeignKey1(schoolDeletionRequest, school);
            SchoolHubtelAccountEntityType.CreateForeignKey1(schoolHubtelAccount, school);
            SchoolPaystackSubaccountEntityType.CreateForeignKey1(schoolPaystackSubaccount, school);
            SchoolTransferRequestEntityType.CreateForeignKey1(schoolTransferRequest, payrollRun);
            SchoolTransferRequestEntityType.CreateForeignKey2(schoolTransferRequest, school);
            SchoolTransferRequestLineEntityType.CreateForeignKey1(schoolTransferRequestLine, payslipLine);
            SchoolTransferRequestLineEntityType.CreateForeignKey2(schoolTransferRequestLine, schoolTransferRequest);
            SchoolUserEntityType.CreateForeignKey1(schoolUser, school);
            // SchoolUser references Staff, while Staff references School. Because creation and
            // wiring are split into two phases, the declaration order of these types does not
            // matter.
            SchoolUserEntityType.CreateForeignKey2(schoolUser, staff);
            SchoolWalletEntityType.CreateForeignKey1(schoolWallet, school);
            SchoolWalletEntryEntityType.CreateForeignKey1(schoolWalletEntry, school);
            SmsLogEntityType.CreateForeignKey1(smsLog, school);
            StaffEntityType.CreateForeignKey1(staff, school);
            // StaffLoanRepayment keys to StaffLoan and PayslipLine, and both of those key to
            // Staff. So a repayment reaches a staff member through its loan and through its
            // payslip line.
            StaffLoanEntityType.CreateForeignKey1(staffLoan, staff);
            StaffLoanRepaymentEntityType.CreateForeignKey1(staffLoanRepayment, payslipLine);
            StaffLoanRepaymentEntityType.CreateForeignKey2(staffLoanRepayment, staffLoan);
            StaffPayrollProfileEntityType.CreateForeignKey1(staffPayrollProfile, staff);
            // These five calls wire the status group. The daily uptime, incident component and
            // incident update types key only to StatusIncident or StatusPageComponent, and nothing
            // here keys them to School.
            StatusComponentDailyUptimeEntityType.CreateForeignKey1(statusComponentDailyUptime, statusPageComponent);
            StatusIncidentComponentEntityType.CreateForeignKey1(statusIncidentComponent, statusIncident);
            StatusIncidentComponentEntityType.CreateForeignKey2(statusIncidentComponent, statusPageComponent);
            StatusIncidentUpdateEntityType.CreateForeignKey1(statusIncidentUpdate, statusIncident);
            StatusSubscriptionEntityType.CreateForeignKey1(statusSubscription, schoolUser);
            // StatutoryPaymentRecordRun references both PayrollRun and StatutoryPaymentRecord.
            StatutoryPaymentRecordRunEntityType.CreateForeignKey1(statutoryPaymentRecordRun, payrollRun);
            StatutoryPaymentRecordRunEntityType.CreateForeignKey2(statutoryPaymentRecordRun, statutoryPaymentRecord);
            // Student references ClassRoom, ClassRoom references School and TimetablePeriodGroup,
            // and Enrollment references Student and ClassRoom again. These chains are valid only
            // because wiring is deferred until all types exist.
            StudentEntityType.CreateForeignKey1(student, classRoom);
            StudentEntityType.CreateForeignKey2(student, school);
            // StudentAssessment, StudentBill and StudentRemark all key to Enrollment, School and
            // Term. StudentAssessment adds Subject; StudentBill adds FeeTemplate and Student.
            StudentAssessmentEntityType.CreateForeignKey1(studentAssessment, enrollment);
            StudentAssessmentEntityType.CreateForeignKey2(studentAssessment, school);
            StudentAssessmentEntityType.CreateForeignKey3(studentAssessment, subject);
            StudentAssessmentEntityType.CreateForeignKey4(studentAssessment, term);
            StudentBillEntityType.CreateForeignKey1(studentBill, enrollment);
            StudentBillEntityType.CreateForeignKey2(studentBill, feeTemplate);
            StudentBillEntityType.CreateForeignKey3(studentBill, school);
            StudentBillEntityType.CreateForeignKey4(studentBill, student);
            StudentBillEntityType.CreateForeignKey5(studentBill, term);
            StudentRemarkEntityType.CreateForeignKey1(studentRemark, enrollment);
            StudentRemarkEntityType.CreateForeignKey2(studentRemark, school);
            StudentRemarkEntityType.CreateForeignKey3(studentRemark, term);
            SubjectEntityType.CreateForeignKey1(subject, school);
            SubscriptionPaymentEntityType.CreateForeignKey1(subscriptionPayment, school);
            SupportConversationEntityType.CreateForeignKey1(supportConversation, school);
            SupportConversationEntityType.CreateForeignKey2(supportConversation, schoolUser);
            SupportMessageEntityType.CreateForeignKey1(supportMessage, supportConversation);
            TermEntityType.CreateForeignKey1(term, academicYear);
            TermEntityType.CreateForeignKey2(term, school);
            TestimonialEntityType.CreateForeignKey1(testimonial, school);
            TestimonialEntityType.CreateForeignKey2(testimonial, schoolUser);
            TimetablePeriodEntityType.CreateForeignKey1(timetablePeriod, school);
            TimetablePeriodEntityType.CreateForeignKey2(timetablePeriod, timetablePeriodGroup);
            TimetablePeriodGroupEntityType.CreateForeignKey1(timetablePeriodGroup, school);
            // TimetableSlot takes five keys. The ClassSubject key already leads to a ClassRoom,
            // and the slot also keys to ClassRoom directly.
            TimetableSlotEntityType.CreateForeignKey1(timetableSlot, classRoom);
            TimetableSlotEntityType.CreateForeignKey2(timetableSlot, classSubject);
            TimetableSlotEntityType.CreateForeignKey3(timetableSlot, school);
            TimetableSlotEntityType.CreateForeignKey4(timetableSlot, term);
            TimetableSlotEntityType.CreateForeignKey5(timetableSlot, timetablePeriod);
            TimetableSlotAlertLogEntityType.CreateForeignKey1(timetableSlotAlertLog, school);
            TimetableSlotAlertLogEntityType.CreateForeignKey2(timetableSlotAlertLog, timetableSlot);
            // VisitorLogEntry references AuthorizedPickupPerson, which itself references Student
            // and School.
            VisitorLogEntryEntityType.CreateForeignKey1(visitorLogEntry, authorizedPickupPerson);
            VisitorLogEntryEntityType.CreateForeignKey2(visitorLogEntry, school);
            VisitorLogEntryEntityType.CreateForeignKey3(visitorLogEntry, student);
            WhatsAppSessionEntityType.CreateForeignKey1(whatsAppSession, student);
            WhatsAppSessionEntityType.CreateForeignKey2(whatsAppSession, parent);

            // Phase three applies per-type annotations, such as table, column and index settings.
            // It runs last so that each type already has its full set of keys and navigations when
            // its settings are attached. Every type created in phase one gets exactly one call
            // here, including types with no relationships, such as DataProtectionKey.
            DataProtectionKeyEntityType.CreateAnnotations(dataProtectionKey);
            // Phase three repeats phase one's 175 types, in the same order, with one
            // CreateAnnotations call each. Comparing the two lists entry by entry shows a missing
            // or extra call.
            AcademicYearEntityType.CreateAnnotations(academicYear);
            ActivityLogEntityType.CreateAnnotations(activityLog);
            AdmissionApplicationEntityType.CreateAnnotations(admissionApplication);
            AdmissionFormPaymentEntityType.CreateAnnotations(admissionFormPayment);
            AiCompletionLogEntityType.CreateAnnotations(aiCompletionLog);
            // Alert has no foreign key, so this call and its Create call are all the setup it gets
            // in this method.
            AlertEntityType.CreateAnnotations(alert);
            AnnouncementEntityType.CreateAnnotations(announcement);
            AnnouncementReadEntityType.CreateAnnotations(announcementRead);
            AppInformationEntityType.CreateAnnotations(appInformation);
            AssessAccountEntityType.CreateAnnotations(assessAccount);
            AssessAiPackEntityType.CreateAnnotations(assessAiPack);
            AssessAiUsageEntityType.CreateAnnotations(assessAiUsage);
            AssessAnswerEntityType.CreateAnnotations(assessAnswer);
            AssessApplicationEntityType.CreateAnnotations(assessApplication);
            AssessAttemptEntityType.CreateAnnotations(assessAttempt);
            AssessAttemptDetailEntityType.CreateAnnotations(assessAttemptDetail);
            AssessAuditLogEntityType.CreateAnnotations(assessAuditLog);
            AssessBankQuestionEntityType.CreateAnnotations(assessBankQuestion);
            AssessBookingEntityType.CreateAnnotations(assessBooking);
            AssessBookingAnswerEntityType.CreateAnnotations(assessBookingAnswer);
            AssessBookingBlockEntityType.CreateAnnotations(assessBookingBlock);
            AssessBookingDiscountEntityType.CreateAnnotations(assessBookingDiscount);
            AssessBookingDiscountOfferEntityType.CreateAnnotations(assessBookingDiscountOffer);
            AssessBookingDiscountRedemptionEntityType.CreateAnnotations(assessBookingDiscountRedemption);
            AssessBookingFieldEntityType.CreateAnnotations(assessBookingField);
            AssessBookingHoursEntityType.CreateAnnotations(assessBookingHours);
            AssessBookingLineEntityType.CreateAnnotations(assessBookingLine);
            AssessBookingOfferEntityType.CreateAnnotations(assessBookingOffer);
            AssessBookingOfferImageEntityType.CreateAnnotations(assessBookingOfferImage);
            AssessBookingSettingsEntityType.CreateAnnotations(assessBookingSettings);
            AssessCandidateEntityType.CreateAnnotations(assessCandidate);
            AssessEmailChangeRequestEntityType.CreateAnnotations(assessEmailChangeRequest);
            AssessEventEntityType.CreateAnnotations(assessEvent);
            AssessEventCheckInEntityType.CreateAnnotations(assessEventCheckIn);
            AssessEventFieldEntityType.CreateAnnotations(assessEventField);
            AssessEventRegistrationEntityType.CreateAnnotations(assessEventRegistration);
            AssessEventRegistrationAnswerEntityType.CreateAnnotations(assessEventRegistrationAnswer);
            AssessEventTicketTypeEntityType.CreateAnnotations(assessEventTicketType);
            AssessFeatureSeenEntityType.CreateAnnotations(assessFeatureSeen);
            AssessFormTemplateEntityType.CreateAnnotations(assessFormTemplate);
            AssessHandoffCodeEntityType.CreateAnnotations(assessHandoffCode);
            AssessInvoiceEntityType.CreateAnnotations(assessInvoice);
            AssessInvoiceLineEntityType.CreateAnnotations(assessInvoiceLine);
            AssessInvoiceNumberCounterEntityType.CreateAnnotations(assessInvoiceNumberCounter);
            AssessInvoicePaymentEntityType.CreateAnnotations(assessInvoicePayment);
            AssessInvoiceTaxEntityType.CreateAnnotations(assessInvoiceTax);
            AssessLoginCodeEntityType.CreateAnnotations(assessLoginCode);
            AssessOrgSelectionEntityType.CreateAnnotations(assessOrgSelection);
            AssessOrgUserEntityType.CreateAnnotations(assessOrgUser);
            // Each call takes only its own entity type. Nothing in the arguments ties one call to
            // another; the AssessOrganization call gets no reference to School even though the two
            // are linked above.
            AssessOrganizationEntityType.CreateAnnotations(assessOrganization);
            AssessPaperEntityType.CreateAnnotations(assessPaper);
            AssessPaperVersionEntityType.CreateAnnotations(assessPaperVersion);
            AssessPasswordResetRequestEntityType.CreateAnnotations(assessPasswordResetRequest);
            AssessPaymentEntityType.CreateAnnotations(assessPayment);
            AssessPayoutAccountEntityType.CreateAnnotations(assessPayoutAccount);
            AssessPlanEntityType.CreateAnnotations(assessPlan);
            AssessQuestionEntityType.CreateAnnotations(assessQuestion);
            AssessSeatPackEntityType.CreateAnnotations(assessSeatPack);
            AssessSeatPackPurchaseEntityType.CreateAnnotations(assessSeatPackPurchase);
            AssessSittingEntityType.CreateAnnotations(assessSitting);
            AssessSittingFieldEntityType.CreateAnnotations(assessSittingField);
            AssessSmsCreditEntryEntityType.CreateAnnotations(assessSmsCreditEntry);
            AssessStepUpCodeEntityType.CreateAnnotations(assessStepUpCode);
            AssessTaxRateEntityType.CreateAnnotations(assessTaxRate);
            AssessTestimonialEntityType.CreateAnnotations(assessTestimonial);
            AssessWalletEntryEntityType.CreateAnnotations(assessWalletEntry);
            AssessWithdrawalEntityType.CreateAnnotations(assessWithdrawal);
            AssessmentWeightEntityType.CreateAnnotations(assessmentWeight);
            AttendanceRecordEntityType.CreateAnnotations(attendanceRecord);
            AttendanceSubmissionEntityType.CreateAnnotations(attendanceSubmission);
            AuthSessionEntityType.CreateAnnotations(authSession);
            AuthorizedPickupPersonEntityType.CreateAnnotations(authorizedPickupPerson);
            CertificateEntityType.CreateAnnotations(certificate);
            ClassReportCardBulkJobEntityType.CreateAnnotations(classReportCardBulkJob);
            ClassRoomEntityType.CreateAnnotations(classRoom);
            ClassSubjectEntityType.CreateAnnotations(classSubject);
            EnrollmentEntityType.CreateAnnotations(enrollment);
            ExamCandidateEntityType.CreateAnnotations(examCandidate);
            ExpansionWaitlistEntryEntityType.CreateAnnotations(expansionWaitlistEntry);
            ExpenseEntityType.CreateAnnotations(expense);
            ExpenseCategoryEntityType.CreateAnnotations(expenseCategory);
            FeeAuditLogEntityType.CreateAnnotations(feeAuditLog);
            FeeCategoryEntityType.CreateAnnotations(feeCategory);
            FeePaymentEntityType.CreateAnnotations(feePayment);
            FeeProblemEntityType.CreateAnnotations(feeProblem);
            FeeTemplateEntityType.CreateAnnotations(feeTemplate);
            FeeTemplateClassEntityType.CreateAnnotations(feeTemplateClass);
            GradingScaleEntityType.CreateAnnotations(gradingScale);
            GradingScaleTemplateEntityType.CreateAnnotations(gradingScaleTemplate);
            GradingSystemEntityType.CreateAnnotations(gradingSystem);
            GradingSystemTemplateEntityType.CreateAnnotations(gradingSystemTemplate);
            GroupOwnerEntityType.CreateAnnotations(groupOwner);
            HubtelBankChannelEntityType.CreateAnnotations(hubtelBankChannel);
            HubtelSavedRecipientEntityType.CreateAnnotations(hubtelSavedRecipient);
            HubtelTransactionEntityType.CreateAnnotations(hubtelTransaction);
            ImpersonationAuditEntityType.CreateAnnotations(impersonationAudit);
            InventoryCategoryEntityType.CreateAnnotations(inventoryCategory);
            InventoryDispersalRecordEntityType.CreateAnnotations(inventoryDispersalRecord);
            InventoryItemEntityType.CreateAnnotations(inventoryItem);
            InventoryItemVariantEntityType.CreateAnnotations(inventoryItemVariant);
            InventoryOrderEntityType.CreateAnnotations(inventoryOrder);
            InventoryStockAdjustmentEntityType.CreateAnnotations(inventoryStockAdjustment);
            InvoiceEntityType.CreateAnnotations(invoice);
            LiteActivationEntityType.CreateAnnotations(liteActivation);
            LiteLicenceEntityType.CreateAnnotations(liteLicence);
            ParentEntityType.CreateAnnotations(parent);
            ParentClaimRequestEntityType.CreateAnnotations(parentClaimRequest);
            ParentOtpRequestEntityType.CreateAnnotations(parentOtpRequest);
            ParentStudentEntityType.CreateAnnotations(parentStudent);
            PasswordResetRequestEntityType.CreateAnnotations(passwordResetRequest);
            PayrollActionCodeRequestEntityType.CreateAnnotations(payrollActionCodeRequest);
            PayrollRunEntityType.CreateAnnotations(payrollRun);
            PayrollScheduleSettingsEntityType.CreateAnnotations(payrollScheduleSettings);
            PayslipLineEntityType.CreateAnnotations(payslipLine);
            PendingFeePaymentEntityType.CreateAnnotations(pendingFeePayment);
            PendingSchoolAdminContactChangeEntityType.CreateAnnotations(pendingSchoolAdminContactChange);
            PendingSchoolUserEmailChangeEntityType.CreateAnnotations(pendingSchoolUserEmailChange);
            PlanEntityType.CreateAnnotations(plan);
            PlatformAdminEntityType.CreateAnnotations(platformAdmin);
            PlatformNotificationEntityType.CreateAnnotations(platformNotification);
            PracticeQuestionEntityType.CreateAnnotations(practiceQuestion);
            PushDeviceEntityType.CreateAnnotations(pushDevice);
            // School's settings are attached only after every key naming it as principal has been
            // wired. The phase order gives the same guarantee to each type in this list.
            SchoolEntityType.CreateAnnotations(school);
            SchoolAdminContactChangeAuthorizationEntityType.CreateAnnotations(schoolAdminContactChangeAuthorization);
            SchoolCensusSupplementEntityType.CreateAnnotations(schoolCensusSupplement);
            SchoolDataExportRequestEntityType.CreateAnnotations(schoolDataExportRequest);
            SchoolDeletionCodeRequestEntityType.CreateAnnotations(schoolDeletionCodeRequest);
            SchoolDeletionRequestEntityType.CreateAnnotations(schoolDeletionRequest);
            SchoolGroupEntityType.CreateAnnotations(schoolGroup);
            SchoolHubtelAccountEntityType.CreateAnnotations(schoolHubtelAccount);
            SchoolOnboardingRequestEntityType.CreateAnnotations(schoolOnboardingRequest);
            SchoolPaystackSubaccountEntityType.CreateAnnotations(schoolPaystackSubaccount);
            SchoolStatutoryRatesEntityType.CreateAnnotations(schoolStatutoryRates);
            SchoolTransferRequestEntityType.CreateAnnotations(schoolTransferRequest);
            SchoolTransferRequestLineEntityType.CreateAnnotations(schoolTransferRequestLine);
            SchoolUserEntityType.CreateAnnotations(schoolUser);
            SchoolWalletEntityType.CreateAnnotations(schoolWallet);
            SchoolWalletEntryEntityType.CreateAnnotations(schoolWalletEntry);
            SmsLogEntityType.CreateAnnotations(smsLog);
            SmsTopupPurchaseEntityType.CreateAnnotations(smsTopupPurchase);
            StaffEntityType.CreateAnnotations(staff);
            StaffLoanEntityType.CreateAnnotations(staffLoan);
            StaffLoanRepaymentEntityType.CreateAnnotations(staffLoanRepayment);
            StaffPayrollProfileEntityType.CreateAnnotations(staffPayrollProfile);
            StatusComponentDailyUptimeEntityType.CreateAnnotations(statusComponentDailyUptime);
            StatusIncidentEntityType.CreateAnnotations(statusIncident);
            StatusIncidentComponentEntityType.CreateAnnotations(statusIncidentComponent);
            StatusIncidentUpdateEntityType.CreateAnnotations(statusIncidentUpdate);
            StatusPageComponentEntityType.CreateAnnotations(statusPageComponent);
            StatusSubscriptionEntityType.CreateAnnotations(statusSubscription);
            StatutoryPaymentRecordEntityType.CreateAnnotations(statutoryPaymentRecord);
            StatutoryPaymentRecordRunEntityType.CreateAnnotations(statutoryPaymentRecordRun);
            StatutoryRateTableEntityType.CreateAnnotations(statutoryRateTable);
            StoredFileEntityType.CreateAnnotations(storedFile);
            // Student is annotated after every key that uses it as principal or dependent has been
            // wired above.
            StudentEntityType.CreateAnnotations(student);
            StudentAssessmentEntityType.CreateAnnotations(studentAssessment);
            StudentBillEntityType.CreateAnnotations(studentBill);
            StudentRemarkEntityType.CreateAnnotations(studentRemark);
            SubjectEntityType.CreateAnnotations(subject);
            SubjectTemplateEntityType.CreateAnnotations(subjectTemplate);
            SubscriptionPaymentEntityType.CreateAnnotations(subscriptionPayment);
            SupportConversationEntityType.CreateAnnotations(supportConversation);
            SupportMessageEntityType.CreateAnnotations(supportMessage);
            TenantSlugEntityType.CreateAnnotations(tenantSlug);
            TermEntityType.CreateAnnotations(term);
            TestimonialEntityType.CreateAnnotations(testimonial);
            TimetablePeriodEntityType.CreateAnnotations(timetablePeriod);
            TimetablePeriodGroupEntityType.CreateAnnotations(timetablePeriodGroup);
            TimetableSlotEntityType.CreateAnnotations(timetableSlot);
            TimetableSlotAlertLogEntityType.CreateAnnotations(timetableSlotAlertLog);
            TwoFactorCredentialEntityType.CreateAnnotations(twoFactorCredential);
            VisitorLogEntryEntityType.CreateAnnotations(visitorLogEntry);
            WhatsAppSessionEntityType.CreateAnnotations(whatsAppSession);
            // WorkerRun ends the list, matching the last entry of phase one. A type added after it
            // there belongs after this line here, so the two lists stay aligned.
            WorkerRunEntityType.CreateAnnotations(workerRun);

            // Model-level default for key value generation: identity columns of the BY DEFAULT
            // kind. In PostgreSQL, such a column still accepts an explicitly supplied value on
            // insert, unlike the ALWAYS kind.
            // The citext extension used by the SchoolUsers email column, so a database created from
            // this model has the type.
            AddAnnotation("Npgsql:PostgresExtension:citext", ",,");
            // Set at model level, this acts as the default strategy. A key property whose own
            // annotations set a different strategy does not take this one.
            AddAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);
            // Stored as a plain string annotation on the model. Changing it adds or alters no
            // entity type, key or table configured above.
            AddAnnotation("ProductVersion", "10.0.10");
            // PostgreSQL truncates identifiers longer than 63 bytes. Table, key and index names
            // must be shortened to fit, or two long names could collide after truncation.
            AddAnnotation("Relational:MaxIdentifierLength", 63);
        }
    }
}
