/*
 * Fee data for a school: categories, and templates that set an amount per category, year and term
 * for their linked classes. Alongside sit payments against student bills, an audit log of actions
 * on bills with old and new amounts, and problem rows that hold a bill's figures with a type and
 * resolution fields.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class FeeAuditLog : BaseEntity
{
    public Guid SchoolId { get; set; }
    public FeeAuditAction Action { get; set; }
    /// <summary>
    /// Nullable, so an audit entry can exist without a bill.
    /// </summary>
    public Guid? StudentBillId { get; set; }
    public StudentBill? StudentBill { get; set; }
    public required string Actor { get; set; }
    /// <summary>
    /// Amount and OldAmount are nullable longs, so an entry may carry either, both or neither.
    /// </summary>
    public long? Amount { get; set; }
    public long? OldAmount { get; set; }
    public string? Note { get; set; }
}

public class FeeCategory : BaseEntity
{
    public Guid SchoolId { get; set; }
    public required string Name { get; set; }
    public string? Description { get; set; }
}

public class FeePayment : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid StudentBillId { get; set; }
    public StudentBill? StudentBill { get; set; }
    public Guid StudentId { get; set; }
    public Student? Student { get; set; }
    public long AmountPaid { get; set; }
    public DateOnly PaymentDate { get; set; }
    public string? ReferenceNo { get; set; }
    public PaymentMethod Method { get; set; }
    public string? Note { get; set; }
    /// <summary>
    /// Provider is nullable while Method is not, so a payment always has a method but may have no
    /// provider.
    /// </summary>
    public PaymentProvider? Provider { get; set; }
}

public class FeeProblem : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid StudentBillId { get; set; }
    /// <summary>
    /// The problem row holds the figures it was recorded with: the original amount, the exclusion
    /// amount, the sum of payments and the amount due, each a long.
    /// </summary>
    public long OriginalAmount { get; set; }
    public long ExclusionAmount { get; set; }
    public long SumPayments { get; set; }
    public long AmountDue { get; set; }
    public string? Details { get; set; }
    public DateTimeOffset? ResolvedAt { get; set; }
    public string? ResolvedBy { get; set; }
    /// <summary>
    /// ProblemType defaults to "balance_mismatch", and ResolvedAt and ResolvedBy stay null until
    /// set.
    /// </summary>
    public string ProblemType { get; set; } = "balance_mismatch";
}

public class FeeTemplate : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid FeeCategoryId { get; set; }
    public FeeCategory? FeeCategory { get; set; }
    public Guid AcademicYearId { get; set; }
    public AcademicYear? AcademicYear { get; set; }
    public Guid TermId { get; set; }
    public Term? Term { get; set; }
    public long Amount { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// The classes a template applies to are held as FeeTemplateClass join rows, starting as an
    /// empty list.
    /// </summary>
    public ICollection<FeeTemplateClass> Classes { get; set; } = new List<FeeTemplateClass>();
}

/// <summary>
/// A join row pairing one fee template with one class, and it carries the school id as well.
/// </summary>
public class FeeTemplateClass : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid FeeTemplateId { get; set; }
    public FeeTemplate? FeeTemplate { get; set; }
    public Guid ClassRoomId { get; set; }
    public ClassRoom? ClassRoom { get; set; }
}
