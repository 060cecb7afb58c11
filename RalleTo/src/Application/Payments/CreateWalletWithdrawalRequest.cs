namespace RalleTo.Application.Payments;

/// <summary>
/// Request shape for POST /backoffice/payments/withdrawals.
/// Mirrors the ManualDisbursement fields minus DisbursableId
/// (the wallet-withdrawal target IS the instruction — no parent).
/// </summary>
public record CreateWalletWithdrawalRequest
{
    /// <summary>
    /// This is not required, so an omitted amount binds as zero; nothing here rejects zero or
    /// negative values.
    /// </summary>
    public decimal AmountMajor { get; init; }
    public required string RecipientType { get; init; }
    public required string RecipientAccountNumber { get; init; }
    public required string RecipientBankOrMomoCode { get; init; }
    public required string RecipientName { get; init; }
    public required string Description { get; init; }
}
