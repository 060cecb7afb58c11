using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;

namespace RalleTo.Application.Platform;

public record PlatformPayoutAccountListItemDto
{
    /// <summary>
    /// Numeric id assigned by Paystack, distinct from the SubaccountCode string.
    /// </summary>
    public long PaystackId { get; init; }
    public string SubaccountCode { get; init; } = string.Empty;
    public string BusinessName { get; init; } = string.Empty;
    public string SettlementBankName { get; init; } = string.Empty;
    public string AccountNumber { get; init; } = string.Empty;
    /// <summary>
    /// Share of each transaction kept as a percentage, carried as decimal so fractional rates
    /// survive without float rounding.
    /// </summary>
    public decimal PercentageCharge { get; init; }
    public bool IsActive { get; init; }
    public bool IsVerified { get; init; }
    // Linked School (null when soft link unresolved).
    public Guid? SchoolId { get; init; }
    /// <summary>
    /// Null together with SchoolId when no School matches the subaccount.
    /// </summary>
    public string? SchoolName { get; init; }
}

public record PlatformPayoutAccountDetailDto
{
    public long PaystackId { get; init; }
    public string SubaccountCode { get; init; } = string.Empty;
    public string BusinessName { get; init; } = string.Empty;
    public string? Description { get; init; }
    public string AccountNumber { get; init; } = string.Empty;
    public string AccountName { get; init; } = string.Empty;
    public string SettlementBankName { get; init; } = string.Empty;
    // Paystack settlement_schedule (MANUAL, AUTO, DAILY, WEEKLY, MONTHLY).
    public string SettlementSchedule { get; init; } = string.Empty;
    public decimal PercentageCharge { get; init; }
    public string? PrimaryContactName { get; init; }
    public string? PrimaryContactEmail { get; init; }
    public bool IsActive { get; init; }
    public bool IsVerified { get; init; }
    /// <summary>
    /// Creation time carried with its offset, so it converts to any zone without ambiguity.
    /// </summary>
    public DateTimeOffset CreatedAt { get; init; }
    /// <summary>
    /// Null when the record has never been updated since creation.
    /// </summary>
    public DateTimeOffset? UpdatedAt { get; init; }
    // Linked School (null when soft link unresolved).
    public Guid? SchoolId { get; init; }
    public string? SchoolName { get; init; }
}
