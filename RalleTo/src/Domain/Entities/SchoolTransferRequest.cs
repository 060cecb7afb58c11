using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

// One request per school "transfer" — a payroll run, a bank and/or MoMo vendor
// payment batch, or an expense. Lines carry the actual account/amount detail.
// The platform admin walks a pending request row-by-row through Paystack's
// recipient+transfer API, and the lines become the per-row audit log.
public class SchoolTransferRequest : BaseEntity
{
    public Guid SchoolId { get; set; }
    public School School { get; set; } = null!;
    public SchoolTransferRequestKind Kind { get; set; }
    public SchoolTransferRequestStatus Status { get; set; }
    /// <summary>
    /// Minor units; expected to equal the sum of the lines' AmountMinor.
    /// </summary>
    public long TotalAmountMinor { get; set; }
    public required string RequestedByActor { get; set; }

    // Set only for payroll-kind requests.
    public Guid? PayrollRunId { get; set; }
    public PayrollRun? PayrollRun { get; set; }

    /// <summary>
    /// These fields stay null until a platform admin executes the request.
    /// </summary>
    public string? ExecutedByPlatformAdminActor { get; set; }
    public DateTimeOffset? ExecutedAt { get; set; }
    public string? ExecutionNote { get; set; }
    /// <summary>
    /// Set only when the request is cancelled.
    /// </summary>
    public string? CancelledReason { get; set; }

    public List<SchoolTransferRequestLine> Lines { get; set; } = [];
}

/// <summary>
/// One payout row in a transfer request, carrying its own status, Paystack codes and failure
/// reason.
/// </summary>
public class SchoolTransferRequestLine : BaseEntity
{
    public Guid SchoolTransferRequestId { get; set; }
    public SchoolTransferRequest SchoolTransferRequest { get; set; } = null!;

    // Recipient as typed/prefilled — no resolution at submit time; the Paystack
    // recipient is created once per line/execution from these raw fields.
    public required string RecipientName { get; set; }
    public required string RecipientType { get; set; } // RenvovexConstants.RecipientTypes
    public required string RecipientAccountNumber { get; set; }
    public required string RecipientBankOrMomoCode { get; set; }
    /// <summary>
    /// Minor units; FeeMinor is held separately from the amount the recipient receives.
    /// </summary>
    public long AmountMinor { get; set; }
    public long FeeMinor { get; set; }
    public required string Description { get; set; }

    // Set only for payroll-generated lines, so execution can write the Paystack
    // transfer/recipient codes back onto the payslip.
    public Guid? PayslipLineId { get; set; }
    public PayslipLine? PayslipLine { get; set; }

    /// <summary>
    /// Status per line, so a batch can end with some rows paid and others failed.
    /// </summary>
    public SchoolTransferLineStatus Status { get; set; }
    public string? PaystackRecipientCode { get; set; }
    public string? PaystackTransferCode { get; set; }
    /// <summary>
    /// Required from creation, so each line has its reference before execution starts.
    /// </summary>
    public required string PaystackReference { get; set; }
    public string? FailureReason { get; set; }
}
