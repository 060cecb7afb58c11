using RalleTo.Application.Common;

namespace RalleTo.Application.Payroll;

/// <summary>
/// Per-school statutory rate overrides, resolved against the defaults.
/// </summary>
public interface ISchoolStatutoryRatesService
{
    /// <summary>Always returns fully-resolved rates.</summary>
    Task<SchoolEffectiveRatesDto> GetEffectiveAsync(Guid schoolId, CancellationToken cancellationToken = default);

    /// <summary>Saves the school's rate overrides.</summary>
    Task<Result<SchoolEffectiveRatesDto>> UpsertAsync(Guid schoolId, UpsertSchoolStatutoryRatesRequest request, CancellationToken cancellationToken = default);

    /// <summary>Clears every override back to the defaults.</summary>
    Task<SchoolEffectiveRatesDto> ResetToDefaultAsync(Guid schoolId, CancellationToken cancellationToken = default);
}
