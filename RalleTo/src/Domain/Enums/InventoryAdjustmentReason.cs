namespace RalleTo.Domain.Enums;

/// <summary>
/// Why a stock adjustment row was written.
/// </summary>
public enum InventoryAdjustmentReason
{
    /// <summary>
    /// Reserved and ReservationExpired come as a pair so a hold can be undone.
    /// </summary>
    Restock,
    Correction,
    Damaged,
    Lost,
    Reserved,
    ReservationExpired,
    Cancelled,
}
