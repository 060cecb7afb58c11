namespace EvvoRix.Payments;

/// <summary>
/// Envelope returned by Hubtel's verification endpoints: 0000 means the account was found.
/// </summary>
public record HubtelVerificationEnvelope<TData>
{
    /// <summary>
    /// All members are nullable because a lookup failure body may omit any of them.
    /// </summary>
    public string? Message { get; init; }
    public string? ResponseCode { get; init; }
    /// <summary>
    /// Data may be absent when ResponseCode is not "0000".
    /// </summary>
    public TData? Data { get; init; }
}

/// <summary>
/// Bank account verification returns just the account holder's name.
/// </summary>
public record HubtelBankAccountVerificationData
{
    public string? Name { get; init; }
}

/// <summary>
/// Mobile-money verification tells us whether the number is registered and the
/// account holder's name.
/// </summary>
public record HubtelMobileMoneyVerificationData
{
    /// <summary>
    /// Nullable because the provider may leave it out; the service reads only Name from this
    /// record.
    /// </summary>
    public bool? IsRegistered { get; init; }
    public string? Name { get; init; }
    public string? Status { get; init; }
    public string? Profile { get; init; }
}

/// <summary>
/// Service-facing result of a verification lookup.
/// </summary>
public record HubtelVerificationResult(bool Success, string? AccountName, string? Message);
