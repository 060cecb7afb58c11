using System.Net;
using static EvvoRix.Email.EmailLayout;

namespace EvvoRix.Email;

// ── School emails ─────────────────────────────────────────────────────────────
// Sent to school staff, parents and billing contacts. Caller text goes through E (HtmlEncode);
// links go into buttons as given, like the other builders.

public static class SchoolEmails
{
    /// <summary>
    /// Every caller-supplied string in a title or body goes through this, so names, emails and
    /// codes cannot add markup. Link URLs are the only caller values inserted without it.
    /// </summary>
    private static string E(string value) => WebUtility.HtmlEncode(value);

    /// <summary>
    /// Always two decimal places with no thousands separator, and rounds to two places; for
    /// example, 1234.5 renders as "GHS 1234.50". The decimal separator follows the current culture.
    /// </summary>
    private static string Money(decimal amountMajor) => $"GHS {amountMajor:0.00}";

    /// <summary>
    /// Each item is encoded before joining. An empty list gives an empty string, so the surrounding
    /// sentence ends with nothing before the full stop.
    /// </summary>
    private static string List(IReadOnlyList<string> items) => string.Join(", ", items.Select(i => E(i)));

    /// <summary>
    /// The code is encoded like any other caller text. The large size and wide letter spacing keep
    /// it easy to read and copy.
    /// </summary>
    private static string Code(string code) =>
        $"<p style=\"font-family:{FontStack};color:#1a1a1a;font-size:32px;font-weight:700;letter-spacing:8px;margin:0 0 16px 0;\">{E(code)}</p>";

    /// <summary>
    /// The title is inserted into both Wrap and the H2 without encoding, so every caller passes an
    /// already-encoded title. Blocks are concatenated as given and must already be built HTML; an
    /// empty string block adds nothing.
    /// </summary>
    private static string Mail(string title, params string[] blocks) => Wrap(
        title: title,
        body: $"""
        <tr><td>
          {H2(title)}
          {string.Concat(blocks)}
        </td></tr>
        """);

    // ── Accounts and sign-in ──────────────────────────────────────────────────

    public static string UserInvitationHtml(string recipientName, string schoolName, string email, string password, string loginUrl) => Mail(
        $"Invitation to {E(schoolName)}",
        P($"Hi {E(recipientName)}, you have been added to {E(schoolName)} on Renvovex. Here are your sign-in details:"),
        P($"<strong>Email:</strong> {E(email)}<br><strong>Temporary password:</strong> {E(password)}"),
        P("For your security, you will be asked to change this password when you first sign in."),
        Button(loginUrl, "Sign in to Renvovex"));

    /// <summary>
    /// The new password is shown in the body as passed in. The wording promises a forced change at
    /// next sign-in, which only holds if the caller has set that flag.
    /// </summary>
    public static string PasswordResetByAdminHtml(string recipientName, string schoolName, string email, string password, string loginUrl) => Mail(
        "Your password was reset",
        P($"Hi {E(recipientName)}, an admin at {E(schoolName)} reset your Renvovex password. Here are your new sign-in details:"),
        P($"<strong>Email:</strong> {E(email)}<br><strong>New password:</strong> {E(password)}"),
        P("You will be asked to change this password when you next sign in."),
        Button(loginUrl, "Sign in to Renvovex"));

    public static string ParentPasswordLoginHtml(string parentName, string schoolName, string phone, string password, string loginUrl) => Mail(
        $"Your {E(schoolName)} parent portal login",
        P($"Hi {E(parentName)}, {E(schoolName)} has set up your parent portal account. Here are your sign-in details:"),
        P($"<strong>Phone number:</strong> {E(phone)}<br><strong>Password:</strong> {E(password)}"),
        Button(loginUrl, "Sign in to the parent portal"));

    /// <summary>
    /// A null subscriptionNote drops that paragraph entirely. Any non-null note, even an empty one,
    /// still goes through P.
    /// </summary>
    public static string AdminCredentialsHtml(string schoolName, string email, string password, string schoolUrl, string? subscriptionNote) => Mail(
        $"{E(schoolName)} is live on Renvovex",
        P($"{E(schoolName)} is set up and ready. Here are the school admin's sign-in details:"),
        P($"<strong>Email:</strong> {E(email)}<br><strong>Temporary password:</strong> {E(password)}"),
        subscriptionNote is null ? "" : P(E(subscriptionNote)),
        Button(schoolUrl, "Sign in to Renvovex"));

