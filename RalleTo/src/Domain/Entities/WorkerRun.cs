namespace RalleTo.Domain.Entities;

/// <summary>
/// Per-background-worker run metadata, so the operator can see whether each worker is
/// still alive.
/// </summary>
public class WorkerRun : BaseEntity
{
    /// <summary>
    /// Stable per-worker key — e.g. "FeeSnapshotRefresherWorker",
    /// "FeePaymentReconciliationWorker".
    /// </summary>
    public required string WorkerName { get; set; }

    /// <summary>UTC timestamp of the most recent tick attempt (success or failure).</summary>
    public DateTimeOffset LastRunAt { get; set; }

    /// <summary>True when LastRunAt's tick completed without throwing.</summary>
    public bool LastRunSucceeded { get; set; }

    /// <summary>
    /// Error message from the most recent failed tick. Null on success.
    /// </summary>
    public string? LastError { get; set; }
}
