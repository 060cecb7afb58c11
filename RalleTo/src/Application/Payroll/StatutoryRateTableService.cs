/*
 * Stores and lists statutory payroll rate tables, one per effective date. PAYE bands are kept as a
 * JSON string that Map turns back into band DTOs.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Payroll;

public class StatutoryRateTableService : IStatutoryRateTableService
{
    private readonly IApplicationDbContext _db;

    public StatutoryRateTableService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<IReadOnlyList<StatutoryRateTableDto>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Read-only query, newest effective date first, so callers see the latest table at the
        // top.
        var rows = await _db.StatutoryRateTables
            .AsNoTracking()
            .OrderByDescending(r => r.EffectiveFrom)
            .ToListAsync(cancellationToken);

        return rows.Select(Map).ToList();
    }

    public async Task<Result<StatutoryRateTableDto>> CreateAsync(CreateStatutoryRateTableRequest request, CancellationToken cancellationToken = default)
    {
        // Effective dates must be unique, so a second table for the same date fails before
        // anything is written.
        var exists = await _db.StatutoryRateTables.AnyAsync(r => r.EffectiveFrom == request.EffectiveFrom, cancellationToken);
        if (exists)
        {
            return Result<StatutoryRateTableDto>.Failure("A rate table already exists effective from this date.");
        }

        // Bands are serialized to JSON for storage. The note is trimmed, and a null note stays
        // null.
        var row = new StatutoryRateTable
        {
            SsnitEmployeeTier1RatePercent = request.SsnitEmployeeTier1RatePercent,
            Tier2EmployeeRatePercent = request.Tier2EmployeeRatePercent,
            SsnitEmployerRatePercent = request.SsnitEmployerRatePercent,
            PayeBandsJson = PayeBandJson.Serialize(request.PayeBands),
            EffectiveFrom = request.EffectiveFrom,
            SourceNote = request.SourceNote?.Trim()
        };

        _db.StatutoryRateTables.Add(row);
        await _db.SaveChangesAsync(cancellationToken);

        // Mapped after the save completes, so the result reflects the stored row.
        return Result<StatutoryRateTableDto>.Success(Map(row));
    }

    /// <summary>
    /// Used by both listing and creating, and it deserializes the stored band JSON on every call.
    /// </summary>
    private static StatutoryRateTableDto Map(StatutoryRateTable r) => new()
    {
        Id = r.Id,
        SsnitEmployeeTier1RatePercent = r.SsnitEmployeeTier1RatePercent,
        Tier2EmployeeRatePercent = r.Tier2EmployeeRatePercent,
        SsnitEmployerRatePercent = r.SsnitEmployerRatePercent,
        PayeBands = PayeBandJson.Deserialize(r.PayeBandsJson),
        EffectiveFrom = r.EffectiveFrom,
        SourceNote = r.SourceNote,
        CreatedAt = r.CreatedAt
    };
}
