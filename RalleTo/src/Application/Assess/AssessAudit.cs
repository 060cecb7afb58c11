/*
 * Writes and reads the Assess audit trail. Record clips each value to its column length and stages
 * one row on the context, leaving the save to whoever saves the related change; RecordAndSaveAsync
 * also saves at once. AssessAuditService.ListAsync filters, counts and pages rows newest first,
 * then looks up organisation names for that page in a second query. The static helpers find
 * organisations by actor text and build an OR-of-Contains filter the database can evaluate.
 */
using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

/// <summary>
/// Writes the Assess audit trail. Record only stages the row, so it is saved with the change it
/// describes; RecordAndSaveAsync saves it at once.
/// </summary>
public static class AssessAudit
{
    /// <summary>
    /// Country is upper-cased before it is clipped to 2. Meta keeps a string as it is but
    /// serializes any other object to JSON, then clips to 2000. A 350-character summary is stored
    /// as its first 300. Clip returns null only for null input, which is why the first three carry
    /// the null-forgiving mark.
    /// </summary>
    public static void Record(IApplicationDbContext db, string evt, string summary,
        Guid? organizationId = null, string? actorEmail = null, string? actorName = null,
        string outcome = "Info", string? subjectCountry = null, string? ipAddress = null,
        object? meta = null, Guid? actorUserId = null, string? entityType = null, Guid? entityId = null)
    {
        db.AssessAuditLogs.Add(new AssessAuditLog
        {
            OrganizationId = organizationId,
            Event = Clip(evt, 60)!,
            Summary = Clip(summary, 300)!,
            Outcome = Clip(outcome, 10)!,
            ActorEmail = Clip(actorEmail, 256),
            ActorName = Clip(actorName, 200),
            ActorUserId = actorUserId,
            TargetType = Clip(entityType, 40),
            TargetId = entityId,
            Country = Clip(subjectCountry?.ToUpperInvariant(), 2),
            IpAddress = Clip(ipAddress, 45),
            Meta = Clip(meta switch { null => null, string s => s, _ => JsonSerializer.Serialize(meta) }, 2000),
        });
    }

    public static async Task RecordAndSaveAsync(IApplicationDbContext db, string evt, string summary,
        Guid? organizationId = null, string? actorEmail = null, string? actorName = null,
        string outcome = "Info", string? subjectCountry = null, string? ipAddress = null,
        object? meta = null, Guid? actorUserId = null, string? entityType = null, Guid? entityId = null,
        CancellationToken cancellationToken = default)
    {
        Record(db, evt, summary, organizationId, actorEmail, actorName, outcome, subjectCountry, ipAddress,
            meta, actorUserId, entityType, entityId);
        // SaveChangesAsync saves everything pending on the context, so any other staged change
        // goes out in the same call as this row.
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null for null, the value itself when it fits, else its first max characters:
    /// Clip("abcdef", 4) gives "abcd".
    /// </summary>
    private static string? Clip(string? value, int max)
        => value is null || value.Length <= max ? value : value[..max];
}

/// <summary>Every event name the audit trail records, for the platform's filter.</summary>
public static class AssessAuditEvents
{
    /// <summary>
    /// Record does not check event names against this list, so a new name must be added here
    /// separately to appear in it.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        "application.started", "application.verified", "application.completed",
        "attempt.ended-by-staff", "attempt.extended", "attempt.retake",
        "auth.login", "auth.login_failed", "auth.login_locked", "auth.password_changed",
        "auth.code_requested", "auth.code_login", "auth.code_login_failed", "auth.code_login_setting",
        "candidates.added", "candidate.updated", "candidate.removed",
        "discount.created", "discount.updated", "discount.deleted",
        "event.created", "event.published", "event.cancelled", "event.door-rotated", "event.admit-undone",
        "form.created", "form.saved", "form.duplicated", "form.published", "form.unpublished",
        "form.archived", "form.unarchived", "form.deleted", "form.bulk-action",
        "invoice.created", "invoice.sent", "invoice.voided", "invoice.payment-recorded", "invoice.payment-removed",
        "marking.saved", "org.country_changed",
        "payment.paid", "payment.held", "payment.refunded", "refund.returned", "payout.saved",
        "sitting.created", "sitting.saved", "sitting.published", "sitting.closed", "sitting.deleted",
        "sitting.restored", "sitting.deleted-forever",
        "team.invited", "team.updated", "team.removed", "team.password-reset",
        "team.two-factor-required", "team.two-factor-reset",
        "withdrawal.requested", "withdrawal.reviewed",
    ];
}

