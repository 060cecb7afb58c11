using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// A reusable, <b>public sign-up form</b> — the organisation's own catalogue of forms it
/// runs again and again, distinct from a paper that gets sat once. Its questions are kept as
/// one ordered JSON document in <see cref="QuestionsJson"/>.
/// </summary>
public class AssessFormTemplate : BaseEntity
{
    /// <summary>
    /// Every form template belongs to exactly one organisation.
    /// </summary>
    public Guid OrganizationId { get; set; }
    public AssessOrganization Organization { get; set; } = null!;

    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }

    /// <summary>
    /// Shares its kind enum with papers, so a template and a paper can be of the same kind.
    /// </summary>
    public AssessFormKind Kind { get; set; }

    /// <summary>A JSON array of the form's questions, position being the array index.</summary>
    public string QuestionsJson { get; set; } = "[]";

    /// <summary>
    /// Shown before the questions; null shows nothing.
    /// </summary>
    public string? Instructions { get; set; }
    /// <summary>
    /// Shown once the form is submitted; null shows nothing.
    /// </summary>
    public string? CompletionMessage { get; set; }

    /// <summary>
    /// Null when the creator is unknown.
    /// </summary>
    public Guid? CreatedByUserId { get; set; }
}