    /// <summary>
    /// "15 minutes" is fixed wording and must match the lifetime given to the reset token where the
    /// link is issued.
    /// </summary>
    public static string PasswordResetLinkHtml(string recipientName, string schoolName, string resetLink) => Mail(
        "Reset your password",
        P($"Hi {E(recipientName)}, we received a request to reset your Renvovex password for {E(schoolName)}. Click the button below to choose a new one:"),
        Button(resetLink, "Reset password"),
        P("This link expires in 15 minutes. If you didn't ask for this, ignore this email; your password will not change."));

    /// <summary>
    /// The time is printed in whatever offset the value carries but always labelled GMT, so pass a
    /// UTC value. The month abbreviation follows the current culture.
    /// </summary>
    public static string PasswordChangedAlertHtml(string recipientName, string schoolName, string ipAddress, DateTimeOffset changedAt, string resetUrl, string accountUrl) => Mail(
        "Your password was changed",
        P($"Hi {E(recipientName)}, the password on your {E(schoolName)} Renvovex account was just changed."),
        P($"<strong>Time:</strong> {changedAt:dd MMM yyyy, HH:mm} GMT<br><strong>IP address:</strong> {E(ipAddress)}"),
        P($"If this wasn't you, <a href=\"{resetUrl}\" style=\"color:{LinkColor};text-decoration:none;\">reset your password</a> and review your <a href=\"{accountUrl}\" style=\"color:{LinkColor};text-decoration:none;\">account settings</a>."));

    /// <summary>
    /// A null location leaves out the Location line. Device and IP address are always shown.
    /// </summary>
    public static string LoginNotificationHtml(string recipientName, string schoolName, string ipAddress, DateTimeOffset loginAt, string device, string? location, string resetUrl, string accountUrl) => Mail(
        "New sign-in detected",
        P($"Hi {E(recipientName)}, a new sign-in to your {E(schoolName)} Renvovex account was recorded."),
        P($"<strong>Time:</strong> {loginAt:dd MMM yyyy, HH:mm} GMT<br><strong>Device:</strong> {E(device)}<br><strong>IP address:</strong> {E(ipAddress)}" +
          (location is null ? "" : $"<br><strong>Location:</strong> {E(location)}")),
        P($"If this wasn't you, <a href=\"{resetUrl}\" style=\"color:{LinkColor};text-decoration:none;\">reset your password</a> and sign out sessions you don't recognise in your <a href=\"{accountUrl}\" style=\"color:{LinkColor};text-decoration:none;\">account settings</a>."));

    /// <summary>
    /// Same GMT rule as the other alerts: pass enabledAt in UTC.
    /// </summary>
    public static string TwoFactorEnabledAlertHtml(string recipientName, string schoolName, DateTimeOffset enabledAt) => Mail(
        "Two-factor authentication enabled",
        P($"Hi {E(recipientName)}, two-factor authentication was turned on for your {E(schoolName)} Renvovex account on {enabledAt:dd MMM yyyy, HH:mm} GMT."),
        P("If you didn't do this, contact your school admin immediately."));

    /// <summary>
    /// The expiry here is 15 minutes. The onboarding code says 5 and the contact, payroll and
    /// deletion codes say 10, and each text must match the lifetime its issuer gives the code.
    /// </summary>
    public static string EmailChangeCodeHtml(string recipientName, string newEmail, string code) => Mail(
        "Confirm your new email",
        P($"Hi {E(recipientName)}, use this code to make <strong>{E(newEmail)}</strong> your Renvovex sign-in email:"),
        Code(code),
        P("This code expires in 15 minutes. If you did not ask for this, ignore this email."));

    public static string EmailChangedAlertHtml(string recipientName, string schoolName, string oldEmail, string newEmail, string ipAddress, DateTimeOffset changedAt) => Mail(
        "Your sign-in email was changed",
        P($"Hi {E(recipientName)}, the sign-in email on your {E(schoolName)} Renvovex account was changed from <strong>{E(oldEmail)}</strong> to <strong>{E(newEmail)}</strong>."),
        P($"<strong>Time:</strong> {changedAt:dd MMM yyyy, HH:mm} GMT<br><strong>IP address:</strong> {E(ipAddress)}"),
        P("If this wasn't you, contact your school admin immediately."));

    // ── School setup and contacts ─────────────────────────────────────────────

    public static string OnboardingVerificationHtml(string schoolName, string code) => Mail(
        "Verify your email",
        P($"Use this code to verify your email and continue setting up {E(schoolName)} on Renvovex:"),
        Code(code),
        P("This code expires in 5 minutes. If you did not ask for this, ignore this email."));

