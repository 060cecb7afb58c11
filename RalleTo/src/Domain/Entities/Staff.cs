/*
 * A staff member in one school, holding status, employee number, name, gender, contact and
 * emergency details, and whether the person teaches. Photo, notes and highest qualification are
 * optional. Payroll settings, loans and a school user login live in separate entities that point
 * back here by StaffId.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class Staff : BaseEntity
{
    public Guid SchoolId { get; set; }

    public StaffStatus Status { get; set; }

    public required string EmployeeNumber { get; set; }
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public string? ImageUrl { get; set; }
    public required string Gender { get; set; }
    public required string Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string? WhatsAppNumber { get; set; }
    public required string Address { get; set; }
    public required string EmergencyName { get; set; }
    public required string EmergencyNumber { get; set; }
    public bool IsTeacher { get; set; }
    public string? Notes { get; set; }
    public string? HighestQualification { get; set; }
}
