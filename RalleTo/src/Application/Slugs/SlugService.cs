/*
 * Decides whether a slug can be claimed and manages the TenantSlugs rows that hold claimed slugs.
 * CheckAvailableAsync applies the SlugRules checks, then looks the slug up in both TenantSlugs and
 * Schools. Reserve only stages a row, ReleaseAsync deletes an owner's rows, and RetireAsync keeps
 * them but detaches the owner.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Slugs;

public class SlugService : ISlugService
{
    private readonly IApplicationDbContext _db;

    public SlugService(IApplicationDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Returns null when the slug is free, otherwise a user-facing reason. Checks run cheapest
    /// first, so the database is queried only for well-formed, unreserved slugs; "
    /// Greenwood-Academy " normalizes to "greenwood-academy" before any check.
    /// </summary>
    public async Task<string?> CheckAvailableAsync(string slug, int minLength = 1, CancellationToken cancellationToken = default)
    {
        var normalized = SlugRules.Normalize(slug);

        if (!SlugRules.IsValidFormat(normalized))
            return "The slug must contain only lowercase letters, numbers and hyphens, e.g. 'greenwood-academy'.";

        // The format check already enforces 1 to 63 characters, so only a minLength above 1 can
        // fail here, as "ab" does with 3.
        if (normalized.Length < minLength)
            return $"The slug must be at least {minLength} characters long.";

        if (SlugRules.IsReserved(normalized))
            return "This slug is not available. Choose another.";

        var taken = await _db.TenantSlugs.AnyAsync(t => t.Slug == normalized, cancellationToken);
        if (!taken)
            taken = await _db.Schools.AnyAsync(s => s.Slug == normalized, cancellationToken);
        if (taken)
            return "This slug is not available. Choose another.";

        return null;
    }

    public async Task<bool> IsAvailableAsync(string slug, CancellationToken cancellationToken = default)
        => await CheckAvailableAsync(slug, 1, cancellationToken) == null;

    public void Reserve(string slug, TenantSlugKind kind, Guid ownerId)
    {
        // Only tracks the row on the context; it is written by a later SaveChangesAsync.
        _db.TenantSlugs.Add(new TenantSlug
        {
            Slug = SlugRules.Normalize(slug),
            Kind = kind,
            OwnerId = ownerId
        });
    }

    public async Task ReleaseAsync(TenantSlugKind kind, Guid ownerId, CancellationToken cancellationToken = default)
    {
        var rows = await _db.TenantSlugs
            .Where(t => t.Kind == kind && t.OwnerId == ownerId)
            .ToListAsync(cancellationToken);

        if (rows.Count == 0)
            return;

        _db.TenantSlugs.RemoveRange(rows);
        await _db.SaveChangesAsync(cancellationToken);
    }

    public async Task RetireAsync(TenantSlugKind kind, Guid ownerId, CancellationToken cancellationToken = default)
    {
        var rows = await _db.TenantSlugs
            .Where(t => t.Kind == kind && t.OwnerId == ownerId)
            .ToListAsync(cancellationToken);

        if (rows.Count == 0)
            return;

        // Retired rows stay in TenantSlugs with kind Reserved and no owner, so CheckAvailableAsync
        // keeps reporting the slug as taken, whereas ReleaseAsync frees it.
        foreach (var row in rows)
        {
            row.Kind = TenantSlugKind.Reserved;
            row.OwnerId = Guid.Empty;
            row.UpdatedAt = DateTimeOffset.UtcNow;
        }

        await _db.SaveChangesAsync(cancellationToken);
    }
}
