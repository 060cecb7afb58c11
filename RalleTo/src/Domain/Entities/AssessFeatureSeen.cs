namespace RalleTo.Domain.Entities;

/// <summary>
/// An account's first look at one piece of the workspace — so hints can tell "you have never
/// opened Invoices" apart from "you have no invoices". One row per feature a person has seen.
/// </summary>
public class AssessFeatureSeen : BaseEntity
{
    /// <summary>
    /// Together with FeatureKey this identifies one seen feature for one person.
    /// </summary>
    public Guid UserId { get; set; }
    public AssessOrgUser User { get; set; } = null!;

    /// <summary>A stable key — "invoices", "events", "scoring". Never a route, so renaming a page
    /// does not forget a person's history with the feature.</summary>
    public string FeatureKey { get; set; } = string.Empty;

    /// <summary>
    /// Stamped on construction, so a row built and saved at once records when it was first seen.
    /// </summary>
    public DateTimeOffset SeenAt { get; set; } = DateTimeOffset.UtcNow;
}
