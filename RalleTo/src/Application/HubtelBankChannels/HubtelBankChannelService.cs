/*
 * Keeps a database catalogue of bank channels, each with a name, a unique bank code, a type and an
 * active flag, and serves them as DTOs. Listing all channels and lookup by id go straight to the
 * database. Active channels of one type are read through a shared cache and rebuilt from the
 * database on a miss. Create and update trim the inputs, reject a bank code already held by
 * another channel, save, and only then drop both cached active lists. The validators check length
 * and enum range, but the service does not run them itself.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using RalleTo.Application.Common;

namespace RalleTo.Application.HubtelBankChannels;

// ---------------------------------------------------------------------------
// Models
// ---------------------------------------------------------------------------

public record CreateHubtelBankChannelRequest
{
    /// <summary>
    /// Values are stored trimmed by CreateAsync, so surrounding whitespace never makes a code
    /// distinct.
    /// </summary>
    public string Name     { get; init; } = string.Empty;
    public string BankCode { get; init; } = string.Empty;
    public HubtelBankChannelType Type { get; init; }
}

public record UpdateHubtelBankChannelRequest
{
    public string Name     { get; init; } = string.Empty;
    public string BankCode { get; init; } = string.Empty;
    public HubtelBankChannelType Type { get; init; }
    /// <summary>
    /// Defaults to true, so a request built without setting IsActive reactivates the channel on
    /// update.
    /// </summary>
    public bool IsActive { get; init; } = true;
}

public record HubtelBankChannelDto
{
    public Guid   Id         { get; init; }
    public string Name       { get; init; } = string.Empty;
    public string BankCode   { get; init; } = string.Empty;
    /// <summary>
    /// Holds the enum member's name from ToString, not its numeric value.
    /// </summary>
    public string Type       { get; init; } = string.Empty;
    public bool   IsActive   { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

// ---------------------------------------------------------------------------
// Service
// ---------------------------------------------------------------------------

public class HubtelBankChannelService : IHubtelBankChannelService
{
    private readonly IApplicationDbContext _db;
    private readonly IAppCache _cache;

    public HubtelBankChannelService(IApplicationDbContext db, IAppCache cache)
    {
        _db    = db;
        _cache = cache;
    }

    // Cache is namespaced per type and invalidated on every create/update.
    // The TTL is the invalidation-of-last-resort: if an instance ever fails to
    // clear the shared cache, every instance self-heals once the TTL elapses.
    private static string ActiveCacheKey(HubtelBankChannelType type)
        => $"hubtel-bank-channels:active:{type}";

    private static readonly TimeSpan ActiveCacheDuration = TimeSpan.FromDays(3);

    public async Task<IReadOnlyList<HubtelBankChannelDto>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Bypasses the cache and includes inactive channels, ordered by the Type enum's numeric
        // value and then by Name.
        var channels = await _db.HubtelBankChannels
            .AsNoTracking()
            .OrderBy(c => c.Type)
            .ThenBy(c => c.Name)
            .ToListAsync(cancellationToken);

        return channels.Select(Map).ToList();
    }

    public async Task<IReadOnlyList<HubtelBankChannelDto>> GetActiveAsync(HubtelBankChannelType type, CancellationToken cancellationToken = default)
    {
        var cached = await _cache.GetAsync<List<HubtelBankChannelDto>>(
            ActiveCacheKey(type), cancellationToken);

        // Only null counts as a miss, so a cached empty list is served as is; with no active Bank
        // channels, the empty result stays cached until a write or the TTL clears it.
        if (cached is not null)
        {
            return cached;
        }

        var channels = await _db.HubtelBankChannels
            .AsNoTracking()
            .Where(c => c.Type == type && c.IsActive)
            .OrderBy(c => c.Name)
            .ToListAsync(cancellationToken);

        var dtos = channels.Select(Map).ToList();

        await _cache.SetAsync(
            ActiveCacheKey(type), dtos, ActiveCacheDuration, cancellationToken);

        return dtos;
    }

    public async Task<Result<HubtelBankChannelDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var channel = await _db.HubtelBankChannels
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == id, cancellationToken);

        if (channel is null)
        {
            return Result<HubtelBankChannelDto>.Failure("Bank channel not found.");
        }

        return Result<HubtelBankChannelDto>.Success(Map(channel));
    }

    public async Task<Result<HubtelBankChannelDto>> CreateAsync(CreateHubtelBankChannelRequest request, CancellationToken cancellationToken = default)
    {
        // Trimming before the duplicate check makes " AB1 " and "AB1" count as the same code.
        var bankCode = request.BankCode.Trim();

        var exists = await _db.HubtelBankChannels
            .AnyAsync(c => c.BankCode == bankCode, cancellationToken);

        if (exists)
        {
            return Result<HubtelBankChannelDto>.Failure(
                "A bank channel with this code already exists.");
        }

        var channel = new HubtelBankChannel
        {
            Name     = request.Name.Trim(),
            BankCode = bankCode,
            Type     = request.Type,
        };

        _db.HubtelBankChannels.Add(channel);
        await _db.SaveChangesAsync(cancellationToken);
        // Runs after a successful save, so a failed save throws first and leaves the cache
        // untouched.
        await InvalidateActiveCacheAsync(cancellationToken);

        return Result<HubtelBankChannelDto>.Success(Map(channel));
    }

    public async Task<Result<HubtelBankChannelDto>> UpdateAsync(Guid id, UpdateHubtelBankChannelRequest request, CancellationToken cancellationToken = default)
    {
        // Tracked, unlike the reads, so the assignments below are detected and written by
        // SaveChangesAsync.
        var channel = await _db.HubtelBankChannels
            .FirstOrDefaultAsync(c => c.Id == id, cancellationToken);

        if (channel is null)
        {
            return Result<HubtelBankChannelDto>.Failure("Bank channel not found.");
        }

        var bankCode = request.BankCode.Trim();

        // Excludes this channel's own id, so saving a channel with its current code passes, but
        // taking another channel's code fails.
        var duplicate = await _db.HubtelBankChannels
            .AnyAsync(c => c.Id != id && c.BankCode == bankCode, cancellationToken);

        if (duplicate)
        {
            return Result<HubtelBankChannelDto>.Failure(
                "A bank channel with this code already exists.");
        }

        channel.Name      = request.Name.Trim();
        channel.BankCode  = bankCode;
        channel.Type      = request.Type;
        channel.IsActive  = request.IsActive;
        // Only UpdatedAt is stamped; CreatedAt keeps its original value.
        channel.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        // Both types are cleared because a Type change moves the channel between lists; moving it
        // from Bank to MobileMoney makes both cached lists stale.
        await InvalidateActiveCacheAsync(cancellationToken);

        return Result<HubtelBankChannelDto>.Success(Map(channel));
    }

    /// <summary>
    /// Removes the Bank and MobileMoney keys concurrently; if either removal throws, the awaited
    /// task faults after the database change is already committed.
    /// </summary>
    private Task InvalidateActiveCacheAsync(CancellationToken cancellationToken)
        => Task.WhenAll(
            _cache.RemoveAsync(ActiveCacheKey(HubtelBankChannelType.Bank), cancellationToken),
            _cache.RemoveAsync(ActiveCacheKey(HubtelBankChannelType.MobileMoney), cancellationToken));

    private static HubtelBankChannelDto Map(HubtelBankChannel c) => new()
    {
        Id        = c.Id,
        Name      = c.Name,
        BankCode  = c.BankCode,
        Type      = c.Type.ToString(),
        IsActive  = c.IsActive,
        CreatedAt = c.CreatedAt,
    };
}

// ---------------------------------------------------------------------------
// Validators
// ---------------------------------------------------------------------------

public class CreateHubtelBankChannelRequestValidator : AbstractValidator<CreateHubtelBankChannelRequest>
{
    public CreateHubtelBankChannelRequestValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty()
            .MaximumLength(100);

        // NotEmpty rejects whitespace-only codes, so the trimmed stored code is never empty; the
        // 20-character limit counts untrimmed surrounding spaces.
        RuleFor(x => x.BankCode)
            .NotEmpty()
            .MaximumLength(20);

        // Rejects numeric values that are not defined members of HubtelBankChannelType.
        RuleFor(x => x.Type)
            .IsInEnum();
    }
}

public class UpdateHubtelBankChannelRequestValidator : AbstractValidator<UpdateHubtelBankChannelRequest>
{
    /// <summary>
    /// Uses the same rules as creation; IsActive needs no rule because any bool is accepted.
    /// </summary>
    public UpdateHubtelBankChannelRequestValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty()
            .MaximumLength(100);

        RuleFor(x => x.BankCode)
            .NotEmpty()
            .MaximumLength(20);

        RuleFor(x => x.Type)
            .IsInEnum();
    }
}
