/*
 * Holds the fixed list of platform background jobs that the console can list and trigger by hand.
 * PlatformJobsService reads All in two ways. When listing, it matches each job's WorkerName
 * against stored worker-run records. When running, it checks requested ids with IsKnownId before
 * passing them to Hangfire's recurring-job manager. Nothing here schedules the jobs; the catalog
 * only names them.
 */
namespace RalleTo.Application.PlatformJobs;

/// <summary>
/// Triggerable platform background jobs shown on the console. Each <see cref="PlatformJobDescriptor.Id"/>
/// is the recurring job key that gets triggered; <c>WorkerName</c>, where set, is the key under
/// which the job's last run is recorded.
/// </summary>
public static class PlatformJobsCatalog
{
    /// <summary>
    /// The console receives jobs in this order, since GetAllAsync projects the list as it stands.
    /// Each Id must equal, character for character, the key the recurring job was registered under,
    /// because Run passes it straight to Trigger. Only onboarding-invoice-reminders has a null
    /// WorkerName, so its LastRunAt, LastRunSucceeded and LastError always come back null. Name and
    /// Description are display text only; Id and WorkerName are lookup keys.
    /// </summary>
    public static readonly IReadOnlyList<PlatformJobDescriptor> All =
    [
        new(
            Id: "platform-health-check",
            Name: "Platform Health Check",
            Description: "Scans for subscriptions lapsing, stale onboarding requests, and unhealthy background workers, and raises platform notifications.",
            WorkerName: "PlatformHealthCheck"),
        new(
            Id: "bill-generation",
            Name: "Bill Generation",
            Description: "Generates student bills for every active fee template, for newly added templates and newly enrolled students.",
            WorkerName: "BillGeneration"),
        new(
            Id: "file-cleanup",
            Name: "File Cleanup",
            Description: "Deletes stored files past their retention grace period.",
            WorkerName: "FileCleanup"),
        new(
            Id: "sms-balance-check",
            Name: "SMS Balance Check",
            Description: "Checks each SMS provider's remaining credit and alerts the platform dev admin when it runs low.",
            WorkerName: "SmsBalanceCheck"),
        new(
            Id: "subscription-invoice-job",
            Name: "Subscription Invoicing",
            Description: "Generates subscription renewal invoices for schools whose subscription ends within 3 days.",
            WorkerName: "SubscriptionInvoiceJob"),
        new(
            Id: "subscription-status-enforcer",
            Name: "Subscription Status Enforcer",
            Description: "Updates each school's SubscriptionStatus (Active/GracePeriod/Ended) from its SubscriptionEndsAt.",
            WorkerName: "SubscriptionStatusEnforcerJob"),
        new(
            Id: "fee-balance-audit",
            Name: "Fee Balance Audit",
            Description: "Recomputes student bill balances from FeePayments and raises a FeeProblem on mismatch.",
            WorkerName: "FeeBalanceAuditJob"),
        new(
            Id: "school-wallet-reconciliation",
            Name: "School Wallet Reconciliation",
            Description: "Checks each school wallet's cached balance against its own ledger, and the platform total against Renvovex's live Paystack balance, alerting on drift.",
            WorkerName: "SchoolWalletReconciliationJob"),
        new(
            Id: "subscription-invoice-reminders",
            Name: "Subscription Invoice Reminders",
            Description: "Sends reminder emails/SMS for unpaid subscription invoices.",
            WorkerName: "SubscriptionInvoiceReminderJob"),
        new(
            Id: "onboarding-invoice-reminders",
            Name: "Onboarding Invoice Reminders",
            Description: "Sends reminder emails for unpaid onboarding invoices.",
            WorkerName: null),
        new(
            Id: "hubtel-commission-invoice-job",
            Name: "Hubtel Commission Invoicing",
            Description: "Bills schools weekly for Renvovex's platform commission on their Hubtel-collected payments.",
            WorkerName: "HubtelCommissionInvoiceJob"),
        new(
            Id: "hubtel-commission-enforcement",
            Name: "Hubtel Commission Enforcement",
            Description: "Reminds schools of unpaid Hubtel commission invoices, and reverts overdue schools back to Paystack.",
            WorkerName: "HubtelCommissionEnforcementJob"),
        new(
            Id: "hubtel-status-check",
            Name: "Hubtel Status Check",
            Description: "Polls Hubtel's Transaction Status Check API for payments still unresolved 5+ minutes after checkout.",
            WorkerName: "HubtelStatusCheckJob"),
        new(
            Id: "hubtel-disbursement-status-check",
            Name: "Hubtel Disbursement Status Check",
            Description: "Polls Hubtel's status APIs for Send Money/Send-To-Bank/Balance Transfer calls still unresolved 5+ minutes after being made.",
            WorkerName: "HubtelDisbursementStatusCheckJob"),
        new(
            Id: "payroll-reminder",
            Name: "Payroll Approval Reminder",
            Description: "Reminds a school to approve its payroll run starting a few days before its pay day, for schools with live disbursement enabled.",
            WorkerName: "PayrollReminderJob"),
        new(
            Id: "payroll-auto-disburse",
            Name: "Payroll Auto-Disburse",
            Description: "Sends live Hubtel payroll payouts on a school's pay day for an Approved run, or skips and notifies the admin if it wasn't approved in time.",
            WorkerName: "PayrollAutoDisburseJob"),
        new(
            Id: "payroll-low-balance-check",
            Name: "Payroll Low Balance Check",
            Description: "Emails a school once its Hubtel disbursement balance drops below the threshold it configured.",
            WorkerName: "PayrollLowBalanceCheckJob"),
        new(
            Id: "active-users-recalc",
            Name: "Active Users Recalc",
            Description: "Recomputes the live active-users count for the console dashboard chart.",
            WorkerName: "ActiveUsersRecalc"),
        new(
            Id: "expired-record-cleanup",
            Name: "Expired Record Cleanup",
            Description: "Prunes expired auth sessions, OTPs, password resets, claim/onboarding requests, stale push devices, and finished data export requests.",
            WorkerName: "ExpiredRecordCleanupJob"),
        new(
            Id: "school-nightly-maintenance",
            Name: "School Nightly Maintenance",
            Description: "Generates queued school data exports and purges schools approved for deletion.",
            WorkerName: "SchoolNightlyMaintenanceJob"),
        new(
            Id: "school-deletion-reminders",
            Name: "School Deletion Reminders",
            Description: "Emails a countdown reminder to school admins with a still-pending deletion request.",
            WorkerName: "SchoolDeletionReminderJob"),
    ];

    /// <summary>
    /// Scans all 21 entries with ordinal, case-sensitive equality, so "Bill-Generation" or an id
    /// with a trailing space counts as unknown. A null or empty id also returns false, since no
    /// entry has either. Run calls this once per distinct requested id.
    /// </summary>
    public static bool IsKnownId(string id) => All.Any(j => j.Id == id);
}
