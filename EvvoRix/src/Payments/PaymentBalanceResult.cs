namespace EvvoRix.Payments;

/// <summary>
/// Wraps the result of querying a payment gateway account balance.
/// </summary>
public record PaymentBalanceResult(
    bool Success,
    string Message,
    long? BalanceMinor,
    string? Currency);
