/*
 * Declares reading and saving a school's payroll schedule settings, plus a separate switch for
 * automatic disbursement.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Payroll;

public interface IPayrollScheduleSettingsService
{
    /// <summary>The school's payroll schedule settings.</summary>
    Task<PayrollScheduleSettingsDto> GetAsync(Guid schoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Saves the schedule from the request and returns the resulting settings; unlike
    /// SetAutoDisburseAsync, it takes no actor.
    /// </summary>
    Task<Result<PayrollScheduleSettingsDto>> UpsertAsync(Guid schoolId, UpsertPayrollScheduleRequest request, CancellationToken cancellationToken = default);
    /// <summary>Turns automatic disbursement on or off.</summary>
    Task<Result<PayrollScheduleSettingsDto>> SetAutoDisburseAsync(Guid schoolId, SetAutoDisburseRequest request, string? actor, CancellationToken cancellationToken = default);
}
