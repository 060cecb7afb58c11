/*
 * Writes one row per SMS with an optional school and billing flag, and reads one school's rows
 * back as a newest-first page or as counts per type and billing flag. Write failures are logged
 * and swallowed, never thrown to the caller. Reads match the given school id, so rows with a null
 * school never appear in them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Notifications;

public class SmsLogService : ISmsLogService
{
    private readonly IApplicationDbContext _db;
    private readonly ILogger<SmsLogService> _logger;

    public SmsLogService(IApplicationDbContext db, ILogger<SmsLogService> logger)
    {
        _db = db;
        _logger = logger;
    }

    public async Task LogAsync(
        Guid? schoolId,
        string recipient,
        string messageType,
        bool isBilledToSchool,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is caught here too, since it surfaces as an exception.
        try
        {
            _db.SmsLogs.Add(new SmsLog
            {
                SchoolId = schoolId,
                Recipient = recipient,
                MessageType = messageType,
                IsBilledToSchool = isBilledToSchool
            });
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SmsLogService.LogAsync failed for school {SchoolId}, type {MessageType}", schoolId, messageType);
        }
    }

    public async Task<PagedResult<SmsLogEntryDto>> GetHistoryAsync(Guid schoolId, SmsLogQuery query, CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is clamped, not rejected: page 0 becomes 1, and page size 0 becomes
        // 1 while 500 becomes 100.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        var logs = _db.SmsLogs.Where(l => l.SchoolId == schoolId);
        // A null filter keeps both billed and unbilled rows.
        if (query.IsBilledToSchool is { } billed)
            logs = logs.Where(l => l.IsBilledToSchool == billed);

        // Counted before paging, so the total covers every match, not just this page.
        var totalCount = await logs.CountAsync(cancellationToken);

        // Page 3 of size 20 skips 40 rows and takes up to 20; a page past the end returns an empty
        // list with the real total.
        var items = await logs
            .OrderByDescending(l => l.SentAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(l => new SmsLogEntryDto
            {
                Recipient = l.Recipient,
                MessageType = l.MessageType,
                IsBilledToSchool = l.IsBilledToSchool,
                SentAt = l.SentAt
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<SmsLogEntryDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    public async Task<List<SmsUsageBreakdownRowDto>> GetUsageBreakdownAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // One message type can yield two rows, one billed and one unbilled, sorted by count with
        // the largest first.
        return await _db.SmsLogs
            .Where(l => l.SchoolId == schoolId)
            .GroupBy(l => new { l.MessageType, l.IsBilledToSchool })
            .Select(g => new SmsUsageBreakdownRowDto
            {
                MessageType = g.Key.MessageType,
                IsBilledToSchool = g.Key.IsBilledToSchool,
                Count = g.Count()
            })
            .OrderByDescending(r => r.Count)
            .ToListAsync(cancellationToken);
    }
}
