using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// A reusable question in an organization's bank, imported or authored here.
/// </summary>
public class AssessBankQuestion : BaseEntity
{
    public Guid OrganizationId { get; set; }

    /// <summary>Which library this question belongs to — an exam question and a
    /// survey question live in the same bank but never mix.</summary>
    public AssessFormKind Kind { get; set; }
    public AssessOrganization Organization { get; set; } = default!;

    /// <summary>Free-text, taken from the file — mirrors idSIS's own question headings, so the subject
    /// a teacher imports stays visible here too.</summary>

    public string? Category { get; set; }

    /// <summary>Who authored it through this app. Null for rows brought in from idSIS.</summary>
    public Guid? CreatedByUserId { get; set; }
    /// <summary>
    /// Type tells which shape QuestionJson holds; stored as free text, not an enum.
    /// </summary>
    public string Type { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;

    /// <summary>Type-specific payload — options + correct answer for multiple
    /// choice; nothing for open-ended questions to start.</summary>

    public string QuestionJson { get; set; } = "{}";
}
