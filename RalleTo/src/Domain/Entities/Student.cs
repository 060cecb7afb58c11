/*
 * A student in one school, holding current class, status, admission number, names, birth date, and
 * parent, emergency and contact details. It also has an archive flag with its archive time.
 * Enrollments is initialised to an empty list, so entries can be added without a null check.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class Student : BaseEntity
{
    public Guid SchoolId { get; set; }

    public Guid CurrentClassId { get; set; }
    public ClassRoom CurrentClass { get; set; } = null!;

    public StudentStatus Status { get; set; }

    public required string AdmissionNumber { get; set; }
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public string? OtherNames { get; set; }
    /// <summary>
    /// A DateTime rather than the DateTimeOffset used for the timestamps here, so no offset is
    /// stored with the birth date.
    /// </summary>
    public required DateTime DateOfBirth { get; set; }
    public string? ImageUrl { get; set; }
    public required string Gender { get; set; }
    public string? Religion { get; set; }
    public string? PreviousSchool { get; set; }
    public string? BloodGroup { get; set; }
    public string? MotherName { get; set; }
    public string? MotherNumber { get; set; }
    public string? FatherName { get; set; }
    public string? FatherNumber { get; set; }
    public required string Address { get; set; }
    public required string EmergencyName { get; set; }
    public required string EmergencyNumber { get; set; }
    public required string EmergencyRelationship { get; set; }
    public string? EmergencyAddress { get; set; }
    public string? WhatsAppNumber { get; set; }
    public string? Notes { get; set; }

    /// <summary>
    /// Archive state is the flag; ArchivedAt is a separate nullable stamp beside it.
    /// </summary>
    public bool IsArchived { get; set; }
    public DateTimeOffset? ArchivedAt { get; set; }

    public ICollection<Enrollment> Enrollments { get; set; } = new List<Enrollment>();
}
