namespace RalleTo.Application.Assess;

/// <summary>
/// An organisation's wallet — what their ticket sales have earned and what's still
/// with them.
/// </summary>
public class AssessWalletDto
{
    /// <summary>Total earnings.</summary>
    public decimal BalanceMajor { get; init; }

    /// <summary>What can be withdrawn right now.</summary>
    public decimal AvailableMajor { get; init; }

    /// <summary>Promised but not in hand — credits still inside their hold.</summary>
    public decimal PendingMajor { get; init; }

    /// <summary>Whether each withdrawal is paid out by hand.</summary>
    public bool ManualPayout { get; init; }

    /// <summary>
    /// Defaults to 2, the same as AssessMoney.HoldDays.
    /// </summary>
    public int HoldDays { get; init; } = 2;

    /// <summary>
    /// Defaults to the GHS minimum withdrawal converted to major units.
    /// </summary>
    public decimal MinWithdrawalMajor { get; init; } =
        AssessMoney.ToMajor(AssessCurrency.ForCode("GHS").MinWithdrawalMinor);

    public string Currency { get; init; } = "GHS";

    public AssessPayoutAccountDto? PayoutAccount { get; init; }

    public bool PaymentsEnabled { get; init; }

    /// <summary>Whether the organisation accepted the wallet terms.</summary>
    public bool TermsAccepted { get; init; }

    public IReadOnlyList<AssessWalletEntryDto> Entries { get; init; } = Array.Empty<AssessWalletEntryDto>();

    /// <summary>Every withdrawal and what became of it.</summary>
    public IReadOnlyList<AssessWithdrawalDto> Withdrawals { get; init; } = Array.Empty<AssessWithdrawalDto>();
}

/// <summary>One withdrawal and what became of it.</summary>
public class AssessWithdrawalDto
{
    public Guid Id { get; init; }

    public Guid OrganizationId { get; init; }

    public string OrganisationName { get; set; } = string.Empty;

    public decimal AmountMajor { get; init; }
    /// <summary>
    /// Unlike the other properties, Currency and OrganisationName have public setters, so they can
    /// be filled in after construction from the organisation.
    /// </summary>
    public string Currency { get; set; } = "GHS";

    /// <summary>Pending | Processing | Approved | Rejected | Paid | Failed</summary>
    public string Status { get; init; } = string.Empty;

    /// <summary>Manual | HubtelPayout</summary>
    public string Kind { get; init; } = string.Empty;

    public string BankName { get; init; } = string.Empty;
    public string AccountNumber { get; init; } = string.Empty;
    public string AccountName { get; init; } = string.Empty;

    /// <summary>Who asked for it.</summary>
    public string? RequestedByName { get; init; }

    /// <summary>
    /// Whether this withdrawal can be sent through Paystack.
    /// </summary>
    public bool CanSendWithPaystack { get; init; }