    /// <summary>
    /// "10 minutes" must match the lifetime set where this code is generated.
    /// </summary>
    public static string AdminContactChangeCodeHtml(string schoolName, string newEmail, string code) => Mail(
        "Confirm your school's new admin contact",
        P($"Use this code to make <strong>{E(newEmail)}</strong> the admin contact email for {E(schoolName)}:"),
        Code(code),
        P("This code expires in 10 minutes. If you did not ask for this, ignore this email."));

    /// <summary>
    /// A school with no previous contact shows "-" as the old email.
    /// </summary>
    public static string AdminContactChangedAlertHtml(string schoolName, string? oldEmail, string newEmail, DateTimeOffset changedAt) => Mail(
        "Your school's admin contact was changed",
        P($"The admin contact for {E(schoolName)} was changed on {changedAt:dd MMM yyyy, HH:mm} GMT."),
        P($"<strong>Old email:</strong> {E(oldEmail ?? "-")}<br><strong>New email:</strong> {E(newEmail)}"),
        P("If you did not make this change, contact us at hello@renvovex.com straight away."));

    /// <summary>
    /// The term names appear in list order, comma-separated and each encoded.
    /// </summary>
    public static string TermStructureChangedAlertHtml(string schoolName, string academicYearName, IReadOnlyList<string> termNames) => Mail(
        "Term structure changed",
        P($"The terms for {E(academicYearName)} at {E(schoolName)} were changed. The year now has: {List(termNames)}."));

    /// <summary>
    /// The incident title is encoded here because Mail does not encode titles.
    /// </summary>
    public static string StatusIncidentUpdateHtml(string recipientName, string incidentTitle, string statusLabel, string message, string statusPageUrl) => Mail(
        E(incidentTitle),
        P($"Hi {E(recipientName)}, there is an update on <strong>{E(incidentTitle)}</strong>. Status: <strong>{E(statusLabel)}</strong>."),
        P(E(message)),
        Button(statusPageUrl, "View status page"));

    // ── Parents and admissions ────────────────────────────────────────────────

    public static string ParentSignupAlertHtml(string schoolName, string parentName, string parentPhone, string studentName, string relationship, bool isNewParentAccount) => Mail(
        "A parent linked to a student",
        P($"{E(parentName)} ({E(parentPhone)}) {(isNewParentAccount ? "created a parent portal account and linked" : "linked their parent portal account")} to {E(studentName)} at {E(schoolName)} as {E(relationship)}."));

    public static string AdmissionApplicationAlertHtml(string schoolName, string applicantName, string className, string parentName, string parentPhone, string referenceNumber) => Mail(
        "New admission application",
        P($"{E(schoolName)} received an admission application from <strong>{E(applicantName)}</strong> for {E(className)}."),
        P($"<strong>Parent:</strong> {E(parentName)}<br><strong>Phone:</strong> {E(parentPhone)}<br><strong>Reference:</strong> {E(referenceNumber)}"));

    public static string PaymentReceivedAlertHtml(string schoolName, string studentName, string className, string billNumber, decimal amountMajor,
        string feeCategoryName, string termName, string academicYearName) => Mail(
        "Payment received",
        P($"{E(schoolName)} received <strong>{Money(amountMajor)}</strong> for {E(studentName)} ({E(className)})."),
        P($"<strong>Bill:</strong> {E(billNumber)}<br><strong>Fee:</strong> {E(feeCategoryName)}<br><strong>Term:</strong> {E(termName)} {E(academicYearName)}"));

    /// <summary>
    /// importKind is lower-cased with the invariant culture before encoding, so "Students" reads
    /// "students". The counts are printed as given and are not checked against each other.
    /// </summary>
    public static string BulkImportFailedHtml(string recipientName, string schoolName, string importKind, string fileName, int totalRows, int failureCount) => Mail(
        "Your bulk import failed",
        P($"Hi {E(recipientName)}, your bulk {E(importKind.ToLowerInvariant())} import of <strong>{E(fileName)}</strong> for {E(schoolName)} failed: {failureCount} of {totalRows} rows had errors."),
        P("Fix those rows and upload the file again."));

    // ── Data exports ──────────────────────────────────────────────────────────

    public static string DataExportRequestedHtml(string schoolName, string requestedBy, IReadOnlyList<string> categoryNames) => Mail(
        "Data export requested",
        P($"{E(requestedBy)} requested a data export for {E(schoolName)}: {List(categoryNames)}."),
        P("It is emailed to them when it is ready."));

