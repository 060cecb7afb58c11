/*
 * Records the request and response shapes for Hubtel payouts. One request sends mobile money to a
 * recipient MSISDN on a channel, and the other pays a bank account identified by bank code and
 * account number. The envelope wraps a response code and its data.
 */
namespace EvvoRix.Payments;

public record HubtelSendMoneyRequest
{
    public required string RecipientName { get; init; }

    public required string RecipientMsisdn { get; init; }

    public string? CustomerEmail { get; init; }

    public required string Channel { get; init; }

    /// <summary>
    /// The amount is a decimal in major currency units, unlike the long minor-unit amounts that the
    /// commission calculator works with.
    /// </summary>
    public required decimal AmountMajor { get; init; }

    public required string PrimaryCallbackUrl { get; init; }

    public required string Description { get; init; }

    public required string ClientReference { get; init; }
}

/// <summary>
/// Only the bank code, amount, callback URL, description, account number and client reference are
/// required here. All the account-holder and branch details are optional.
/// </summary>
public record HubtelSendToBankRequest
{
    public required string BankCode { get; init; }

    public required decimal AmountMajor { get; init; }

    public required string PrimaryCallbackUrl { get; init; }

    public required string Description { get; init; }

    public required string BankAccountNumber { get; init; }

    public string? BankAccountName { get; init; }

    public string? RecipientPhoneNumber { get; init; }

    public string? BankName { get; init; }

    public string? BankBranch { get; init; }

    public string? BankBranchCode { get; init; }

    public required string ClientReference { get; init; }
}

public record HubtelSendMoneyEnvelope
{
    /// <summary>
    /// Both members are nullable, so callers must null-check them before reading the result.
    /// </summary>
    public string? ResponseCode { get; init; }

    public HubtelSendMoneyResponseData? Data { get; init; }
}
