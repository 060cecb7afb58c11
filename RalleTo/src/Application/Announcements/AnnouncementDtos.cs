/*
 * Shapes for announcements: the stored announcement with its audience, category, channels and send
 * state, a prompt and the draft it yields, and a batch of ids to mark read.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Announcements;

public record AnnouncementDto
{
    public Guid Id { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Body { get; init; } = string.Empty;
    public AnnouncementTargetType TargetType { get; init; }
    public Guid? ClassRoomId { get; init; }
    public string? ClassRoomName { get; init; }
    public int RecipientCount { get; init; }
    public AnnouncementCategory Category { get; init; }
    public DateOnly? DueDate { get; init; }
    public Guid? SubjectId { get; init; }
    public string? SubjectName { get; init; }
    public bool IsActive { get; init; }
    public bool IsSystemGenerated { get; init; }
    public bool NotifyBySms { get; init; }
    public bool NotifyByWhatsApp { get; init; }
    public bool NotifyByPortal { get; init; }
    /// <summary>
    /// The channel flags and these Sent flags are separate fields, so an announcement can ask for
    /// SMS or WhatsApp without being marked as sent.
    /// </summary>
    public bool SmsSent { get; init; }
    public bool WhatsAppSent { get; init; }
    public string CreatedBy { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
}

public record DraftAnnouncementRequest
{
    public string Prompt { get; init; } = string.Empty;
}

public record DraftAnnouncementDto
{
    public string Title { get; init; } = string.Empty;
    public string Body { get; init; } = string.Empty;
}

public record MarkAnnouncementsReadRequest
{
    /// <summary>
    /// Defaults to an empty list rather than null when the field is omitted.
    /// </summary>
    public List<Guid> AnnouncementIds { get; init; } = [];
}