/// <summary>Filters for the audit page; every one is optional.</summary>
public class AssessAuditQuery
{
    public string? Search { get; init; }
    public Guid? OrganizationId { get; init; }
    public string? Event { get; init; }
    /// <summary>
    /// Applied together with Event when both are set, so a row must equal the single name and also
    /// be in this set.
    /// </summary>
    public IReadOnlyCollection<string>? Events { get; init; }
    public string? Outcome { get; init; }
    public string? Country { get; init; }
    public DateTimeOffset? From { get; init; }
    /// <summary>
    /// In ListAsync, From is inclusive and To is exclusive, so back-to-back ranges never count a
    /// row twice.
    /// </summary>
    public DateTimeOffset? To { get; init; }
    public int Page { get; init; } = 1;
    /// <summary>
    /// ListAsync clamps this to 1..200 and raises a page below 1 to 1.
    /// </summary>
    public int PageSize { get; init; } = 50;
}

public class AssessAuditEntryDto
{
    public Guid Id { get; init; }
    public DateTimeOffset At { get; init; }
    public Guid? OrganizationId { get; init; }
    public string? OrganizationName { get; init; }
    public string Event { get; init; } = string.Empty;
    public string Summary { get; init; } = string.Empty;
    public string Outcome { get; init; } = string.Empty;
    public string? ActorEmail { get; init; }
    public string? ActorName { get; init; }
    public string? TargetType { get; init; }
    public Guid? TargetId { get; init; }
    public string? Country { get; init; }
    public string? IpAddress { get; init; }
    public string? Meta { get; init; }
}

public class AssessAuditPageDto
{
    public IReadOnlyList<AssessAuditEntryDto> Items { get; init; } = Array.Empty<AssessAuditEntryDto>();
    public int Total { get; init; }
    public int Page { get; init; }
    public int PageSize { get; init; }
}

/// <summary>Reads the audit trail, newest first.</summary>
public class AssessAuditService : IAssessAuditService
{
    private readonly IApplicationDbContext _db;

    public AssessAuditService(IApplicationDbContext db) => _db = db;

