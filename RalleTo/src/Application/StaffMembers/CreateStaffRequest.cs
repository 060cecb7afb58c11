/*
 * Collects the fields used to create a staff member, with an optional uploaded photo as a form
 * file.
 */
using Microsoft.AspNetCore.Http;

namespace RalleTo.Application.StaffMembers;

public record CreateStaffRequest
{
    /// <summary>
    /// Text fields default to empty strings, not null.
    /// </summary>
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    /// <summary>
    /// Stays null when no file is supplied.
    /// </summary>
    public IFormFile? Photo { get; init; }
    public string Gender { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
    public string? WhatsAppNumber { get; init; }
    public string Address { get; init; } = string.Empty;
    public string EmergencyName { get; init; } = string.Empty;
    public string EmergencyNumber { get; init; } = string.Empty;
    /// <summary>
    /// Nullable, so an omitted value stays distinct from false.
    /// </summary>
    public bool? IsTeacher { get; init; }
    public string? Notes { get; init; }
    public string? HighestQualification { get; init; }
}
