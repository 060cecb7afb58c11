namespace RalleTo.Application.Payroll;

/// <summary>One row of the school's own record of an SSNIT/PAYE payment it has submitted,
/// see <see cref="RalleTo.Domain.Entities.StatutoryPaymentRecord"/>.</summary>
public record StatutoryPaymentRecordDto
{
    /// <summary>
    /// This record holds the school's own log of a payment, separate from the payroll runs it
    /// covers.
    /// </summary>
    public Guid Id { get; init; }
    /// <summary>
    /// PaymentType holds the enum name as text, not its numeric value.
    /// </summary>
    public string PaymentType { get; init; } = string.Empty;
    /// <summary>
    /// AmountPaidMajor is in major currency units, converted from the stored minor-unit amount.
    /// </summary>
    public decimal AmountPaidMajor { get; init; }
    public DateOnly PaidDate { get; init; }
    public string ReceiptReference { get; init; } = string.Empty;
    public string? Notes { get; init; }
    public string SubmittedByActor { get; init; } = string.Empty;

    /// <summary>The payroll runs this one payment covered, as already-human-readable period labels ("March 2026").</summary>
    public List<string> CoveredPeriods { get; init; } = new();

    public DateTimeOffset CreatedAt { get; init; }
}
