/*
 * Request body for a transfer to a bank account. The attributes fix the capitalised JSON names,
 * and PrimaryCallbackURL keeps its upper-case suffix.
 */
using System.Text.Json.Serialization;

namespace Calsario.Hubtel.Transfers.Models;

internal sealed class SendToBankPayload
{
    [JsonPropertyName("Amount")]
    public required decimal Amount { get; init; }

    [JsonPropertyName("PrimaryCallbackURL")]
    public required string PrimaryCallbackUrl { get; init; }

    [JsonPropertyName("Description")]
    public required string Description { get; init; }


    [JsonPropertyName("BankAccountNumber")]
    public required string BankAccountNumber { get; init; }

    /// <summary>
    /// Account name, phone number, bank name, branch and branch code are optional. Amount,
    /// callback, description, account number and client reference are required at creation.
    /// </summary>
    [JsonPropertyName("BankAccountName")]
    public string? BankAccountName { get; init; }

    [JsonPropertyName("RecipientPhoneNumber")]
    public string? RecipientPhoneNumber { get; init; }

    [JsonPropertyName("BankName")]
    public string? BankName { get; init; }

    [JsonPropertyName("BankBranch")]
    public string? BankBranch { get; init; }

    [JsonPropertyName("BankBranchCode")]
    public string? BankBranchCode { get; init; }

    [JsonPropertyName("ClientReference")]
    public required string ClientReference { get; init; }
}
