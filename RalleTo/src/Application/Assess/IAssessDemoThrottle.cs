namespace RalleTo.Application.Assess;

/// <summary>
/// Counts demo papers per caller and world-wide — the seam between the demo and its store.
/// </summary>
public interface IAssessDemoThrottle
{
    /// <summary>
    /// Takes one paper from the budget, or says the budget is spent.
    /// </summary>
    Task<AssessDemoBudget> TryTakeAsync(
        string ip,
        int perIpPerDay,
        int globalPerDay);
}