    /// <summary>The organisations whose audit trail names someone matching the term, by email or name.</summary>
    public static async Task<List<Guid>> FindOrganizationIdsAsync(IApplicationDbContext db, string term, CancellationToken cancellationToken = default)
    {
        // Lower-cases both sides for a case-insensitive substring match and drops rows without an
        // organisation; Distinct returns each organisation once however many rows match. A blank
        // term matches every row with a non-null actor email or name.
        var lowered = term.Trim().ToLowerInvariant();
        return await db.AssessAuditLogs.AsNoTracking()
            .Where(l => l.OrganizationId != null
                && ((l.ActorEmail != null && l.ActorEmail.ToLower().Contains(lowered))
                    || (l.ActorName != null && l.ActorName.ToLower().Contains(lowered))))
            .Select(l => l.OrganizationId!.Value)
            .Distinct()
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// A filter true when the field contains any of the patterns, written so the database runs it:
    /// each pattern goes in as a parameter.
    /// </summary>
    public static Expression<Func<T, bool>> ContainsAny<T>(Expression<Func<T, string?>> field, IReadOnlyList<string> patterns)
    {
        var value = field.Body;
        // Picks the Contains(string) overload, not the char or comparison-type ones.
        var contains = typeof(string).GetMethod(nameof(string.Contains), [typeof(string)])!;
        // Seeded with false so each pattern can be OR-ed on; with no patterns the filter stays
        // false and matches nothing.
        Expression any = Expression.Constant(false);
        foreach (var pattern in patterns)
        {
            // Capturing the loop variable in a lambda turns it into a closure field access, which
            // EF Core sends as a query parameter instead of inlining the text. Each iteration has
            // its own variable, so the patterns don't overwrite one another.
            Expression<Func<string>> parameter = () => pattern;
            any = Expression.OrElse(any, Expression.Call(value, contains, parameter.Body));
        }
        // The null test comes first, so for patterns a and b the filter reads field != null &&
        // (false || field.Contains(a) || field.Contains(b)).
        var body = Expression.AndAlso(Expression.NotEqual(value, Expression.Constant(null, typeof(string))), any);
        // Reuses the field lambda's own parameter so the body's references to it stay bound.
        return Expression.Lambda<Func<T, bool>>(body, field.Parameters);
    }

    public async Task<AssessAuditPageDto> ListAsync(AssessAuditQuery query, CancellationToken cancellationToken = default)
    {
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 200);

        var logs = _db.AssessAuditLogs.AsNoTracking();
        if (query.OrganizationId is { } organizationId) logs = logs.Where(l => l.OrganizationId == organizationId);
        if (!string.IsNullOrWhiteSpace(query.Event)) logs = logs.Where(l => l.Event == query.Event);
        if (query.Events is { Count: > 0 } events) logs = logs.Where(l => events.Contains(l.Event));
        if (!string.IsNullOrWhiteSpace(query.Outcome)) logs = logs.Where(l => l.Outcome == query.Outcome);
        if (!string.IsNullOrWhiteSpace(query.Country))
        {
            // Trimmed and upper-cased to match the upper-case form Record stores.
            var country = query.Country.Trim().ToUpperInvariant();
            logs = logs.Where(l => l.Country == country);
        }
        if (query.From is { } from) logs = logs.Where(l => l.CreatedAt >= from);
        if (query.To is { } to) logs = logs.Where(l => l.CreatedAt < to);
        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            // The term is wrapped in % for LIKE and tested against the lower-cased summary, actor
            // email and actor name, so the search ignores case. Any % or _ in the term also acts
            // as a wildcard.
            var pattern = $"%{query.Search.Trim().ToLowerInvariant()}%";
            logs = logs.Where(l => EF.Functions.Like(l.Summary.ToLower(), pattern)
                || (l.ActorEmail != null && EF.Functions.Like(l.ActorEmail.ToLower(), pattern))
                || (l.ActorName != null && EF.Functions.Like(l.ActorName.ToLower(), pattern)));
        }

        // Counted before paging, so Total covers every matching row.
        var total = await logs.CountAsync(cancellationToken);
        var rows = await logs
            .OrderByDescending(l => l.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        var organizationIds = rows.Where(r => r.OrganizationId != null).Select(r => r.OrganizationId!.Value).Distinct().ToList();
        // One lookup for the organisations on this page only; an id missing from the result leaves
        // OrganizationName null.
        var names = await _db.AssessOrganizations.AsNoTracking()
            .Where(o => organizationIds.Contains(o.Id))
            .ToDictionaryAsync(o => o.Id, o => o.Name, cancellationToken);

        return new AssessAuditPageDto
        {
            Items = rows.Select(r => new AssessAuditEntryDto
            {
                Id = r.Id,
                At = r.CreatedAt,
                OrganizationId = r.OrganizationId,
                OrganizationName = r.OrganizationId is { } id ? names.GetValueOrDefault(id) : null,
                Event = r.Event,
                Summary = r.Summary,
                Outcome = r.Outcome,
                ActorEmail = r.ActorEmail,
                ActorName = r.ActorName,
                TargetType = r.TargetType,
                TargetId = r.TargetId,
                Country = r.Country,
                IpAddress = r.IpAddress,
                Meta = r.Meta,
            }).ToList(),
            Total = total,
            Page = page,
            PageSize = pageSize,
        };
    }
}
