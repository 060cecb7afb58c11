namespace EvvoRix.Payments;

/// <summary>
/// Wraps the result of fetching a single Paystack subaccount with full details.
/// </summary>
public record SubaccountFullResult(
    bool Success,
    string? Message,
    SubaccountFullDetails? Data);
