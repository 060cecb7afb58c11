using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// An exam or quiz authored by a school user. Its questions are <see cref="AssessQuestion"/>
/// rows held in <see cref="Questions"/>.
/// </summary>
public class AssessPaper : BaseEntity
{
    /// <summary>
    /// Each paper belongs to one organisation.
    /// </summary>
    public Guid OrganizationId { get; set; }
    public AssessOrganization Organization { get; set; } = null!;

    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }

    /// <summary>
    /// Ordered by each question's SortOrder.
    /// </summary>
    public ICollection<AssessQuestion> Questions { get; set; } = new List<AssessQuestion>();

    // ── Authoring ──────────────────────────────────────────────────────────
    public string? Instructions { get; set; }
    /// <summary>
    /// Shares its kind enum with form templates.
    /// </summary>
    public AssessFormKind Kind { get; set; }
    public string? CompletionMessage { get; set; }
    /// <summary>
    /// Null shows no header image.
    /// </summary>
    public string? HeaderImageUrl { get; set; }

    /// <summary>Whether the paper is ready to be taken.</summary>
    public bool IsPublished { get; set; }

    /// <summary>Archived, distinct from deleted.</summary>
    public bool IsArchived { get; set; }

    /// <summary>The paper's current revision number.</summary>
    public int Revision { get; set; }
    /// <summary>
    /// Null when the last editor is unknown.
    /// </summary>
    public Guid? LastEditedByUserId { get; set; }

    /// <summary>When the paper was published.</summary>
    public DateTimeOffset? PublishedAt { get; set; }

    /// <summary>
    /// Null when the creator is unknown.
    /// </summary>
    public Guid? CreatedByUserId { get; set; }
}
