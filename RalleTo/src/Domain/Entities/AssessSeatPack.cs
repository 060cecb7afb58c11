namespace RalleTo.Domain.Entities;

/// <summary>
/// A one-off purchase of extra candidate seats beyond what a plan's cycle covers.
/// A pack is bought, runs down with use, and runs out; each purchase owns its own balance
/// and expiry.
/// </summary>
public class AssessSeatPack : BaseEntity
{
    /// <summary>
    /// Shown in the catalogue and copied onto each purchase.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Extra seats granted (e.g. 50, 500).</summary>
    public int Seats { get; set; }
    /// <summary>
    /// Base price in major units.
    /// </summary>
    public decimal PriceMajor { get; set; }
    /// <summary>
    /// How long purchased seats last before expiring, counted from purchase.
    /// </summary>
    public int ValidityMonths { get; set; } = 12;

    /// <summary>
    /// The same pack, priced per currency. Null falls back to the base price above.
    /// </summary>
    public string? ExtraPricesJson { get; set; }

    /// <summary>Display order.</summary>
    public int SortOrder { get; set; }

    /// <summary>
    /// Highlighted in the catalogue.
    /// </summary>
    public bool IsHighlighted { get; set; }

    /// <summary>False retires a pack from the catalogue without disturbing purchases
    /// already made against it.</summary>
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// False keeps a pack off the public catalogue while it stays buyable by other means.
    /// </summary>
    public bool IsPublic { get; set; } = true;
}
