/*
 * Carries the values the staff details PDF is built from (school branding, staff identity, contact
 * and emergency details, optional notes and theme colours) as one immutable record filled through
 * an object initializer.
 */
using QuestPDF.Infrastructure;

#nullable enable

namespace EvvoRix.Reports;

public record StaffDataModel
{
    /// <summary>
    /// Members marked required must be set in the initializer or the code does not compile; the
    /// builder replaces a blank motto and a null phone number, and drops the notes section when
    /// notes are blank.
    /// </summary>
    public required string SchoolName { get; init; }
    public string? SchoolMotto { get; init; }
    public string? SchoolAddress { get; init; }
    public string? SchoolPhone { get; init; }
    public string? SchoolEmail { get; init; }
    public byte[]? SchoolLogo { get; init; }

    public required string StaffName { get; init; }
    public required string EmployeeNumber { get; init; }
    public required string Status { get; init; }
    public required string Gender { get; init; }
    public required bool IsTeacher { get; init; }
    public byte[]? StaffPhoto { get; init; }

    public required string Email { get; init; }
    public string? PhoneNumber { get; init; }
    public required string Address { get; init; }

    public required string EmergencyName { get; init; }
    public required string EmergencyNumber { get; init; }

    public string? Notes { get; init; }

    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }

    public required string RequestedByLabel { get; init; }
}
