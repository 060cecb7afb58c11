namespace RalleTo.Application.Payroll;

/// <summary>
/// School-admin notifications for the payroll module's top-level events.
/// </summary>
public interface IPayrollNotificationService
{
    /// <summary>Notifies the school's admins when a new payroll-eligible staff member is set up.</summary>
    Task NotifyStaffPayrollSetupAsync(Guid schoolId, string staffName, decimal basicSalaryMajor, CancellationToken cancellationToken = default);

    /// <summary>Notifies the school's admins with one summary per payroll payment batch.</summary>
    Task NotifyPaymentMadeAsync(Guid schoolId, string periodLabel, int staffCount, decimal totalMajor, CancellationToken cancellationToken = default);
}
