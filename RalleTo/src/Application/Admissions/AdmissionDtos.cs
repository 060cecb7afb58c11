/*
 * Records that carry admissions data in and out of the application layer. AdmissionFormInfoDto
 * describes the school, fee, class choices and enabled optional fields. A payment request yields a
 * payment URL and reference, and a status record reports a payment's state. The submission request
 * returns a reference number. The list item and detail records expose stored applications. All are
 * immutable init-only records, and unset strings default to empty rather than null.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Admissions;

// Public DTOs for the admissions portal.

public record AdmissionFormInfoDto
{
    public string SchoolName { get; init; } = "";
    public string? SchoolLogoUrl { get; init; }
    public string? SchoolMotto { get; init; }
    public string? SchoolEmail { get; init; }
    public string? SchoolPhone { get; init; }
    public decimal FeeAmount { get; init; }
    /// <summary>
    /// Starts as an empty list, so it is non-null unless a caller sets null. Record equality
    /// compares this list by reference, so two DTOs with identical class entries are unequal unless
    /// they share one list instance.
    /// </summary>
    public List<AdmissionClassOptionDto> Classes { get; init; } = new();
    /// <summary>
    /// If never set, this holds the enum's zero value.
    /// </summary>
    public RalleTo.Domain.Enums.AdmissionOptionalField EnabledOptionalFields { get; init; }
}

public record InitiateAdmissionPaymentRequest
{
    public string PayerEmail { get; init; } = "";
    public string PayerPhone { get; init; } = "";
}

public record InitiateAdmissionPaymentResultDto
{
    public string PaymentUrl { get; init; } = "";
    public string Reference { get; init; } = "";
}

public record AdmissionPaymentStatusDto
{
    public string Status { get; init; } = "";
    /// <summary>
    /// Reported separately from the Status text, so a caller needs both values to judge whether a
    /// payment can still be used.
    /// </summary>
    public bool Consumed { get; init; }
}

public record SubmitAdmissionApplicationRequest
{
    public string FirstName { get; init; } = "";
    public string LastName { get; init; } = "";
    /// <summary>
    /// Unlike CreatedAt this is a DateTime with no offset, and it is DateTime.MinValue when the
    /// request omits it.
    /// </summary>
    public DateTime DateOfBirth { get; init; }
    public string Gender { get; init; } = "";
    /// <summary>
    /// Guid.Empty when omitted, so a missing class choice is not null here.
    /// </summary>
    public Guid DesiredClassRoomId { get; init; }
    public string ParentName { get; init; } = "";
    public string ParentPhone { get; init; } = "";
    public string? ParentEmail { get; init; }
    public string ParentRelationship { get; init; } = "";
    public string Address { get; init; } = "";
    public string? Notes { get; init; }

    // Optional fields (captured only when the school has enabled them).
    public string? Religion { get; init; }
    public string? PreviousSchool { get; init; }
    public string? BloodGroup { get; init; }

    // Proof of fee payment.
    public string? PaymentReference { get; init; }
}

public record AdmissionSubmissionResultDto
{
    public string ReferenceNumber { get; init; } = "";
}

public record AdmissionApplicationListItemDto
{
    public Guid Id { get; init; }
    public string ReferenceNumber { get; init; } = "";
    public string FirstName { get; init; } = "";
    public string LastName { get; init; } = "";
    public string? DesiredClassName { get; init; }
    public string ParentName { get; init; } = "";
    public string ParentPhone { get; init; } = "";
    public AdmissionApplicationStatus Status { get; init; }
    public bool FeePaid { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record AdmissionApplicationDetailDto
{
    public Guid Id { get; init; }
    public string ReferenceNumber { get; init; } = "";
    public string FirstName { get; init; } = "";
    public string LastName { get; init; } = "";
    public DateTime DateOfBirth { get; init; }
    public string Gender { get; init; } = "";
    public Guid DesiredClassRoomId { get; init; }
    public string? DesiredClassName { get; init; }
    public Guid AcademicYearId { get; init; }
    public string? AcademicYearName { get; init; }
    public string ParentName { get; init; } = "";
    public string ParentPhone { get; init; } = "";
    public string? ParentEmail { get; init; }
    public string ParentRelationship { get; init; } = "";
    public string Address { get; init; } = "";
    public string? Notes { get; init; }
    public string? Religion { get; init; }
    public string? PreviousSchool { get; init; }
    public string? BloodGroup { get; init; }
    public AdmissionApplicationStatus Status { get; init; }
    public string? AdminNotes { get; init; }
    /// <summary>
    /// This and ReviewedAt are nullable and stay null when no value is set.
    /// </summary>
    public string? ReviewedByActor { get; init; }
    public DateTimeOffset? ReviewedAt { get; init; }
    public string? PaymentReference { get; init; }
    public decimal? AmountPaid { get; init; }
    /// <summary>
    /// Null when no student id has been recorded for the application.
    /// </summary>
    public Guid? ConvertedStudentId { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}
