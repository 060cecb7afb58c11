using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

/// <summary>Inputs for creating a payroll run's draft.</summary>
public record CreatePayrollRunRequest
{
    /// <summary>
    /// Year and Month name the pay period; the month is expected to be 1 to 12.
    /// </summary>
    public int Year { get; init; }
    public int Month { get; init; }

    /// <summary>
    /// Optional; it may be left unset.
    /// </summary>
    public DateOnly? PayDate { get; init; }
}

/// <summary>
/// Inputs for recording that one payslip line's net pay has been paid.
/// </summary>
public record MarkPayslipLinePaidRequest
{
    /// <summary>
    /// Records how the line was paid outside the disbursement flow.
    /// </summary>
    public PayslipPaymentMethod PaymentMethod { get; init; }
}
