namespace RalleTo.Domain.Entities;

/// <summary>Key-value pair stored in the shared idSIS database for public app metadata.</summary>
public class AppInformation : BaseEntity
{
    /// <summary>
    /// Both nullable, so a lookup has to allow for a missing key or value.
    /// </summary>
    public string? Key { get; set; }
    public string? Value { get; set; }
}
