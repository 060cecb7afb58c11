using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalleTo.Application.Parents;

public partial class ParentService : IParentService
{
    public async Task<Result<ParentDto>> GetAsync(
        Guid id,
        Guid schoolId,
        CancellationToken cancellationToken)
    {
        var parent = await _db.Parents
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);

        // A guardian with no link to a learner at this school gets the same "not found" failure as
        // a missing guardian, so one school cannot see another school's guardians by id. Archived
        // learners still count as a link.
        if (parent == null || !await _db.ParentStudents.AnyAsync(
            l => l.ParentId == parent.Id && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId),
            cancellationToken))
        {
            return Result<ParentDto>.Failure("Parent not found.");
        }

        var dto = await MapAsync(parent, schoolId, cancellationToken);
        return Result<ParentDto>.Success(dto);
    }

    private async Task<ParentDto> MapAsync(Parent parent, Guid schoolId, CancellationToken cancellationToken)
    {
        // Only links to learners at this school are returned; links to other schools are dropped,
        // so the list can be empty only if a link is removed between the two queries.
        var students = await _db.ParentStudents
            .Where(l => l.ParentId == parent.Id)
            .Join(
                _db.Students,
                l => l.StudentId,
                s => s.Id,
                (l, s) => new { Link = l, Student = s })
            .Where(x => x.Student.SchoolId == schoolId)
            .Select(x => new ParentLinkedStudentDto
            {
                StudentId = x.Student.Id,
                FirstName = x.Student.FirstName,
                LastName = x.Student.LastName,
                AdmissionNumber = x.Student.AdmissionNumber,
                Relationship = x.Link.Relationship,
                ImageUrl = x.Student.ImageUrl,
                ClassName = x.Student.Enrollments
                    .Where(e => e.AcademicYear.IsCurrent)
                    .Select(e => e.ClassRoom.ClassName)
                    .FirstOrDefault(),
                IsArchived = x.Student.IsArchived
            })
            .ToListAsync(cancellationToken);

        return new ParentDto
        {
            Id = parent.Id,
            Name = parent.Name,
            PhoneNumber = parent.PhoneNumber,
            Email = parent.Email,
            IsActive = parent.IsActive,
            Source = parent.Source,
            Actor = parent.Actor,
            Students = students,
            CreatedAt = parent.CreatedAt
        };
    }
}
