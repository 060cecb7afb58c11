/*
 * Bundles Hubtel API key and secret with merchant and optional disbursement account numbers.
 */
namespace EvvoRix.Payments;

public record HubtelCredentials(
    string ApiKey,
    string ApiSecret,
    string MerchantAccountNumber,
    string? DisbursementAccountNumber = null
);
