using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

/// <summary>OTP gate for destructive or irreversible payroll actions.</summary>
public interface IPayrollActionConfirmationService
{
    /// <summary>Sends a confirmation code for the action.</summary>
    Task<Result> RequestCodeAsync(Guid schoolId, PayrollConfirmationAction action, Guid? targetId, CancellationToken cancellationToken = default, string? payloadHash = null);

    /// <summary>Verifies the confirmation code for the action.</summary>
    Task<Result> VerifyCodeAsync(Guid schoolId, PayrollConfirmationAction action, Guid? targetId, string? code, CancellationToken cancellationToken = default, string? payloadHash = null);
}
