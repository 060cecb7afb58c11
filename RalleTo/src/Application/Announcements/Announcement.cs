/*
 * Plain records that carry announcement data in and out of the application layer: a create request
 * with targeting, channel flags and category, a paging query, a status toggle, a recipient-count
 * preview and its result, and the per-announcement view returned to the parent portal. They hold
 * no logic.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Announcements;

public record CreateAnnouncementRequest
{
    public string Title { get; init; } = string.Empty;
    public string Body { get; init; } = string.Empty;
    public AnnouncementTargetType TargetType { get; init; } = AnnouncementTargetType.AllStudents;
    /// <summary>
    /// All three targeting fields are nullable, so a request may carry none of them. Nothing here
    /// ties them to TargetType.
    /// </summary>
    public Guid? ClassRoomId { get; init; }
    public List<Guid>? StudentIds { get; init; }
    public List<Guid>? StaffIds { get; init; }
    public bool IsActive { get; init; } = true;
    // Notification channels
    public bool NotifyBySms { get; init; } = false;
    public bool NotifyByWhatsApp { get; init; } = false;
    /// <summary>
    /// A request that omits every channel flag notifies by portal only, since SMS and WhatsApp
    /// default to false.
    /// </summary>
    public bool NotifyByPortal { get; init; } = true;

    public AnnouncementCategory Category { get; init; } = AnnouncementCategory.General;
    public DateOnly? DueDate { get; init; }
    public Guid? SubjectId { get; init; }
}

public record AnnouncementQuery
{
    public int Page { get; init; } = 1;
    /// <summary>
    /// No bounds are enforced here, so zero or negative values pass through unchanged.
    /// </summary>
    public int PageSize { get; init; } = 20;
    public AnnouncementCategory? Category { get; init; }
}

public record SetAnnouncementStatusRequest
{
    /// <summary>
    /// With no initializer, an omitted value yields false, which marks the announcement inactive.
    /// </summary>
    public bool IsActive { get; init; }
}

public record AnnouncementRecipientCountQuery
{
    /// <summary>
    /// Unlike the create request, TargetType has no initializer here, so it falls back to the
    /// enum's zero value.
    /// </summary>
    public AnnouncementTargetType TargetType { get; init; }
    public Guid? ClassRoomId { get; init; }
    public List<Guid>? StudentIds { get; init; }
    public List<Guid>? StaffIds { get; init; }
}

public record AnnouncementRecipientCountDto
{
    public int RecipientCount { get; init; }
    public int RecipientsWithPhone { get; init; }
}

// Response DTO for parent portal
public record ParentAnnouncementDto
{
    public Guid Id { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Body { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
    public bool IsRead { get; init; }
    public AnnouncementCategory Category { get; init; }
    public DateOnly? DueDate { get; init; }
    public string? SubjectName { get; init; }
}
