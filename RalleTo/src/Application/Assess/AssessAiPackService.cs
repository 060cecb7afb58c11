/*
 * Lets admins list, create and update Assess AI credit packs through IApplicationDbContext. Create
 * and update both run Validate first and return its message as a failure Result, then copy fields
 * with Apply, save, and build the reply with Map, which also derives the per-credit price.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

public class AssessAiPackService : IAssessAiPackService
{
    private readonly IApplicationDbContext _db;

    public AssessAiPackService(IApplicationDbContext db) => _db = db;

    public async Task<IReadOnlyList<AssessAiPackDto>> ListAsync(
        CancellationToken cancellationToken = default)
    {
        // Returns every pack, active or not, ordered by SortOrder with Credits breaking ties, read
        // without tracking since nothing is changed.
        var packs = await _db.AssessAiPacks
            .AsNoTracking()
            .OrderBy(p => p.SortOrder)
            .ThenBy(p => p.Credits)
            .ToListAsync(cancellationToken);
        return packs.Select(Map).ToList();
    }

    public async Task<Result<AssessAiPackDto>> CreateAsync(
        UpsertAssessAiPackDto dto, CancellationToken cancellationToken = default)
    {
        var v = Validate(dto);
        if (v is not null) return Result<AssessAiPackDto>.Failure(v);

        var pack = new AssessAiPack();
        Apply(pack, dto);
        _db.AssessAiPacks.Add(pack);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessAiPackDto>.Success(Map(pack));
    }

    public async Task<Result<AssessAiPackDto>> UpdateAsync(
        Guid id, UpsertAssessAiPackDto dto, CancellationToken cancellationToken = default)
    {
        // Validation runs before the lookup, so a bad body fails with its message even when the id
        // does not exist.
        var v = Validate(dto);
        if (v is not null) return Result<AssessAiPackDto>.Failure(v);

        // Loaded with tracking so the values Apply sets are written by SaveChangesAsync.
        var pack = await _db.AssessAiPacks.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
        if (pack is null) return Result<AssessAiPackDto>.Failure("AI pack not found.");

        Apply(pack, dto);
        // UpdatedAt is stamped only here; CreateAsync does not set it.
        pack.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessAiPackDto>.Success(Map(pack));
    }

    /// <summary>Shared by create and update so the two cannot drift apart.</summary>
    public static string? Validate(UpsertAssessAiPackDto dto)
    {
        // Length is checked after trimming, as Apply stores it, so surrounding spaces don't count
        // toward the 60; whitespace-only names fail.
        if (string.IsNullOrWhiteSpace(dto.Name) || dto.Name.Trim().Length > 60)
            return "Give the pack a name of 60 characters or fewer.";
        if (dto.Credits is < 1 or > 100_000)
            return "Credits must be between 1 and 100,000.";
        // Accepts prices above zero up to and including 1,000,000.
        if (dto.PriceMajor <= 0 || dto.PriceMajor > 1_000_000m)
            return "The price must be above zero.";
        return null;
    }

    private static void Apply(AssessAiPack pack, UpsertAssessAiPackDto dto)
    {
        pack.Name = dto.Name.Trim();
        pack.Credits = dto.Credits;
        pack.PriceMajor = dto.PriceMajor;
        pack.IsActive = dto.IsActive;
        pack.SortOrder = dto.SortOrder;
        pack.IsHighlighted = dto.IsHighlighted;
    }

    /// <summary>
    /// Price per credit is PriceMajor / Credits rounded to two places with Math.Round's default
    /// to-even midpoint rule, e.g. 10.00 for 3 credits gives 3.33; zero credits yields 0 rather
    /// than dividing by zero.
    /// </summary>
    public static AssessAiPackDto Map(AssessAiPack p) => new(
        p.Id,
        p.Name,
        p.Credits,
        p.PriceMajor,
        p.Credits > 0 ? Math.Round(p.PriceMajor / p.Credits, 2) : 0m,
        p.IsActive,
        p.SortOrder,
        p.IsHighlighted,
        p.CreatedAt,
        p.UpdatedAt);
}
