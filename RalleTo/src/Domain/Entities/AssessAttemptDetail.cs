namespace RalleTo.Domain.Entities;

/// <summary>One registration detail the candidate gave on entering, kept with its label.</summary>
public class AssessAttemptDetail : BaseEntity
{
    public Guid AttemptId { get; set; }
    public AssessAttempt Attempt { get; set; } = default!;
    public int SortOrder { get; set; }
    public string Label { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
