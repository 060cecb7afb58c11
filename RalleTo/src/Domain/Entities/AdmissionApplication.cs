/*
 * Records one admission request to a school: the child's details, the class and academic year
 * sought, and parent contact, then the admin's review, optionally linked to a form payment and to
 * the student it became.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class AdmissionApplication : BaseEntity
{
    public Guid SchoolId { get; set; }

    public required string ReferenceNumber { get; set; }

    // Student
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public DateTime DateOfBirth { get; set; }
    public required string Gender { get; set; }

    // Desired placement
    public Guid DesiredClassRoomId { get; set; }
    /// <summary>
    /// Navigations are unset unless loaded; the non-nullable Id beside each is what holds the link.
    /// </summary>
    public ClassRoom? DesiredClassRoom { get; set; }
    public Guid AcademicYearId { get; set; }
    public AcademicYear? AcademicYear { get; set; }

    // Parent / guardian
    public required string ParentName { get; set; }
    public required string ParentPhone { get; set; }
    public string? ParentEmail { get; set; }
    public required string ParentRelationship { get; set; }
    public required string Address { get; set; }

    public string? Notes { get; set; }
    public string? Religion { get; set; }
    public string? PreviousSchool { get; set; }
    public string? BloodGroup { get; set; }

    // Review — set by the admin
    public AdmissionApplicationStatus Status { get; set; }
    public string? AdminNotes { get; set; }
    public string? ReviewedByActor { get; set; }
    public DateTimeOffset? ReviewedAt { get; set; }
    /// <summary>
    /// Both payment fields are nullable, so an application can exist without a form payment.
    /// </summary>
    public Guid? AdmissionFormPaymentId { get; set; }
    public AdmissionFormPayment? AdmissionFormPayment { get; set; }
    public Guid? ConvertedStudentId { get; set; }
}
