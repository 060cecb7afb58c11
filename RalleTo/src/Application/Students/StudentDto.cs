/*
 * Holds a student's record and the payments made against a student's bill as immutable data with
 * no logic of its own. Both are records with init-only properties, so values are set at creation
 * or copied with a with-expression. Two instances are equal when all their property values match.
 */
namespace RalleTo.Application.Students;

/// <summary>
/// Most non-nullable text fields start as empty strings, so an unset value reads as "" rather than
/// null. Nullable fields stay null when not set.
/// </summary>
public record StudentDto
{
    public Guid Id { get; init; }
    public string AdmissionNumber { get; init; } = string.Empty;
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    public string OtherNames { get; init; }
    public DateTime DateOfBirth { get; init; }
    public string? ImageUrl { get; init; }
    public string Gender { get; init; } = string.Empty;
    public string? Religion { get; init; }
    public string? PreviousSchool { get; init; }
    public string? BloodGroup { get; init; }
    public string MotherName { get; init; }
    public string? MotherNumber { get; init; }
    public string FatherName { get; init; }
    public string? FatherNumber { get; init; }
    public string Address { get; init; } = string.Empty;
    public string EmergencyName { get; init; } = string.Empty;
    public string EmergencyNumber { get; init; } = string.Empty;
    public string EmergencyRelationship { get; init; } = string.Empty;
    public string? EmergencyAddress { get; init; }
    public string? WhatsAppNumber { get; init; }
    public string? Notes { get; init; }
    public Guid CurrentClassId { get; init; }
    public string Status { get; init; } = string.Empty;
    public bool IsArchived { get; init; }
    public DateTimeOffset? ArchivedAt { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; init; }
    /// <summary>
    /// An unset count reads as 0.
    /// </summary>
    public int ApprovedCertCount { get; init; }
}

public record StudentBillPaymentDto
{
    public Guid     Id { get; init; }
    /// <summary>
    /// Decimal keeps amounts exact in base ten, so 0.1 + 0.2 gives exactly 0.3, unlike double.
    /// </summary>
    public decimal  AmountPaid { get; init; }
    /// <summary>
    /// DateOnly keeps just the calendar day, unlike the offset-bearing timestamps on StudentDto.
    /// </summary>
    public DateOnly PaymentDate { get; init; }
    public string?  ReferenceNo { get; init; }
    public string   Method { get; init; } = string.Empty;
    public string?  Note { get; init; }
}
