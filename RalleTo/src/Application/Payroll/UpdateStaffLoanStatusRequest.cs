using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

/// <summary>POA 4.16: the requested new status of a staff loan, one of the values of <see cref="StaffLoanStatus"/>.</summary>
public record UpdateStaffLoanStatusRequest
{
    /// <summary>
    /// Carries only the target status; no transition rules are applied by this type.
    /// </summary>
    public StaffLoanStatus Status { get; init; }
}
