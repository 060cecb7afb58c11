using RalleTo.Domain.Enums;

namespace RalleTo.Application.SchoolDataExports;

/// <summary>
/// The categories a school user picks to request.
/// </summary>
public record CreateExportRequest
{
    /// <summary>
    /// This is a bit combination; several categories may be requested at once.
    /// </summary>
    public required ExportCategory Categories { get; init; }
}

/// <summary>
/// One export request's current state, for the school's own request list.
/// </summary>
public record SchoolDataExportRequestDto
{
    public Guid Id { get; init; }
    public ExportCategory Categories { get; init; }
    public ExportRequestStatus Status { get; init; }
    /// <summary>
    /// Set only once a file exists, so it stays null while the request is pending or has failed.
    /// </summary>
    public string? FileProxyUrl { get; init; }
    public DateTimeOffset? CompletedAt { get; init; }
    public string? FailureReason { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}
