using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// A school notice aimed at everyone, one class, or a listed set of students or staff.
/// </summary>
public class Announcement : BaseEntity
{
    public Guid SchoolId { get; set; }
    public required string Title { get; set; }
    public required string Body { get; set; }
    public AnnouncementTargetType TargetType { get; set; }
    /// <summary>
    /// Read only when TargetType picks a single class.
    /// </summary>
    public Guid? ClassRoomId { get; set; }
    /// <summary>
    /// Lists are null unless TargetType picks individual people.
    /// </summary>
    public List<Guid>? StudentIds { get; set; }
    public List<Guid>? StaffIds { get; set; }
    public bool IsActive { get; set; } = true;
    public AnnouncementCategory Category { get; set; }
    /// <summary>
    /// Used for assignment-type notices; null for a plain announcement.
    /// </summary>
    public DateOnly? DueDate { get; set; }
    public Guid? SubjectId { get; set; }
    public Subject? Subject { get; set; }  // for Assignment linkage in student portal
    /// <summary>
    /// True for notices raised by the system rather than written by an admin.
    /// </summary>
    public bool IsSystemGenerated { get; set; }

    // Multi-channel delivery flags (set by admin at creation time)
    public bool NotifyBySms { get; set; }
    public bool NotifyByWhatsApp { get; set; }
    /// <summary>Announcement always appears in the portal; this flag is informational only.</summary>
    public bool NotifyByPortal { get; set; }

    // Per-channel sent tracking (metadata only — Firebase is sole source of truth for in-app reads)
    public bool SmsSent { get; set; }
    public bool WhatsAppSent { get; set; }

    public required string CreatedBy { get; set; }
}
