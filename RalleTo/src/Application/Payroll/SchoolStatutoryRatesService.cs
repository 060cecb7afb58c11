/*
 * Resolves the statutory payroll rates a school pays under: the employee SSNIT tier 1 and tier 2
 * percentages, the employer percentage, and the PAYE bands. A school's own row, when present,
 * wins. Otherwise the platform rate table with the latest EffectiveFrom on or before today's UTC
 * date applies. Upsert and reset change or remove the school row, then return GetEffectiveAsync,
 * so the caller sees the effective and default rates after the write. Both tables store PAYE bands
 * as JSON through PayeBandJson.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Payroll;

public class SchoolStatutoryRatesService : ISchoolStatutoryRatesService
{
    private readonly IApplicationDbContext _db;

    public SchoolStatutoryRatesService(IApplicationDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// The platform default is looked up even for customized schools, so the DTO can show both sets
    /// side by side.
    /// </summary>
    public async Task<SchoolEffectiveRatesDto> GetEffectiveAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var schoolRates = await _db.SchoolStatutoryRates.AsNoTracking()
            .FirstOrDefaultAsync(r => r.SchoolId == schoolId, cancellationToken);
        var platformDefault = await GetCurrentPlatformDefaultAsync(cancellationToken);

        return new SchoolEffectiveRatesDto
        {
            IsCustomized = schoolRates != null,
            Effective = schoolRates != null ? Map(schoolRates) : platformDefault,
            PlatformDefault = platformDefault
        };
    }

    /// <summary>
    /// Request values are stored as given, and the result is always Success.
    /// </summary>
    public async Task<Result<SchoolEffectiveRatesDto>> UpsertAsync(Guid schoolId, UpsertSchoolStatutoryRatesRequest request, CancellationToken cancellationToken = default)
    {
        var existing = await _db.SchoolStatutoryRates.FirstOrDefaultAsync(r => r.SchoolId == schoolId, cancellationToken);
        var isNew = existing == null;
        if (existing == null)
        {
            existing = new SchoolStatutoryRates { SchoolId = schoolId };
            _db.SchoolStatutoryRates.Add(existing);
        }

        existing.SsnitEmployeeTier1RatePercent = request.SsnitEmployeeTier1RatePercent;
        existing.Tier2EmployeeRatePercent = request.Tier2EmployeeRatePercent;
        existing.SsnitEmployerRatePercent = request.SsnitEmployerRatePercent;
        existing.PayeBandsJson = PayeBandJson.Serialize(request.PayeBands);
        // A newly added row keeps UpdatedAt untouched, and only edits of an existing row set it.
        if (!isNew) existing.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        return Result<SchoolEffectiveRatesDto>.Success(await GetEffectiveAsync(schoolId, cancellationToken));
    }

    /// <summary>
    /// Deleting the school row is what reverts the school to the platform default. With no row,
    /// nothing is written.
    /// </summary>
    public async Task<SchoolEffectiveRatesDto> ResetToDefaultAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var existing = await _db.SchoolStatutoryRates.FirstOrDefaultAsync(r => r.SchoolId == schoolId, cancellationToken);
        if (existing != null)
        {
            _db.SchoolStatutoryRates.Remove(existing);
            await _db.SaveChangesAsync(cancellationToken);
        }

        return await GetEffectiveAsync(schoolId, cancellationToken);
    }

    private async Task<StatutoryRatesDto> GetCurrentPlatformDefaultAsync(CancellationToken cancellationToken)
    {
        // A rate table whose EffectiveFrom is after the current UTC day is skipped until that day
        // arrives.
        var today = DateOnly.FromDateTime(DateTimeOffset.UtcNow.Date);
        var row = await _db.StatutoryRateTables.AsNoTracking()
            .Where(r => r.EffectiveFrom <= today)
            .OrderByDescending(r => r.EffectiveFrom)
            .FirstOrDefaultAsync(cancellationToken);

        // When no table is effective yet, an empty StatutoryRatesDto with its default property
        // values is returned.
        return row == null ? new StatutoryRatesDto() : Map(row);
    }

    /// <summary>
    /// The two Map overloads copy the same fields because the school override and the platform
    /// table are separate entity types.
    /// </summary>
    private static StatutoryRatesDto Map(SchoolStatutoryRates r) => new()
    {
        SsnitEmployeeTier1RatePercent = r.SsnitEmployeeTier1RatePercent,
        Tier2EmployeeRatePercent = r.Tier2EmployeeRatePercent,
        SsnitEmployerRatePercent = r.SsnitEmployerRatePercent,
        PayeBands = PayeBandJson.Deserialize(r.PayeBandsJson)
    };

    private static StatutoryRatesDto Map(StatutoryRateTable r) => new()
    {
        SsnitEmployeeTier1RatePercent = r.SsnitEmployeeTier1RatePercent,
        Tier2EmployeeRatePercent = r.Tier2EmployeeRatePercent,
        SsnitEmployerRatePercent = r.SsnitEmployerRatePercent,
        PayeBands = PayeBandJson.Deserialize(r.PayeBandsJson)
    };
}
