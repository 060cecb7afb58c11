/*
 * Holds the values for a per-student bills report: school and student identity, summary totals,
 * styling values, and two row lists of bills and payments. The records compute nothing. Required
 * members must be set in the object initializer, and init-only setters fix each value after that.
 */
namespace EvvoRix.Reports;

public record StudentBillsBillRow
{
    public Guid Id { get; init; }
    public required string BillNumber { get; init; }
    public required string FeeCategoryName { get; init; }
    public required string TermName { get; init; }
    public required string AcademicYearName { get; init; }
    public decimal OriginalAmount { get; init; }
    public decimal AmountPaid { get; init; }
    /// <summary>
    /// Stored, not derived: nothing here keeps it equal to OriginalAmount minus AmountPaid.
    /// </summary>
    public decimal Balance { get; init; }
    public required string Status { get; init; }
}

public record StudentBillsPaymentRow
{
    public Guid Id { get; init; }
    public DateOnly PaymentDate { get; init; }
    public string? ReferenceNo { get; init; }
    /// <summary>
    /// Links a payment to a bill by number text, not by Id.
    /// </summary>
    public required string BillNumber { get; init; }
    public required string Method { get; init; }
    public decimal AmountPaid { get; init; }
}

public record StudentBillsModel
{
    // School
    public required string SchoolName { get; init; }
    public string? SchoolMotto { get; init; }
    public string? SchoolAddress { get; init; }
    public string? SchoolPhone { get; init; }
    public string? SchoolEmail { get; init; }
    public byte[]? SchoolLogo { get; init; }

    // Student
    public required string StudentName { get; init; }
    public required string AdmissionNumber { get; init; }
    public required string Gender { get; init; }
    public required string ClassName { get; init; }
    public byte[]? StudentPhoto { get; init; }

    // Summary totals
    public decimal TotalBilled { get; init; }
    public decimal TotalPaid { get; init; }
    public decimal TotalOutstanding { get; init; }

    // Sections
    public required List<StudentBillsBillRow> Bills { get; init; }
    public required List<StudentBillsPaymentRow> Payments { get; init; }

    // Visual
    public string? PrimaryColor { get; init; }
    public string? SecondaryColor { get; init; }
    public required string RequestedByLabel { get; init; }
}
