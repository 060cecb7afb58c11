using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using System.Linq.Expressions;

namespace RalleTo.Application.Announcements;

public partial class AnnouncementService : IAnnouncementService
{
    public async Task<List<ParentAnnouncementDto>> GetMyAnnouncementsAsync(
        Guid parentId,
        Guid schoolId,
        Guid studentId,
        CancellationToken cancellationToken = default)
    {
        var query = await VisibleAnnouncementsQueryAsync(schoolId, studentId, cancellationToken);
        if (query is null)
            return [];

        // IsRead is worked out per parent inside the query, so one parent's reads never mark an
        // announcement read for another parent.
        return await query.AsNoTracking()
            .OrderByDescending(a => a.CreatedAt)
            .Select(a => new ParentAnnouncementDto
            {
                Id = a.Id,
                Title = a.Title,
                Body = a.Body,
                CreatedAt = a.CreatedAt,
                IsRead = _db.AnnouncementReads.Any(r => r.ParentId == parentId && r.AnnouncementId == a.Id),
                Category = a.Category,
                DueDate = a.DueDate,
                SubjectName = a.Subject != null ? a.Subject.SubjectName : null
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<PagedResult<ParentAnnouncementDto>> GetMyAnnouncementsPagedAsync(
        Guid parentId,
        Guid schoolId,
        Guid studentId,
        int page,
        int pageSize,
        AnnouncementCategory? category,
        CancellationToken cancellationToken = default)
    {
        // Page numbers are 1-based; anything below 1 becomes page 1, so the Skip offset below is
        // never negative.
        page = Math.Max(1, page);
        // The page size is held between 1 and 100, so a caller cannot ask for an unbounded page or
        // an empty one.
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = await VisibleAnnouncementsQueryAsync(schoolId, studentId, cancellationToken);
        // A null query means nothing is visible to this student; the clamped page and size are
        // still echoed back with a zero total.
        if (query is null)
        {
            return new PagedResult<ParentAnnouncementDto>
            {
                Items = Array.Empty<ParentAnnouncementDto>(),
                Page = page,
                PageSize = pageSize,
                TotalCount = 0
            };
        }

        if (category.HasValue)
            query = query.Where(a => a.Category == category);

        query = query.AsNoTracking();

        // The count is taken after the category filter but before Skip and Take, so it covers
        // every matching announcement, not just this page.
        var totalCount = await query.CountAsync(cancellationToken);

        var items = await query
            .OrderByDescending(a => a.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(a => new ParentAnnouncementDto
            {
                Id = a.Id,
                Title = a.Title,
                Body = a.Body,
                CreatedAt = a.CreatedAt,
                IsRead = _db.AnnouncementReads.Any(r => r.ParentId == parentId && r.AnnouncementId == a.Id),
                Category = a.Category,
                DueDate = a.DueDate,
                SubjectName = a.Subject != null ? a.Subject.SubjectName : null
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<ParentAnnouncementDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }
}
