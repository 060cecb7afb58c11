using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>A question the organization asks every client on its booking form.</summary>
public class AssessBookingField : BaseEntity
{
    public Guid OrganizationId { get; set; }
    public int SortOrder { get; set; }
    public string Label { get; set; } = string.Empty;
    public AssessFieldType Type { get; set; }
    public bool IsRequired { get; set; }
    public string[] Options { get; set; } = Array.Empty<string>();
    public string? HelpText { get; set; }
}
