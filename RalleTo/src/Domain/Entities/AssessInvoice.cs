using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// One invoice an Assess organisation raises against a debtor — a school, a person, or a
/// company. Numbered per organisation from <see cref="AssessInvoiceNumberCounter"/>.
/// </summary>
public class AssessInvoice : BaseEntity
{
    /// <summary>
    /// Invoice numbers are unique only within this organisation, not across the platform.
    /// </summary>
    public Guid OrganizationId { get; set; }
    public AssessOrganization Organization { get; set; } = null!;

    /// <summary>What the debtor sees: "INV-0007". Unique within the organisation, never reused.</summary>
    public int Number { get; set; }

    /// <summary>
    /// Moves independently of the timestamps below, which record when each step happened.
    /// </summary>
    public AssessInvoiceStatus Status { get; set; }

    // ── Who it is to — a snapshot, so editing the contact later cannot change history ──
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Snapshot of the debtor's email at issue time, used for sending and reminders.
    /// </summary>
    public string Email { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public string? Address { get; set; }

    /// <summary>ISO 4217.</summary>
    public string Currency { get; set; } = "GHS";

    /// <summary>
    /// DueDate is expected to fall on or after IssueDate.
    /// </summary>
    public DateOnly IssueDate { get; set; }
    public DateOnly DueDate { get; set; }

    // Money is minor units everywhere (pesewas), so a total never carries a float's rounding error.
    public long SubtotalMinor { get; set; }
    /// <summary>
    /// Subtracted from the subtotal before tax.
    /// </summary>
    public long DiscountMinor { get; set; }
    public long TaxMinor { get; set; }
    /// <summary>
    /// For example 10000 subtotal less 1000 discount plus 1350 tax gives 10350.
    /// </summary>
    public long TotalMinor { get; set; }

    /// <summary>Paid so far.</summary>
    public long PaidMinor { get; set; }

    public string? Note { get; set; }
    public string? Terms { get; set; }

    /// <summary>
    /// When false, a payment is expected to cover the whole outstanding amount at once.
    /// </summary>
    public bool AllowPartialPayments { get; set; } = true;
    /// <summary>
    /// Independent of RemindersEnabled, so SMS and email reminders can be switched separately.
    /// </summary>
    public bool SmsRemindersEnabled { get; set; } = true;

    /// <summary>Email reminders for this invoice. Defaults on.</summary>
    public bool RemindersEnabled { get; set; } = true;

    /// <summary>The booking this invoice bills, when it belongs to one.</summary>
    public Guid? BookingId { get; set; }

    /// <summary>
    /// Null while the invoice has not been sent.
    /// </summary>
    public DateTimeOffset? SentAt { get; set; }
    public DateTimeOffset? LastReminderAt { get; set; }
    /// <summary>
    /// Counts reminders sent; LastReminderAt holds the most recent one.
    /// </summary>
    public int ReminderCount { get; set; }
    /// <summary>
    /// Set when PaidMinor reaches TotalMinor.
    /// </summary>
    public DateTimeOffset? PaidAt { get; set; }
    /// <summary>
    /// VoidReason accompanies this when the invoice is voided.
    /// </summary>
    public DateTimeOffset? VoidedAt { get; set; }
    public string? VoidReason { get; set; }

    public string? CreatedByName { get; set; }

    /// <summary>
    /// Line totals together make up SubtotalMinor.
    /// </summary>
    public ICollection<AssessInvoiceLine> Lines { get; set; } = new List<AssessInvoiceLine>();
    public ICollection<AssessInvoiceTax> Taxes { get; set; } = new List<AssessInvoiceTax>();
    /// <summary>
    /// Hand-recorded payments only; gateway payments live on AssessPayment with this InvoiceId.
    /// </summary>
    public ICollection<AssessInvoicePayment> ManualPayments { get; set; } = new List<AssessInvoicePayment>();
}
