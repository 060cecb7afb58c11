namespace RalleTo.Application.Remarks;

/// <summary>
/// All texts and the attendance count are nullable, so a remark can hold any subset of them.
/// </summary>
public record RemarkEntry
{
    public Guid EnrollmentId { get; init; }
    public string? Conduct { get; init; }
    public string? Interest { get; init; }
    public string? Attitude { get; init; }
    public string? TeachersRemarks { get; init; }
    public int? DaysPresent { get; init; }
}

public record RemarkActionRequest
{
    /// <summary>
    /// Starts as an empty list, so a request whose body omits the ids binds to no ids rather than
    /// null.
    /// </summary>
    public List<Guid> RemarkIds { get; init; } = [];
    public string? Reason { get; init; }
}

public record StudentRemarkDto
{
    public Guid Id { get; init; }
    public Guid EnrollmentId { get; init; }
    public Guid TermId { get; init; }
    public string? Conduct { get; init; }
    public string? Interest { get; init; }
    public string? Attitude { get; init; }
    public string? TeachersRemarks { get; init; }
    public int? DaysPresent { get; init; }
    /// <summary>
    /// Defaults to an empty string so the status is never null, even when no value is assigned.
    /// </summary>
    public string Status { get; init; } = string.Empty;
    public DateTimeOffset? SubmittedAt { get; init; }
    public string? SubmittedBy { get; init; }
    public DateTimeOffset? ApprovedAt { get; init; }
    public string? ApprovedBy { get; init; }
    public string? ReturnedReason { get; init; }
    public DateTimeOffset? ClosedAt { get; init; }
    public string? ClosedBy { get; init; }
}