    /// <summary>
    /// downloadUrl goes into the button unchanged, so it must be a complete, ready-to-use link.
    /// </summary>
    public static string DataExportReadyHtml(string schoolName, IReadOnlyList<string> categoryNames, string downloadUrl) => Mail(
        "Your data export is ready",
        P($"The data export for {E(schoolName)} is ready: {List(categoryNames)}."),
        Button(downloadUrl, "Download export"));

    public static string DataExportFailedHtml(string schoolName) => Mail(
        "Your data export failed",
        P($"The data export for {E(schoolName)} could not be generated. Please request it again."));

    // ── Subscription and billing ──────────────────────────────────────────────

    public static string SubscriptionInvoiceHtml(string schoolName, decimal amountMajor, DateTimeOffset dueAt, string paymentUrl) => Mail(
        "Your Renvovex subscription invoice",
        P($"An invoice for {E(schoolName)}'s Renvovex subscription is ready."),
        P($"<strong>Amount:</strong> {Money(amountMajor)}<br><strong>Pay by:</strong> {dueAt:dd MMM yyyy}"),
        Button(paymentUrl, "Pay invoice"));

    /// <summary>
    /// dueAt here is the extended pay-by date shown to the school; only the date part is printed.
    /// </summary>
    public static string SubscriptionGraceHtml(string schoolName, decimal amountMajor, DateTimeOffset dueAt, string paymentUrl) => Mail(
        "Your subscription is overdue",
        P($"The Renvovex subscription invoice for {E(schoolName)} is overdue. Pay <strong>{Money(amountMajor)}</strong> by <strong>{dueAt:dd MMM yyyy}</strong> to keep your account running."),
        Button(paymentUrl, "Pay invoice"));

    public static string SubscriptionEndedHtml(string schoolName, decimal amountMajor, DateTimeOffset dueAt, string paymentUrl) => Mail(
        "Your subscription has ended",
        P($"The Renvovex subscription for {E(schoolName)} has ended because the invoice of <strong>{Money(amountMajor)}</strong> due {dueAt:dd MMM yyyy} was not paid."),
        P("Pay it to restore access."),
        Button(paymentUrl, "Pay invoice"));

    /// <summary>
    /// Balance and threshold are plain integer counts with no currency, unlike the payroll
    /// low-balance alert, which formats money.
    /// </summary>
    public static string SmsLowBalanceHtml(string schoolName, int balance, int threshold) => Mail(
        "Your SMS balance is low",
        P($"{E(schoolName)}'s SMS balance has dropped to <strong>{balance}</strong>, below your alert level of {threshold}. Top it up to keep messages going out."));

    // ── Consolidated Payment (Hubtel) ─────────────────────────────────────────

    public static string HubtelAccountApprovedHtml(string schoolName, string hubtelTeamEmail) => Mail(
        "Consolidated Payment approved",
        P($"{E(schoolName)}'s Consolidated Payment account has been approved."),
        P($"Sign in to Hubtel with <strong>{E(hubtelTeamEmail)}</strong> to see your account and get started."));

    public static string HubtelAccountRejectedHtml(string schoolName, string reason) => Mail(
        "Consolidated Payment application rejected",
        P($"{E(schoolName)}'s Consolidated Payment application was rejected."),
        P($"<strong>Reason:</strong> {E(reason)}"));

    public static string HubtelCommissionInvoiceHtml(string schoolName, decimal amountMajor, DateOnly periodFrom, DateOnly periodTo, DateTimeOffset dueAt, string paymentUrl) => Mail(
        "Your Hubtel commission invoice",
        P($"The Hubtel commission invoice for {E(schoolName)} covers {periodFrom:dd MMM yyyy} to {periodTo:dd MMM yyyy}."),
        P($"<strong>Amount:</strong> {Money(amountMajor)}<br><strong>Pay by:</strong> {dueAt:dd MMM yyyy}"),
        Button(paymentUrl, "Pay invoice"));

    /// <summary>
    /// The text states that payments were already switched back to Automatic Payout, so send this
    /// only after that switch has been made.
    /// </summary>
    public static string HubtelCommissionOverdueHtml(string schoolName, decimal amountMajor, DateTimeOffset dueAt, string paymentUrl) => Mail(
        "Consolidated Payment paused",
        P($"The Hubtel commission invoice of <strong>{Money(amountMajor)}</strong> for {E(schoolName)}, due {dueAt:dd MMM yyyy}, is overdue, so payments were switched back to Automatic Payout."),
        P("Pay the invoice to resume Consolidated Payment."),
        Button(paymentUrl, "Pay invoice"));

