/*
 * Holds the data shapes for Hubtel balance reads and outgoing money moves: transfers into the
 * disbursement balance, mobile-money sends and bank transfers. Each "Confirmed" record extends its
 * base request with a Code, so the confirmed call repeats every base field plus that code. Amounts
 * are decimals named as major units.
 */
namespace RalleTo.Application.Payments;

public record HubtelBalancesDto
{
    /// <summary>
    /// Each balance pairs a nullable amount with a nullable error string, so one balance can hold a
    /// value while the other holds an error.
    /// </summary>
    public decimal? CollectionBalanceMajor { get; init; }
    public string? CollectionBalanceError { get; init; }
    public decimal? DisbursementBalanceMajor { get; init; }
    public string? DisbursementBalanceError { get; init; }
}

public record TransferToDisbursementRequest
{
    public required decimal AmountMajor { get; init; }
    public required string Description { get; init; }
}

public record TransferToDisbursementConfirmedRequest : TransferToDisbursementRequest
{
    public required string Code { get; init; }
}

public record SendMomoRequest
{
    public required string RecipientName { get; init; }
    public required string RecipientMsisdn { get; init; }
    public required string Channel { get; init; }
    public required decimal AmountMajor { get; init; }
    public required string Description { get; init; }
}

public record SendToBankTransferRequest
{
    public required string BankCode { get; init; }
    public required string BankAccountNumber { get; init; }
    /// <summary>
    /// BankAccountName is the only optional field in this request.
    /// </summary>
    public string? BankAccountName { get; init; }
    public required decimal AmountMajor { get; init; }
    public required string Description { get; init; }
}

public record SendMomoConfirmedRequest : SendMomoRequest
{
    public required string Code { get; init; }
}
