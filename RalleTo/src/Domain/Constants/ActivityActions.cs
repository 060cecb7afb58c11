/*
 * Holds the action codes as const strings, each written as area.event in lower snake case and
 * grouped by feature. Because they are const, each value is copied into calling code when that
 * code compiles. A changed value therefore reaches a caller only after the caller is rebuilt. Rows
 * already written keep the old string, so changing a value splits one action across two codes in
 * the log.
 */
namespace RalleTo.Domain.Constants;

/// <summary>
/// Canonical dot-namespaced action codes for ActivityLog.Action. Stored as a plain
/// string (no enum); this class just keeps the codes consistent across the codebase.
/// </summary>
public static class ActivityActions
{
    public const string AuthLogin = "auth.login";
    /// <summary>
    /// Assessment, remark and certificate codes share the submitted, approved and returned verbs. A
    /// suffix match on .approved therefore finds exactly three codes: assessment.approved,
    /// remark.approved and certificate.approved.
    /// </summary>
    public const string AssessmentSubmitted = "assessment.submitted";
    public const string AssessmentApproved = "assessment.approved";
    public const string AssessmentReturned = "assessment.returned";
    public const string RemarkSubmitted = "remark.submitted";
    public const string RemarkApproved = "remark.approved";
    public const string RemarkReturned = "remark.returned";
    /// <summary>
    /// The attendance. prefix covers three codes: marked, submitted and unsubmitted.
    /// </summary>
    public const string AttendanceMarked = "attendance.marked";
    public const string AttendanceSubmitted = "attendance.submitted";
    public const string AttendanceUnsubmitted = "attendance.unsubmitted";
    public const string AnnouncementCreated = "announcement.created";
    public const string AnnouncementStatusChanged = "announcement.status_changed";
    public const string AcademicYearClosed = "academic_year.closed";
    public const string NotificationSettingsChanged = "notification_settings.changed";
    public const string ReportCardSettingsChanged = "report_card_settings.changed";
    public const string SubscriptionInvoiceCreated = "subscription.invoice_created";
    public const string SubscriptionInvoicePaid = "subscription.invoice_paid";
    public const string SubscriptionInvoicePaymentFailed = "subscription.invoice_payment_failed";
    public const string HubtelCommissionInvoiceCreated = "hubtel_commission.invoice_created";
    /// <summary>
    /// The stored code says provider_reverted, not enforced, so filters over the log must match
    /// this string rather than the constant name.
    /// </summary>
    public const string HubtelCommissionEnforced = "hubtel_commission.provider_reverted";
    /// <summary>
    /// The string's area is admission, without the application part of the constant name.
    /// </summary>
    public const string AdmissionApplicationSubmitted = "admission.submitted";
    public const string StudentUpdated = "student.updated";

    // Certificates
    public const string CertificateCreated = "certificate.created";
    public const string CertificateEdited = "certificate.edited";
    public const string CertificateSubmitted = "certificate.submitted";
    public const string CertificateApproved = "certificate.approved";
    public const string CertificateReturned = "certificate.returned";

    // Exam candidates
    public const string ExamCandidateMarked = "exam_candidate.marked";
    public const string ExamCandidateSubjectsUpdated = "exam_candidate.subjects_updated";
    public const string ExamCandidateIndexNumberSet = "exam_candidate.index_number_set";
    public const string ExamCandidateConfirmed = "exam_candidate.confirmed";
    public const string ExamCandidateRemoved = "exam_candidate.removed";

    // Visitor management
    public const string PickupPersonAdded = "pickup_person.added";
    public const string PickupPersonDeactivated = "pickup_person.deactivated";
    public const string VisitorCheckedIn = "visitor.checked_in";
    public const string VisitorCheckedOut = "visitor.checked_out";

    // Settings & Data
    public const string DataExportRequested = "data_export.requested";
    public const string SchoolDeletionRequested = "school_deletion.requested";
    public const string SchoolDeletionCancelled = "school_deletion.cancelled";

    // Payroll
    public const string PayrollStaffProfileSetUp = "payroll_staff_profile.set_up";
    /// <summary>
    /// Every payroll code starts with payroll_, so a prefix match on payroll_ finds all eight. A
    /// match on payroll_loan. finds only PayrollLoanIssued, because the repayment code's area is
    /// payroll_loan_repayment.
    /// </summary>
    public const string PayrollPaymentSent = "payroll_payment.sent";
    public const string PayrollAutoDisburseToggled = "payroll_auto_disburse.toggled";
    public const string PayrollApprovalReminderSent = "payroll_approval_reminder.sent";
    public const string PayrollAutoDisburseSkipped = "payroll_auto_disburse.skipped";
    public const string PayrollLowBalanceAlertSent = "payroll_low_balance_alert.sent";
    public const string PayrollLoanIssued = "payroll_loan.issued";
    public const string PayrollLoanRepaymentRecorded = "payroll_loan_repayment.recorded";

    /// <summary>
    /// Sits outside the payroll group but uses the same low_balance_alert.sent wording as
    /// PayrollLowBalanceAlertSent.
    /// </summary>
    public const string SmsLowBalanceAlertSent = "sms_low_balance_alert.sent";

    // Practice-question exports (hub worksheet / answer-key downloads).
    public const string PracticeQuestionWorksheetDownloaded = "practice_question_worksheet.downloaded";
    public const string PracticeQuestionAnswerKeyDownloaded = "practice_question_answer_key.downloaded";
}
