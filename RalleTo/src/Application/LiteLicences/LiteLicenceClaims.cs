/*
 * Immutable record of a Lite licence's claims; init-only properties fix every value once the
 * object initializer finishes, and record equality compares all ten.
 */
namespace RalleTo.Application.LiteLicences;

/// <summary>Claims carried by a Renvovex Lite licence.</summary>
public sealed record LiteLicenceClaims
{
    public Guid LicenceId { get; init; }
    /// <summary>
    /// Text claims default to empty, never null, when an initializer leaves them out.
    /// </summary>
    public string CustomerName { get; init; } = "";
    public string SchoolName { get; init; } = "";
    public string Edition { get; init; } = "Lite";
    public Guid InstallationId { get; init; }
    public DateTimeOffset IssuedAt { get; init; }
    public DateTimeOffset ValidUntil { get; init; }
    public DateTimeOffset CheckInBy { get; init; }
    public int GraceDays { get; init; }
    public int MaxActivations { get; init; }
}
