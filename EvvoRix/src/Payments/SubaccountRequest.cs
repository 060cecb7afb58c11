/*
 * Data shapes for creating and reading subaccounts: a request carries business and bank details, a
 * result wraps details with a success flag and message, and list items describe subaccounts in
 * listings.
 */
namespace EvvoRix.Payments;

/// <summary>
/// BusinessName, BankCode and AccountNumber are required, so they must be set when the record is
/// created; the contact fields may stay null.
/// </summary>
public record SubaccountRequest
{
    public required string BusinessName { get; init; }
    public required string BankCode { get; init; }
    public required string AccountNumber { get; init; }
    public decimal PercentageCharge { get; init; }
    public string? PrimaryContactName { get; init; }
    public string? PrimaryContactEmail { get; init; }
}

public record SubaccountDetails
{
    public required string SubaccountCode { get; init; }
    public required string AccountNumber { get; init; }
    public required string AccountName { get; init; }
    public required string SettlementBankName { get; init; }
    public decimal PercentageCharge { get; init; }
    public string? PrimaryContactName { get; init; }
    public string? PrimaryContactEmail { get; init; }
    public bool IsActive { get; init; }
    public bool IsVerified { get; init; }
}

/// <summary>
/// Data is a nullable SubaccountDetails, so code that reads it must handle null.
/// </summary>
public record SubaccountResult(bool Success, string Message, SubaccountDetails? Data);

/// <summary>
/// Unlike SubaccountDetails, it has BusinessName and PaystackId but no AccountName.
/// </summary>
public record SubaccountListItem
{
    public long PaystackId { get; init; }
    public required string SubaccountCode { get; init; }
    public required string BusinessName { get; init; }
    public string? PrimaryContactName { get; init; }
    public string? PrimaryContactEmail { get; init; }
    public decimal PercentageCharge { get; init; }
    public required string SettlementBankName { get; init; }
    public required string AccountNumber { get; init; }
    public bool IsActive { get; init; }
    public bool IsVerified { get; init; }
}
