using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

/// <summary>
/// Request to record a statutory remittance against one or more payroll runs.
/// </summary>
public record SubmitStatutoryPaymentRequest
{
    /// <summary>Which statutory payment this remits.</summary>
    public StatutoryPaymentType PaymentType { get; init; }

    /// <summary>Payroll runs this remittance covers.</summary>
    public List<Guid> RunIds { get; init; } = new();

    /// <summary>
    /// Amount in major currency units, the same unit the profile request uses before converting to
    /// minor units.
    /// </summary>
    public decimal AmountPaidMajor { get; init; }

    /// <summary>
    /// Date the remittance was paid, with no time of day.
    /// </summary>
    public DateOnly PaidDate { get; init; }

    public string ReceiptReference { get; init; } = string.Empty;

    public string? Notes { get; init; }
}
