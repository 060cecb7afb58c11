/*
 * A message aimed at a target type, with per-channel flags for push, SMS and email, plus recipient
 * count, dispatch status and send time.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class Alert : BaseEntity
{
    public string? Title { get; set; }
    public required string Message { get; set; }
    public AlertTargetType TargetType { get; set; }
    public bool SendPush { get; set; }
    public bool SendSms { get; set; }
    public bool SendEmail { get; set; }
    public int RecipientCount { get; set; }
    public AlertDispatchStatus DispatchStatus { get; set; }
    public DateTimeOffset? SentAt { get; set; }
}
