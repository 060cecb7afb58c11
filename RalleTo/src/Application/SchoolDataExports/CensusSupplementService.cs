/*
 * Reads and saves one school's supplementary census entry for the academic year flagged as
 * current. GetAsync and UpdateAsync both start by looking up that year and return a failure
 * message if there is none. They then find the supplement row by school id and year id. GetAsync
 * reads without tracking and still maps a missing row, so callers get null counts and false flags
 * instead of a failure. UpdateAsync validates the counts, creates the row on first save,
 * overwrites every field from the request, saves, and then maps the result.
 */
using Microsoft.EntityFrameworkCore;

using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.SchoolDataExports;

/// <summary>
/// The GES line items a supplementary census carries beyond the
/// record's derived demographics, submitted together on every save.
/// </summary>
public record UpdateCensusSupplementRequest
{
    public int? ClassroomCount { get; init; }
    public int? ToiletCountBoys { get; init; }
    public int? ToiletCountGirls { get; init; }
    public bool HasLibrary { get; init; }
    public bool HasComputerLab { get; init; }
    public bool HasElectricity { get; init; }
    public bool HasPotableWaterSource { get; init; }
}

/// <summary>
/// Manages the supplementary GES census block: a school's own entry of the
/// line items (classrooms, toilets, facilities) that can't be derived from a
/// student list, keyed to the school's current academic year.
/// </summary>
public class CensusSupplementService : ICensusSupplementService
{
    private readonly IApplicationDbContext _db;

    public CensusSupplementService(IApplicationDbContext db) => _db = db;

    public async Task<Result<CensusSupplementDto>> GetAsync(
        Guid schoolId,
        CancellationToken cancellationToken = default)
    {
        var academicYear = await _db.AcademicYears
            .Where(a => a.SchoolId == schoolId && a.IsCurrent)
            .FirstOrDefaultAsync(cancellationToken);

        if (academicYear is null)
            return Result<CensusSupplementDto>.Failure(
                "This school has no current academic year set.");

        var supplement = await _db.SchoolCensusSupplements
            .AsNoTracking()
            .FirstOrDefaultAsync(
                c => c.SchoolId == schoolId && c.AcademicYearId == academicYear.Id,
                cancellationToken);

        return Result<CensusSupplementDto>.Success(Map(academicYear, supplement));
    }

    public async Task<Result<CensusSupplementDto>> UpdateAsync(
        Guid schoolId,
        UpdateCensusSupplementRequest request,
        string actor,
        CancellationToken cancellationToken = default)
    {
        var academicYear = await _db.AcademicYears
            .Where(a => a.SchoolId == schoolId && a.IsCurrent)
            .FirstOrDefaultAsync(cancellationToken);

        if (academicYear is null)
            return Result<CensusSupplementDto>.Failure(
                "This school has no current academic year set.");

        // Comparing a null int? with 0 gives false, so unset counts pass this check; for example
        // ClassroomCount null with ToiletCountBoys 3 is accepted, while -1 in any of the three
        // rejects the request before anything is read or written.
        if (request.ClassroomCount < 0 || request.ToiletCountBoys < 0 || request.ToiletCountGirls < 0)
            return Result<CensusSupplementDto>.Failure("Counts can't be negative.");

        // This query is tracked, unlike the one in GetAsync, so SaveChangesAsync picks up the
        // assignments made below.
        var supplement = await _db.SchoolCensusSupplements
            .FirstOrDefaultAsync(
                c => c.SchoolId == schoolId && c.AcademicYearId == academicYear.Id,
                cancellationToken);

        if (supplement is null)
        {
            supplement = new SchoolCensusSupplement
            {
                SchoolId = schoolId,
                AcademicYearId = academicYear.Id,
                UpdatedBy = actor,
            };
            // Add marks the new entity for insert, and the assignments below still reach it
            // because they change this same tracked instance.
            _db.SchoolCensusSupplements.Add(supplement);
        }

        // Every field is replaced, nulls included, so a request that leaves out a count clears the
        // stored value; the request is a full snapshot, not a partial patch.
        supplement.ClassroomCount = request.ClassroomCount;
        supplement.ToiletCountBoys = request.ToiletCountBoys;
        supplement.ToiletCountGirls = request.ToiletCountGirls;
        supplement.HasLibrary = request.HasLibrary;
        supplement.HasComputerLab = request.HasComputerLab;
        supplement.HasElectricity = request.HasElectricity;
        supplement.HasPotableWaterSource = request.HasPotableWaterSource;
        supplement.UpdatedBy = actor;
        // Stamped in UTC on both insert and update, so the value shows the last save, not the
        // creation time.
        supplement.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        return Result<CensusSupplementDto>.Success(Map(academicYear, supplement));
    }
    
    /// <summary>
    /// supplement is null when GetAsync finds no row; counts then stay null and the four flags
    /// default to false, so only null UpdatedAt and UpdatedBy tell an unsaved census apart from one
    /// saved with every flag false.
    /// </summary>
    private static CensusSupplementDto Map(
        Domain.Entities.AcademicYear academicYear, Domain.Entities.SchoolCensusSupplement? supplement)
        => new()
        {
            AcademicYearId = academicYear.Id,
            AcademicYearName = academicYear.Name,
            ClassroomCount = supplement?.ClassroomCount,
            ToiletCountBoys = supplement?.ToiletCountBoys,
            ToiletCountGirls = supplement?.ToiletCountGirls,
            HasLibrary = supplement?.HasLibrary ?? false,
            HasComputerLab = supplement?.HasComputerLab ?? false,
            HasElectricity = supplement?.HasElectricity ?? false,
            HasPotableWaterSource = supplement?.HasPotableWaterSource ?? false,
            UpdatedAt = supplement?.UpdatedAt,
            UpdatedBy = supplement?.UpdatedBy,
        };
}
