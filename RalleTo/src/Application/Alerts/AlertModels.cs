/*
 * Request and response shapes for broadcast alerts: CreateAlertRequest carries what a caller
 * submits, and AlertDto returns those fields plus the stored id, recipient count, dispatch status
 * and timestamps.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Alerts;

public record CreateAlertRequest
{
    public string? Title { get; init; }

    /// <summary>
    /// Starts empty rather than null so CreateAsync can Trim it, and the validator rejects it if it
    /// is left empty.
    /// </summary>
    public string Message { get; init; } = string.Empty;

    public AlertTargetType TargetType { get; init; }

    public bool SendPush { get; init; }

    public bool SendSms { get; init; }

    public bool SendEmail { get; init; }
}

public record AlertDto
{
    public Guid Id { get; init; }

    public string? Title { get; init; }

    public string Message { get; init; } = string.Empty;

    public AlertTargetType TargetType { get; init; }

    public bool SendPush { get; init; }

    public bool SendSms { get; init; }

    public bool SendEmail { get; init; }

    public int RecipientCount { get; init; }

    public AlertDispatchStatus DispatchStatus { get; init; }

    public DateTimeOffset? SentAt { get; init; }

    public DateTimeOffset CreatedAt { get; init; }
}
