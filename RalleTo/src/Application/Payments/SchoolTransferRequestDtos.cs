namespace RalleTo.Application.Payments;

/// <summary>One STR line — recipient + amount + fee + per-line status.</summary>
public record SchoolTransferRequestLineDto
{
    public Guid Id { get; init; }
    public required string RecipientName { get; init; }
    public required string RecipientType { get; init; }
    public required string RecipientAccountNumber { get; init; }
    public decimal AmountMajor { get; init; }
    /// <summary>
    /// The fee is held apart from AmountMajor, so neither value is known to include the other.
    /// </summary>
    public decimal FeeMajor { get; init; }

    /// <summary>PENDING / SENT / FAILED for this single line.</summary>
    public required string Status { get; init; }
    public string? FailureReason { get; init; }
}

/// <summary>
/// Header shape. Same fields minus the lines collection — used on list
/// endpoints where we need status + totals without 200 lines per row.
/// </summary>
public record SchoolTransferRequestDto
{
    public Guid Id { get; init; }
    public Guid SchoolId { get; init; }
    public string? SchoolName { get; init; }

    /// <summary>DISBURSEMENT / RECIPIENT_WALLET_LOAD.</summary>
    public required string Kind { get; init; }

    /// <summary>AWAITING_EXECUTION / EXECUTED / CANCELLED.</summary>
    public required string Status { get; init; }

    /// <summary>
    /// Nothing in these records ties this total to the sum of line amounts or fees.
    /// </summary>
    public decimal TotalAmountMajor { get; init; }
    /// <summary>
    /// Kept as its own field so list rows can show a count without loading lines; nothing in these
    /// records keeps it equal to Lines.Count.
    /// </summary>
    public int LineCount { get; init; }

    public required string RequestedByActor { get; init; }
    public string? ExecutedByPlatformAdminActor { get; init; }
    public DateTimeOffset? ExecutedAt { get; init; }
    public string? ExecutionNote { get; init; }
    public string? CancelledReason { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

/// <summary>Detail shape — the header plus its lines.</summary>
public record SchoolTransferRequestDetailDto : SchoolTransferRequestDto
{
    /// <summary>
    /// Defaults to an empty array, so a detail record created without lines still exposes an empty
    /// list rather than null.
    /// </summary>
    public IReadOnlyList<SchoolTransferRequestLineDto> Lines { get; init; } = Array.Empty<SchoolTransferRequestLineDto>();
}
