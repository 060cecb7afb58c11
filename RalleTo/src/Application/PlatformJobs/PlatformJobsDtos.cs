/*
 * Shapes the data for platform jobs: the catalog entries, the listing sent to the console, and the
 * request and result of a manual run.
 */
namespace RalleTo.Application.PlatformJobs;

public record PlatformJobDescriptor(
    string Id,
    string Name,
    string Description,
    string? WorkerName);

public record PlatformJobDto
{
    public string Id { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public DateTimeOffset? LastRunAt { get; init; }
    /// <summary>
    /// Null rather than false when no run is recorded or the job has no WorkerName.
    /// </summary>
    public bool? LastRunSucceeded { get; init; }
    public string? LastError { get; init; }
}

public record RunPlatformJobsRequest
{
    public List<string> JobIds { get; init; } = new();
}

public record RunPlatformJobsResultDto
{
    public List<string> Started { get; init; } = new();
    /// <summary>
    /// Ids missing from the catalog are reported here instead of failing the whole request.
    /// </summary>
    public List<string> Unknown { get; init; } = new();
}
