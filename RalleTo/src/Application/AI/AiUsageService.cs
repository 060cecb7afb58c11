/*
 * Returns AI completion log data for administrative views in two forms: a filtered, newest-first
 * page of individual log entries, and per-school call counts. Both methods read the logs without
 * change tracking and then resolve school names in a single second query. Logs with no school are
 * labelled as platform calls, and school ids with no matching school become "Unknown school".
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;

namespace RalleTo.Application.AI;

public class AiUsageService : IAiUsageService
{
    /// <summary>
    /// Used as the school name for any log or group whose SchoolId is null.
    /// </summary>
    private const string PlatformLabel = "Renvovex (platform)";
    private readonly IApplicationDbContext _db;

    public AiUsageService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<PagedResult<AiUsageLogDto>> GetLogsAsync(
        AiUsageLogQuery query, CancellationToken cancellationToken = default)
    {
        // Normalises paging input, for example Page 0 becomes 1 and PageSize 500 becomes 100, so
        // the Skip offset is never negative.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        IQueryable<Domain.Entities.AiCompletionLog> baseQuery = _db.AiCompletionLogs.AsNoTracking().AsQueryable();

        // Each filter is applied only when its value is supplied, so a null filter leaves that
        // column unrestricted.
        if (query.SchoolId is { } schoolId)
            baseQuery = baseQuery.Where(l => l.SchoolId == schoolId);

        if (query.SucceededOnly is { } succeeded)
            baseQuery = baseQuery.Where(l => l.Succeeded == succeeded);

        // Counted before Skip/Take so TotalCount covers every filtered row, not just this page.
        var totalCount = await baseQuery.CountAsync(cancellationToken);

        var rows = await baseQuery
            .OrderByDescending(l => l.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        // Only the schools on the current page are looked up, so the name query stays small
        // however many logs exist.
        var schoolIds = rows
            .Where(l => l.SchoolId.HasValue)
            .Select(l => l.SchoolId!.Value)
            .Distinct()
            .ToList();

        var schoolNames = await _db.Schools
            .AsNoTracking()
            .Where(s => schoolIds.Contains(s.Id))
            .ToDictionaryAsync(s => s.Id, s => s.Name, cancellationToken);

        var items = rows.Select(l => new AiUsageLogDto
        {
            Id = l.Id,
            SchoolId = l.SchoolId,
            SchoolName = l.SchoolId is { } sid
                ? schoolNames.GetValueOrDefault(sid, "Unknown school")
                : PlatformLabel,
            Feature = l.Feature,
            UserPrompt = l.UserPrompt,
            Completion = l.Completion,
            Succeeded = l.Succeeded,
            ErrorMessage = l.ErrorMessage,
            RequestedBy = l.RequestedBy,
            CreatedAt = l.CreatedAt,
        }).ToList();

        return new PagedResult<AiUsageLogDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount,
        };
    }

    public async Task<List<AiUsageSchoolSummaryDto>> GetSchoolSummaryAsync(
        CancellationToken cancellationToken = default)
    {
        // Both cut-offs are UTC midnights; if today is the 10th, the seven-day window starts at
        // the 3rd 00:00 and includes today.
        var today = DateTimeOffset.UtcNow.Date;
        var sevenDaysAgo = today.AddDays(-7);

        // Null SchoolId forms its own group, which becomes the platform row; the nullable cast in
        // LastCallAt lets Max run over DateTimeOffset values.
        var grouped = await _db.AiCompletionLogs
            .AsNoTracking()
            .GroupBy(l => l.SchoolId)
            .Select(g => new
            {
                SchoolId = g.Key,
                CallsToday = g.Count(l => l.CreatedAt >= today),
                CallsLast7Days = g.Count(l => l.CreatedAt >= sevenDaysAgo),
                TotalCalls = g.Count(),
                FailedCalls = g.Count(l => !l.Succeeded),
                LastCallAt = g.Max(l => (DateTimeOffset?)l.CreatedAt),
            })
            .ToListAsync(cancellationToken);

        var schoolIds = grouped
            .Where(r => r.SchoolId.HasValue)
            .Select(r => r.SchoolId!.Value)
            .ToList();

        var schoolNames = await _db.Schools
            .AsNoTracking()
            .Where(s => schoolIds.Contains(s.Id))
            .ToDictionaryAsync(s => s.Id, s => s.Name, cancellationToken);

        // Sorting happens in memory after the names are attached, busiest over seven days first,
        // with ties broken by total calls.
        return grouped
            .Select(r => new AiUsageSchoolSummaryDto
            {
                SchoolId = r.SchoolId,
                SchoolName = r.SchoolId is { } sid
                    ? schoolNames.GetValueOrDefault(sid, "Unknown school")
                    : PlatformLabel,
                CallsToday = r.CallsToday,
                CallsLast7Days = r.CallsLast7Days,
                TotalCalls = r.TotalCalls,
                FailedCalls = r.FailedCalls,
                LastCallAt = r.LastCallAt,
            })
            .OrderByDescending(r => r.CallsLast7Days)
            .ThenByDescending(r => r.TotalCalls)
            .ToList();
    }
}