    // ── Payroll ───────────────────────────────────────────────────────────────

    public static string PayrollActionConfirmationCodeHtml(string schoolName, string code, string description, string heading) => Mail(
        heading,
        P($"Use this code to confirm {E(description)} for {E(schoolName)}:"),
        Code(code),
        P("This code expires in 10 minutes. If you did not ask for this, ignore this email."));

    public static string StaffPayrollSetupHtml(string schoolName, string staffName, decimal basicSalaryMajor) => Mail(
        "New staff added to payroll",
        P($"{E(staffName)} was added to {E(schoolName)}'s payroll with a basic salary of <strong>{Money(basicSalaryMajor)}</strong>."));

    public static string PayrollPaymentMadeHtml(string schoolName, string periodLabel, int staffCount, decimal totalMajor) => Mail(
        "Payroll payment sent",
        P($"{E(schoolName)}'s payroll for {E(periodLabel)} was sent: <strong>{Money(totalMajor)}</strong> to {staffCount} staff."));

    public static string PayslipReadyHtml(string staffName, string schoolName, string periodLabel, decimal netPayMajor) => Mail(
        "Your payslip is ready",
        P($"Hi {E(staffName)}, your {E(schoolName)} payslip for {E(periodLabel)} is attached. Net pay: <strong>{Money(netPayMajor)}</strong>."));

    /// <summary>
    /// payDate is a DateOnly, so no time or zone is shown.
    /// </summary>
    public static string PayrollApprovalReminderHtml(string schoolName, string periodLabel, DateOnly payDate, string payrollUrl) => Mail(
        "Approve payroll",
        P($"{E(schoolName)}'s {E(periodLabel)} payroll needs approval before payday ({payDate:dd MMM yyyy}) or it will not be paid automatically."),
        Button(payrollUrl, "Open payroll runs"));

    public static string PayrollAutoDisburseSkippedHtml(string schoolName, string periodLabel, string payrollUrl) => Mail(
        "Payroll was not paid",
        P($"{E(schoolName)}'s {E(periodLabel)} payroll was not approved in time, so it was not paid automatically. Approve and pay it from the Payroll Runs page."),
        Button(payrollUrl, "Open payroll runs"));

    /// <summary>
    /// Both the balance and the threshold are formatted as money, for example "GHS 50.00".
    /// </summary>
    public static string PayrollLowBalanceHtml(string schoolName, decimal balanceMajor, decimal thresholdMajor) => Mail(
        "Payroll balance is low",
        P($"{E(schoolName)}'s payroll disbursement balance has dropped to <strong>{Money(balanceMajor)}</strong>, below your alert level of {Money(thresholdMajor)}. Top it up before payday."));

    // ── School deletion ───────────────────────────────────────────────────────

    public static string SchoolDeletionCodeHtml(string schoolName, string code, bool isCancellation) => Mail(
        isCancellation ? "Confirm cancelling deletion" : "Confirm account deletion",
        P(isCancellation
            ? $"Use this code to cancel the scheduled deletion of {E(schoolName)}:"
            : $"Use this code to confirm deleting the {E(schoolName)} account:"),
        Code(code),
        P("This code expires in 10 minutes. If you did not ask for this, ignore this email."));

    /// <summary>
    /// Only the date of scheduledDeletionAt is printed; the time of day is dropped.
    /// </summary>
    public static string SchoolDeletionConfirmedHtml(string schoolName, DateTimeOffset scheduledDeletionAt, string cancelUrl) => Mail(
        "Deletion scheduled",
        P($"{E(schoolName)} and all its records will be deleted on <strong>{scheduledDeletionAt:dd MMM yyyy}</strong>. You can cancel until then."),
        Button(cancelUrl, "Cancel deletion"));

    /// <summary>
    /// daysRemaining is printed as given and is not derived from scheduledDeletionAt, so the caller
    /// keeps the two consistent.
    /// </summary>
    public static string SchoolDeletionReminderHtml(string schoolName, int daysRemaining, DateTimeOffset scheduledDeletionAt, string cancelUrl) => Mail(
        "Deletion reminder",
        P($"{E(schoolName)} will be deleted in {daysRemaining} days, on <strong>{scheduledDeletionAt:dd MMM yyyy}</strong>. You can cancel until then."),
        Button(cancelUrl, "Cancel deletion"));

    public static string SchoolDeletionCancelledHtml(string schoolName) => Mail(
        "Deletion cancelled",
        P($"The scheduled deletion of {E(schoolName)} was cancelled. Your school account stays as it is."));
}
