namespace RalleTo.Application.Payroll;

/// <summary>
/// School admin → individual staff member payslip notification.
/// </summary>
public interface IPayslipNotificationService
{
    /// <summary>
    /// Sends the payslip for one line to its staff member.
    /// </summary>
    Task SendPayslipAsync(Guid schoolId, Guid runId, Guid lineId, CancellationToken cancellationToken = default);
}
