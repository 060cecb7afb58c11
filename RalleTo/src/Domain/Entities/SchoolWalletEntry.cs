using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// One ledger movement against the school wallet.
/// </summary>
public class SchoolWalletEntry : BaseEntity
{
    public Guid SchoolId { get; set; }
    public School School { get; set; } = null!;

    public WalletEntryDirection Direction { get; set; }
    public WalletEntryReason Reason { get; set; }

    // Whole pesewas.
    public long AmountMinor { get; set; }
    /// <summary>
    /// Balance snapshot after this entry, so the ledger can be checked without replaying every
    /// entry.
    /// </summary>
    public long BalanceAfterMinor { get; set; }

    // Loose reference to whatever entity produced this entry (e.g. an SmsTopupPurchase
    // or SmsLog id) -- null for entries with no natural parent row.
    public Guid? ReferenceId { get; set; }

    // Makes charging safe against retried/concurrent callers (e.g. a double-clicked
    // Pay button) -- a guard clause alone cannot, since both attempts see the pre-row
    // state.
    public required string IdempotencyKey { get; set; }

    /// <summary>
    /// Human-readable line shown in the wallet history.
    /// </summary>
    public required string Description { get; set; }
}
