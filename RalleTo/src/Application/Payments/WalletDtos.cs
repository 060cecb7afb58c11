namespace RalleTo.Application.Payments;

/// <summary>
/// School app representation of shared Transfers API balance responses.
/// <c>PendingOutgoingMajor</c> is reserved pay-out amounts not yet debited.
/// </summary>
public record SchoolWalletBalanceDto
{
    /// <summary>
    /// Balance amounts are in major currency units, as the Major suffix marks. Available balance is
    /// reported separately from the total and is not computed here from the pending amount.
    /// </summary>
    public decimal BalanceMajor { get; init; }
    public decimal AvailableBalanceMajor { get; init; }
    public decimal PendingOutgoingMajor { get; init; }
    public DateTimeOffset? LastEntryAt { get; init; }
    public decimal TransferFeeMomoMajor { get; init; }
    public decimal TransferFeeBankMajor { get; init; }
}

/// <summary>
/// School app representation of a shared Transfers API ledger entry.
/// </summary>
public record SchoolWalletEntryDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// Direction and Reason are free strings with no value set enforced by this type.
    /// </summary>
    public required string Direction { get; init; }
    public required string Reason { get; init; }
    public decimal AmountMajor { get; init; }
    public decimal BalanceAfterMajor { get; init; }
    public required string Description { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

/// <summary>
/// Folded activity row, tagged with a <c>Category</c> and a <c>Status</c>.
/// </summary>
public record SchoolWalletActivityDto
{
    public Guid Id { get; init; }
    public required string Direction { get; init; }
    public required string Category { get; init; }
    public required string Status { get; init; }
    public decimal AmountMajor { get; init; }
    /// <summary>
    /// Nullable because a folded activity row need not map to a single ledger entry with a running
    /// balance.
    /// </summary>
    public decimal? BalanceAfterMajor { get; init; }
    public required string Description { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}
