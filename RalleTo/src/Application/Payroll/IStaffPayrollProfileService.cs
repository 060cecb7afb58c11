using RalleTo.Application.Common;

namespace RalleTo.Application.Payroll;

/// <summary>
/// A profile is keyed by staff id within a school, and upsert creates or replaces it.
/// </summary>
public interface IStaffPayrollProfileService
{
    /// <summary>The staff member's payroll profile.</summary>
    Task<StaffPayrollProfileDto> GetByStaffIdAsync(Guid schoolId, Guid staffId, CancellationToken cancellationToken = default);

    /// <summary>Creates or updates the staff member's payroll profile.</summary>
    Task<Result<StaffPayrollProfileDto>> UpsertAsync(Guid schoolId, Guid staffId, UpsertStaffPayrollProfileRequest request, string actor, CancellationToken cancellationToken = default);
}
