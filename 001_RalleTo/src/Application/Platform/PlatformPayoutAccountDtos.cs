namespace RalleTo.Application.Platform;

/// <summary>List row for the platform payout-accounts index (Renvovex subaccounts on Paystack).</summary>
public record PlatformPayoutAccountListItemDto
{
    public int    PaystackId           { get; init; }
    /// <summary>
    /// Empty-string defaults keep these non-nullable when a field is not set.
    /// </summary>
    public string SubaccountCode       { get; init; } = "";
    public string BusinessName         { get; init; } = "";
    public string SettlementBankName   { get; init; } = "";
    public string AccountNumber        { get; init; } = "";
    /// <summary>
    /// Copied as an integer from the provider reply, with no rounding or conversion applied here.
    /// </summary>
    public int    PercentageCharge     { get; init; }
    public bool   IsActive             { get; init; }
    public bool   IsVerified           { get; init; }

    /// <summary>The school this subaccount is linked to in our DB, if any. Null when Paystack has a subaccount with no corresponding school record.</summary>
    public Guid?  SchoolId             { get; init; }
    /// <summary>
    /// Null together with SchoolId, since both come from the same optional link.
    /// </summary>
    public string? SchoolName          { get; init; }
}

/// <summary>Full detail for a single platform payout account.</summary>
public record PlatformPayoutAccountDetailDto
{
    public int    PaystackId             { get; init; }
    public string SubaccountCode         { get; init; } = "";
    public string BusinessName           { get; init; } = "";
    /// <summary>
    /// The only nullable provider text field here. Other text fields default to empty.
    /// </summary>
    public string? Description           { get; init; }
    public string AccountNumber          { get; init; } = "";
    public string AccountName            { get; init; } = "";
    public string SettlementBankName     { get; init; } = "";
    public string SettlementSchedule     { get; init; } = "";
    public int    PercentageCharge       { get; init; }
    public string PrimaryContactName     { get; init; } = "";
    public string PrimaryContactEmail    { get; init; } = "";
    public bool   IsActive               { get; init; }
    public bool   IsVerified             { get; init; }
    /// <summary>
    /// Nullable because these timestamps are copied as given by the provider, which may omit them.
    /// </summary>
    public DateTime? CreatedAt           { get; init; }
    public DateTime? UpdatedAt           { get; init; }

    /// <summary>The school this Paystack subaccount is linked to in our DB, if any.</summary>
    public Guid?  SchoolId               { get; init; }
    /// <summary>
    /// Set only alongside SchoolId, from the same link lookup.
    /// </summary>
    public string? SchoolName            { get; init; }
}
