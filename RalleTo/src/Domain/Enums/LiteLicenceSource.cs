namespace RalleTo.Domain.Enums;

/// <summary>
/// How a licence was created — bought through checkout (<see cref="Purchase"/>),
/// or granted by a platform admin (<see cref="Issued"/>).
/// </summary>
public enum LiteLicenceSource
{
    /// <summary>
    /// Purchase is the zero value.
    /// </summary>
    Purchase,
    Issued,
}
