namespace EvvoRix.Payments;

/// <summary>
/// Contains the full details of a single Paystack subaccount.
/// </summary>
public record SubaccountFullDetails
{
    /// <summary>
    /// Gets or sets the Paystack subaccount ID.
    /// </summary>
    public long PaystackId { get; init; }

    /// <summary>
    /// Gets or sets the subaccount code.
    /// </summary>
    public required string SubaccountCode { get; init; }

    /// <summary>
    /// Gets or sets the business name.
    /// </summary>
    public required string BusinessName { get; init; }

    /// <summary>
    /// Gets or sets the optional business description.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// Gets or sets the settlement bank account number.
    /// </summary>
    public required string AccountNumber { get; init; }

    /// <summary>
    /// Gets or sets the settlement bank account name.
    /// </summary>
    public required string AccountName { get; init; }

    /// <summary>
    /// Gets or sets the settlement bank name.
    /// </summary>
    public required string SettlementBankName { get; init; }

    /// <summary>
    /// Gets or sets the settlement schedule.
    /// </summary>
    public required string SettlementSchedule { get; init; }

    /// <summary>
    /// Gets or sets the percentage commission rate.
    /// </summary>
    public decimal PercentageCharge { get; init; }

    /// <summary>
    /// Gets or sets the primary contact name.
    /// </summary>
    public string? PrimaryContactName { get; init; }

    /// <summary>
    /// Gets or sets the primary contact email.
    /// </summary>
    public string? PrimaryContactEmail { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether the subaccount is active.
    /// </summary>
    public bool IsActive { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether the subaccount is verified.
    /// </summary>
    public bool IsVerified { get; init; }

    /// <summary>
    /// Gets or sets the creation timestamp.
    /// </summary>
    public DateTimeOffset CreatedAt { get; init; }

    /// <summary>
    /// Gets or sets the last update timestamp.
    /// </summary>
    public DateTimeOffset? UpdatedAt { get; init; }
}
