/*
 * Staff member shapes: a full record, a shorter list row, and an update request that is bound from
 * a form because it can include a photo upload. Gender and Status travel as strings, not enums.
 */
using Microsoft.AspNetCore.Http;

namespace RalleTo.Application.StaffMembers;

public record StaffDto
{
    public Guid Id { get; init; }
    public string EmployeeNumber { get; init; } = string.Empty;
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    public string? ImageUrl { get; init; }
    public string Gender { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
    public string? WhatsAppNumber { get; init; }
    public string Address { get; init; } = string.Empty;
    public string EmergencyName { get; init; } = string.Empty;
    public string EmergencyNumber { get; init; } = string.Empty;
    public bool IsTeacher { get; init; }
    public string Status { get; init; } = string.Empty;
    public string? Notes { get; init; }
    public string? HighestQualification { get; init; }
    public bool IsUser { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; init; }
}

/// <summary>
/// The list row leaves out contact, emergency, notes and timestamp fields, and keeps only what
/// identifies and classifies each person.
/// </summary>
public record StaffListItemDto
{
    public Guid Id { get; init; }
    public string EmployeeNumber { get; init; } = string.Empty;
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    public string? ImageUrl { get; init; }
    public string Gender { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public bool IsTeacher { get; init; }
    public bool IsUser { get; init; }
}

public record UpdateStaffRequest
{
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    /// <summary>
    /// Photo is an uploaded file; the read records return ImageUrl instead.
    /// </summary>
    public IFormFile? Photo { get; init; }
    public string Gender { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    /// <summary>
    /// PhoneNumber can be null in an update, although StaffDto always carries a string.
    /// </summary>
    public string? PhoneNumber { get; init; }
    public string? WhatsAppNumber { get; init; }
    public string Address { get; init; } = string.Empty;
    public string EmergencyName { get; init; } = string.Empty;
    public string EmergencyNumber { get; init; } = string.Empty;
    /// <summary>
    /// IsTeacher is nullable here, unlike in the read records, so an update may leave it out.
    /// </summary>
    public bool? IsTeacher { get; init; }
    public string? Notes { get; init; }
    public string? HighestQualification { get; init; }
}
