namespace RalleTo.Application.Assess;

/// <summary>
/// Result of checking one public-demo AI call against its limits.
/// </summary>
public enum AssessDemoBudget
{
    /// <summary>
    /// Only Allowed lets the demo call go ahead; the other two values tell a per-IP limit apart
    /// from a spent overall budget.
    /// </summary>
    Allowed,
    IpLimited,
    BudgetSpent
}
