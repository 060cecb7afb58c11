namespace EvvoRix.Payments;

/// <summary>
/// Wraps the result of listing Paystack subaccounts.
/// </summary>
public record SubaccountListResult(
    bool Success,
    string Message,
    IReadOnlyList<SubaccountListItem> Items,
    int Total,
    int Page,
    int PerPage);
