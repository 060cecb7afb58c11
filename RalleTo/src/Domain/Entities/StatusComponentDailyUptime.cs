/*
 * Per-day sample counts for one status page component, split by status, with a separate
 * TotalSamples count kept beside them.
 */
namespace RalleTo.Domain.Entities;

public class StatusComponentDailyUptime : BaseEntity
{
    public Guid StatusPageComponentId { get; set; }
    public DateOnly Date { get; set; }
    public int TotalSamples { get; set; }
    public int OperationalSamples { get; set; }
    public int DegradedPerformanceSamples { get; set; }
    public int PartialOutageSamples { get; set; }
    public int MajorOutageSamples { get; set; }
    public int MaintenanceSamples { get; set; }
}
