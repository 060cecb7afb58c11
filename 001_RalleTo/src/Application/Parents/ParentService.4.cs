using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Parents;

public partial class ParentService : IParentService
{
    /// <summary>
    /// Returns one page of parents linked to at least one student of the given school, ordered by
    /// name, with the total count of all matches so callers can compute page links.
    /// </summary>
    public async Task<PagedResult<ParentListItemDto>> GetPagedAsync(
        Guid schoolId,
        int page,
        int pageSize,
        string? search,
        ParentSearchCategory? searchCategory,
        ParentSource? source,
        CancellationToken cancellationToken)
    {
        page = Math.Max(1, page);
        // Out-of-range input is corrected, not rejected: page 0 becomes 1 and pageSize 500 becomes
        // 100, so Skip never goes negative.
        pageSize = Math.Clamp(pageSize, 1, 100);

        // A parent linked to students in several schools appears once here, since the filter is an
        // existence test rather than a join.
        IQueryable<Parent> query = _db.Parents.Where(p =>
            _db.ParentStudents.Any(l =>
                l.ParentId == p.Id &&
                _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId)));

        if (source.HasValue)
            query = query.Where(p => (int)p.Source == (int)source.Value);

        if (!string.IsNullOrWhiteSpace(search))
        {
            var pattern = SearchPattern.Contains(search);
            // Phone search uses its own normalized term, so the same input can match differently
            // than in the other categories.
            var phonePattern = SearchPattern.Contains(NormalizePhoneSearchTerm(search));
            // A null category searches by name.
            query = searchCategory.GetValueOrDefault() switch
            {
                ParentSearchCategory.Email => query.Where(p => p.Email != null && EF.Functions.ILike(p.Email, pattern, "\\")),
                ParentSearchCategory.Phone => query.Where(p => EF.Functions.ILike(p.PhoneNumber, phonePattern, "\\")),
                ParentSearchCategory.AdmissionNumber => query.Where(p =>
                    _db.ParentStudents.Any(l =>
                        l.ParentId == p.Id &&
                        _db.Students.Any(s =>
                            s.Id == l.StudentId &&
                            s.SchoolId == schoolId &&
                            EF.Functions.ILike(s.AdmissionNumber, pattern, "\\")))),
                _ => query.Where(p => EF.Functions.ILike(p.Name, pattern, "\\")),
            };
        }

        // Counted before paging so TotalCount covers every match, not just this page.
        var totalCount = await query.CountAsync(cancellationToken);
        var paged = query.OrderBy(p => p.Name).Skip((page - 1) * pageSize).Take(pageSize);
        var items = await paged.Select(p => new ParentListItemDto
        {
            Id = p.Id,
            Name = p.Name,
            PhoneNumber = p.PhoneNumber,
            Email = p.Email,
            IsActive = p.IsActive,
            Source = p.Source,
            Actor = p.Actor,
            StudentCount = _db.ParentStudents.Count(l =>
                l.ParentId == p.Id &&
                _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId)),
            CreatedAt = p.CreatedAt
        }).ToListAsync(cancellationToken);

        return new PagedResult<ParentListItemDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }
}
