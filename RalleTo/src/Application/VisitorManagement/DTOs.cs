using Microsoft.AspNetCore.Http;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.VisitorManagement;

/// <summary>
/// Multipart payload of the walk-in check-in — a visitor's name, phone, the one-line
/// purpose of the visit, and required photo evidence. No <c>StudentId</c>: a walk-in is a
/// visitor arriving at school and is never tied to a student on the way in.
/// </summary>
public record CheckInVisitorRequest
{
    /// <summary>The visitor's full name, as it will appear on the pass and in audit trails.</summary>
    public string VisitorName { get; init; } = string.Empty;

    /// <summary>The visitor's working phone number — what the school would call in an emergency.</summary>
    public string VisitorPhone { get; init; } = string.Empty;

    /// <summary>
    /// What brings the visitor to the school — one line, enforced server-side (≤ 120 chars,
    /// no line breaks). This is the field summarised when the visitor is followed up.
    /// </summary>
    public string Purpose { get; init; } = string.Empty;

    /// <summary>
    /// Required photo evidence of the visitor (jpeg / png, ≤ 2 MB). No signature — this is
    /// an amendment to the consent model, which still governs the sign-in family flow.
    /// </summary>
    public IFormFile Photo { get; init; } = null!;
}

/// <summary>
/// Admin visitor-log query string — narrow the list by student, entry type, or still-on-site
/// status, and page through it. <c>Page</c> and <c>PageSize</c> mirror
/// <see cref="PaymentLogQuery"/>.
/// </summary>
public record VisitorLogQuery
{
    /// <summary>Narrow to entries involving this student — as flagged sibling or confirmed pickup.</summary>
    public Guid? StudentId { get; init; }

    /// <summary>Narrow by entry type — <c>Walkin</c> or <c>Sign-in</c>.</summary>
    public VisitorEntryType? EntryType { get; init; }

    /// <summary>When true, only visits still on site (not yet checked out).</summary>
    public bool OnlyOpen { get; init; }

    /// <summary>Restrict to a single school-local calendar day — the full audit trail for one day.</summary>
    public DateOnly? Date { get; init; }

    /// <summary>1-based page number (default 1).</summary>
    public int Page { get; init; } = 1;

    /// <summary>Page size (default 20).</summary>
    public int PageSize { get; init; } = 20;
}

/// <summary>
/// A compact row of the signed-in parent's own sign-in log — when and whom the visitor signed
/// in to see. No <c>Purpose</c>, no guard photo, no timestamps beyond check-in/check-out.
/// Newest first.
/// </summary>
public record ParentVisitorLogEntryDto
{
    /// <summary>The visit log entry's id.</summary>
    public Guid Id { get; init; }

    /// <summary>The visitor's name as recorded at sign-in.</summary>
    public string VisitorName { get; init; } = string.Empty;

    /// <summary>When the parent checked the visitor in — when their walk-in record opens.</summary>
    public DateTimeOffset CheckedInAt { get; init; }

    /// <summary>When the visitor left — the guard's mark-out time; <c>null</c> while still on site.</summary>
    public DateTimeOffset? CheckedOutAt { get; init; }

    /// <summary>
    /// True when a third party picked up the parent's flagged child — this individual was in
    /// neither the consult list nor secretary-added; surfaced in red on the guard's on-site
    /// panel and called out to the family.
    /// </summary>
    public bool IsUnmatchedPickup { get; init; }
}

public record VisitorLogEntryDto
{
    public Guid Id { get; init; }
    public VisitorEntryType EntryType { get; init; }
    public string VisitorName { get; init; } = string.Empty;
    public string? VisitorPhone { get; init; }
    public string? Purpose { get; init; }
    public string? PhotoUrl { get; init; }
    public DateTimeOffset CheckedInAt { get; init; }
    public string CheckedInBy { get; init; } = string.Empty;
    public DateTimeOffset? CheckedOutAt { get; init; }
    public Guid? StudentId { get; init; }
    public string? StudentName { get; init; }
    public Guid? AuthorizedPickupPersonId { get; init; }
    public string? AuthorizedPickupPersonName { get; init; }
    public bool IsUnmatchedPickup { get; init; }
}

public record AuthorizedPickupPersonDto
{
    public Guid Id { get; init; }
    public Guid StudentId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Relationship { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
    public string? PhotoUrl { get; init; }
    public bool IsActive { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record CreatePickupPersonRequest
{
    public string Name { get; init; } = string.Empty;
    public string Relationship { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
    public IFormFile? Photo { get; init; }
}

public record UpdatePickupPersonRequest
{
    public string Name { get; init; } = string.Empty;
    public string Relationship { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
    public bool IsActive { get; init; } = true;
    public IFormFile? Photo { get; init; }
}

public record CheckInPickupRequest
{
    public Guid StudentId { get; init; }
    public Guid? AuthorizedPickupPersonId { get; init; }
    public string VisitorName { get; init; } = string.Empty;
    public string? VisitorPhone { get; init; }
    public IFormFile? Photo { get; init; }
}
