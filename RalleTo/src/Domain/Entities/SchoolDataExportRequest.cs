/*
 * Tracks one user's request to export chosen categories of a school's data. The requester's name
 * and email are copied in, along with a status. The file URL, the completion time and the failure
 * reason stay null until they are set.
 */
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class SchoolDataExportRequest : BaseEntity
{
    public required Guid SchoolId { get; set; }

    public required Guid RequestedByUserId { get; set; }

    public required string RequestedByName { get; set; }

    public required string RequestedByEmail { get; set; }

    public required ExportCategory Categories { get; set; }

    public ExportRequestStatus Status { get; set; }

    public string? FileProxyUrl { get; set; }

    public DateTimeOffset? CompletedAt { get; set; }

    public string? FailureReason { get; set; }
}
