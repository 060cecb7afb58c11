namespace RalleTo.Domain.Entities;

/// <summary>
/// Append-only, immutable copy of a paper's questions at one revision, so any version
/// can be exported/printed later with its true answer key, regardless of how the
/// paper has been edited since.
/// </summary>
public class AssessPaperVersion : BaseEntity
{
    /// <summary>
    /// Many versions per paper, one per revision saved.
    /// </summary>
    public Guid PaperId { get; set; }
    public AssessPaper Paper { get; set; } = null!;

    /// <summary>The paper's Revision this snapshot corresponds to.</summary>
    public int Revision { get; set; }

    /// <summary>Denormalised for listing/display without parsing the snapshot.</summary>
    public int QuestionCount { get; set; }

    /// <summary>Who made the change that produced this snapshot (null if unknown).</summary>
    public Guid? SavedByUserId { get; set; }

    /// <summary>
    /// JSON snapshot of this revision's <see cref="AssessQuestion"/> rows in position order.
    /// </summary>
    public string SnapshotJson { get; set; } = string.Empty;

    /// <summary>Title at the time of the snapshot, kept for listing.</summary>
    public string Title { get; set; } = string.Empty;
}
