using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Parents;

public partial class ParentService : IParentService
{
    /// <summary>
    /// Phone numbers are unique across every school - a parent signs into the portal by phone number,
    /// so it can only ever belong to one login identity platform-wide. Gives the most specific guidance
    /// possible: if the phone belongs to a parent already linked at this school, the message names them
    /// so they can be searched for instead. Otherwise, if it belongs to a parent at a different school,
    /// they can't be named but the message still gives actionable guidance.
    /// </summary>
    private async Task<string?> PhoneInUseMessageAsync(Guid excludeParentId, string phone, Guid schoolId, CancellationToken cancellationToken)
    {
        // excludeParentId keeps a record from conflicting with its own current number when it is
        // edited. Only the first matching parent is used for the message.
        var conflict = await _db.Parents.AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id != excludeParentId && p.PhoneNumber == phone, cancellationToken);

        if (conflict == null)
            return null;

        // The link counts only when the linked student belongs to schoolId, so the parent can be
        // named to staff of this school alone.
        var linkedAtThisSchool = await _db.ParentStudents
            .AnyAsync(l => l.ParentId == conflict.Id && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId), cancellationToken);

        if (linkedAtThisSchool)
            return $"This phone number already belongs to \"{conflict.Name}\" at your school - search for them instead of creating a duplicate.";

        // This runs only after the this-school check has failed, so any link found here is to a
        // student at another school.
        var elsewhere = await _db.ParentStudents.AnyAsync(l => l.ParentId == conflict.Id, cancellationToken);

        // With no links at all, the number sits on a parent record that is connected to no student
        // anywhere.
        return elsewhere
            ? "This phone number already belongs to a parent registered at a different school, so it can't be moved onto this record - phone numbers are each parent's unique portal login identity platform-wide. If this is genuinely the same parent, link them to a student here using \"Add Parent\" with this phone number instead of editing this record - that will connect the existing parent to your school automatically."
            : "This phone number is already registered to a parent record that isn't linked to any student right now. Contact support if you believe this should be freed up or merged with this parent.";
    }

    /// <summary>
    /// Page numbers start at 1. A blank or whitespace search applies no search filter.
    /// </summary>
    public async Task<PagedResult<ParentListItemDto>> GetPagedAsync(Guid schoolId, ParentSource? source, int page, int pageSize, string? search, ParentSearchCategory? searchCategory, CancellationToken cancellationToken)
    {
        // Only parents linked to at least one student at this school are listed. Each search
        // branch below repeats the school check, so a student at another school never makes a
        // parent match.
        var baseQuery = _db.Parents.AsNoTracking().Where(p => p.Students.Any(l => l.Student!.SchoolId == schoolId));
        if (source.HasValue)
            baseQuery = baseQuery.Where(p => p.Source == source.Value);

        var hasSearch = !string.IsNullOrWhiteSpace(search);
        // A missing category searches every field.
        var category = searchCategory ?? ParentSearchCategory.Anything;

        var searchFiltered = baseQuery;
        if (hasSearch)
        {
            // Name, phone and email match on substrings, while student number and class name must
            // match exactly. Anything combines all five with OR.
            searchFiltered = category switch
            {
                ParentSearchCategory.Name => searchFiltered.Where(p => p.Students.Any(l => l.Student!.SchoolId == schoolId && (l.Student.LastName.Contains(search!) || l.Student.FirstName.Contains(search!)))),
                ParentSearchCategory.Phone => searchFiltered.Where(p => p.PhoneNumber.Contains(search!)),
                ParentSearchCategory.Email => searchFiltered.Where(p => p.Email != null && p.Email.Contains(search!)),
                ParentSearchCategory.StudentId => searchFiltered.Where(p => p.Students.Any(l => l.Student!.SchoolId == schoolId && l.Student.StudentNumber == search)),
                ParentSearchCategory.Class => searchFiltered.Where(p => p.Students.Any(l => l.Student!.SchoolId == schoolId && l.Student.Classroom!.Name == search)),
                _ => searchFiltered.Where(p => p.Students.Any(l => l.Student!.SchoolId == schoolId && (l.Student.LastName.Contains(search!) || l.Student.FirstName.Contains(search!))) || p.PhoneNumber.Contains(search!) || (p.Email != null && p.Email.Contains(search!)) || p.Students.Any(l => l.Student!.SchoolId == schoolId && l.Student.StudentNumber == search) || p.Students.Any(l => l.Student!.SchoolId == schoolId && l.Student.Classroom!.Name == search)),
            };
        }

        // The total is counted after source and search filtering but before Skip/Take, so it
        // covers every matching parent rather than just this page.
        var total = await searchFiltered.CountAsync(cancellationToken);

        // Ordering by Id after Name keeps page boundaries stable when names tie. Paging is
        // 1-based: page 3 with a page size of 20 skips 40 rows and takes 20. The link figures
        // count only this school's links. For example, 2 active links, a limit of 3 and 5 links in
        // total read "2 of 3 (5 Total)", with a spillover of max(0, 5 - 3) = 2. The limit falls
        // back to Constants.DefaultParentLimit when the parent has no active link here.
        var items = await searchFiltered
            .OrderBy(p => p.Name).ThenBy(p => p.Id)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .Select(p => new
            {
                p.Id,
                p.Name,
                p.PhoneNumber,
                p.Email,
                HomeWorkAddress = p.HomeWorkAddress ?? p.HomeAddress,
                p.Town,
                LinkedStudentsActive = p.Students.Count(l => l.IsActive && l.Student!.SchoolId == schoolId),
                LinkedStudentsLimit = p.Students.Where(l => l.IsActive && l.Student!.SchoolId == schoolId).Select(l => (int?)l.ParentLimit).Max() ?? Constants.DefaultParentLimit,
                LinkedStudentsTotal = p.Students.Count(l => l.Student!.SchoolId == schoolId),
                StudentNames = p.Students.Where(l => l.Student!.SchoolId == schoolId).OrderByDescending(l => l.IsPrimary).Select(l => l.Student!.LastName + " " + l.Student.FirstName).ToList(),
                StudentDetails = p.Students.Where(l => l.Student!.SchoolId == schoolId).OrderByDescending(l => l.IsPrimary).Select(l => l.Student!.LastName + " " + l.Student.FirstName + " (" + (l.Student.Classroom != null ? l.Student.Classroom.Name : "No class") + ")").ToList(),
                SharedSchoolsCount = p.Students.Where(l => l.Student!.SchoolId == schoolId).Select(mine => _db.ParentStudents.Count(other => other.ParentId != p.Id && other.StudentId == mine.StudentId && _db.Parents.Any(op => op.Id == other.ParentId && op.Students.Any(opl => op.Students.Any(ol => ol.StudentId == opl.StudentId && ol.Student!.SchoolId != schoolId))))).Max(),
                p.DataReliabilityScore,
                p.Source,
                EnrolledAt = p.Source == ParentSource.Portal
                    ? (DateTime?)p.CreatedAt
                    : p.Students.Where(l => l.Student!.SchoolId == schoolId).Select(l => (DateTime?)l.AssignedAt).DefaultIfEmpty(null).Min(),
                StaleByDays = p.NextExpectedUpdateAt.HasValue ? (int)(DateTime.UtcNow - p.NextExpectedUpdateAt.Value).TotalDays : 0,
            })
            .Select(r => new ParentListItemDto
            {
                Id = r.Id,
                Name = r.Name,
                PhoneNumber = r.PhoneNumber,
                Email = r.Email,
                HomeWorkAddress = r.HomeWorkAddress,
                Town = r.Town,
                LinkedStudentsCount = r.LinkedStudentsActive + " of " + r.LinkedStudentsLimit + " (" + r.LinkedStudentsTotal + " Total)",
                SpilloverLinkedStudentsCount = Math.Max(0, r.LinkedStudentsTotal - r.LinkedStudentsLimit),
                SharedSchoolsCount = r.SharedSchoolsCount,
                StudentNames = r.StudentNames,
                StudentDetails = r.StudentDetails,
                DataReliabilityScore = r.DataReliabilityScore,
                Source = r.Source,
                EnrolledAt = r.EnrolledAt,
                StaleByDays = r.StaleByDays,
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<ParentListItemDto>
        {
            Items = items,
            Total = total,
            Page = page,
            PageSize = pageSize,
        };
    }
}