    public string? TransferReference { get; init; }
    /// <summary>
    /// ReviewedBy, ReviewedAt and Note stay null until someone reviews the withdrawal.
    /// </summary>
    public string? ReviewedBy { get; init; }
    public DateTimeOffset? ReviewedAt { get; init; }
    public string? Note { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public class RequestAssessWithdrawalRequest
{
    /// <summary>
    /// In major units.
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>The 6-digit code, when one was asked for.</summary>
    public string? StepUpCode { get; init; }
}

/// <summary>The extra confirmation step before a withdrawal.</summary>
public class AssessStepUpRequest
{
    public string Action { get; init; } = string.Empty;

    /// <summary>The amount being withdrawn.</summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// The payout account being saved, when the confirmation covers a change of payout details.
    /// </summary>
    public SaveAssessPayoutAccountRequest? Payout { get; init; }
}

public class ReviewAssessWithdrawalRequest
{
    /// <summary>
    /// An optional note recorded with the review decision.
    /// </summary>
    public string? Note { get; init; }

    /// <summary>approve | reject</summary>
    public string Action { get; init; } = string.Empty;
}

/// <summary>
/// Filters for an organisation's payments report. Every filter is optional.
/// </summary>
public class AssessPaymentReportQuery
{
    /// <summary>Pending | Paid | Failed | Refunded</summary>
    public string? Status { get; init; }
    public Guid? SittingId { get; init; }
    public Guid? EventId { get; init; }
    public string? Search { get; init; }
    public DateTimeOffset? From { get; init; }
    public DateTimeOffset? To { get; init; }
    /// <summary>
    /// Pages start at 1; fifty rows per page unless asked otherwise.
    /// </summary>
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 50;
}

/// <summary>One row of an organisation's payments report.</summary>
public class AssessOrgPaymentRowDto
{
    public Guid Id { get; init; }
    public Guid SittingId { get; init; }
    public Guid? EventId { get; init; }
    public string SittingTitle { get; init; } = string.Empty;
    public string Kind { get; init; } = "Sitting";
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
    public decimal AmountMajor { get; init; }
    public decimal FeeMajor { get; init; }
    public decimal TotalMajor { get; init; }
    /// <summary>
    /// What the organisation is credited for this row, as in the credit from AssessMoney.Split.
    /// </summary>
    public decimal CreditMajor { get; init; }
    public string Status { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? PaidAt { get; init; }
    public DateTimeOffset? RefundedAt { get; init; }

    /// <summary>Paid after the sitting had closed.</summary>
    public bool PaidAfterClosing { get; init; }

    /// <summary>
    /// The amount paid did not match what was expected.
    /// </summary>
    public bool AmountMismatch { get; init; }
}

/// <summary>Totals over the whole filtered set.</summary>
public class AssessPaymentTotalsDto
{
    public int PaidCount { get; init; }

    /// <summary>Net earnings of the paid rows.</summary>
    public decimal CollectedMajor { get; init; }

    /// <summary>Fees on the paid rows.</summary>
    public decimal FeesMajor { get; init; }

    public int RefundedCount { get; init; }

    /// <summary>Amount refunded on the refunded rows.</summary>
    public decimal RefundedMajor { get; init; }
}

public class AssessOrgPaymentsPageDto
{
    public IReadOnlyList<AssessOrgPaymentRowDto> Items { get; init; } = Array.Empty<AssessOrgPaymentRowDto>();
    public AssessPaymentTotalsDto Totals { get; init; } = new();
    /// <summary>
    /// The number of rows across the whole filtered set, not just this page.
    /// </summary>
    public int Total { get; init; }
    public int Page { get; init; }
    public int PageSize { get; init; }
}

/// <summary>The account withdrawals are paid to.</summary>
public class AssessPayoutAccountDto
{
    /// <summary>MobileMoney | Bank</summary>
    public string Kind { get; init; } = string.Empty;
    public string BankCode { get; init; } = string.Empty;
    public string BankName { get; init; } = string.Empty;
    public string AccountNumber { get; init; } = string.Empty;
    public string AccountName { get; init; } = string.Empty;
}

public class SaveAssessPayoutAccountRequest
{
    /// <summary>MobileMoney | Bank</summary>
    public string Kind { get; init; } = string.Empty;
    /// <summary>The network or bank code; countries paid by hand send the bank's name instead.</summary>
    public string? BankCode { get; init; }
    public string? BankName { get; init; }
    public string? AccountNumber { get; init; }
    public string? AccountName { get; init; }
    /// <summary>The 6-digit code that confirms the change.</summary>
    public string? StepUpCode { get; init; }
}

/// <summary>A network or bank a payout account can be set up against.</summary>
public class AssessBankDto
{
    public string Name { get; init; } = string.Empty;
    public string Code { get; init; } = string.Empty;
}

/// <summary>One line of the wallet's ledger.</summary>
public class AssessWalletEntryDto
{
    public Guid Id { get; init; }
    public string Kind { get; init; } = string.Empty;
    public decimal AmountMajor { get; init; }
    public string Description { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
    /// <summary>When a sale's credit leaves its hold.</summary>
    public DateTimeOffset AvailableAt { get; init; }
}

/// <summary>The payer's details for a sitting's payment.</summary>
public class AssessPayRequest
{
    public string? Name { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public string? TurnstileToken { get; init; }
}

/// <summary>One payment as the organiser sees it.</summary>
public class AssessPaymentRowDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
    public decimal AmountMajor { get; init; }
    public decimal FeeMajor { get; init; }
    public decimal TotalMajor { get; init; }
    public decimal CreditMajor { get; init; }
    public bool OrganisationPaidFee { get; init; }
    public string Status { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? PaidAt { get; init; }
    /// <summary>The seat code the payment bought, if any.</summary>
    public string? Code { get; init; }
    public bool PaidAfterClosing { get; init; }
    public bool AmountMismatch { get; init; }
    public DateTimeOffset? RefundedAt { get; init; }
}

/// <summary>A payment the platform has to look at by hand.</summary>
public class AssessPaymentCheckDto
{
    public Guid Id { get; init; }
    public Guid OrganizationId { get; init; }
    public string OrganizationName { get; init; } = string.Empty;
    public string? SittingTitle { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
    public long TotalMinor { get; init; }
    public string Currency { get; init; } = string.Empty;
    public RalleTo.Domain.Enums.AssessPaymentStatus Status { get; init; }
    public string Reference { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
    public bool AmountMismatch { get; init; }
}
