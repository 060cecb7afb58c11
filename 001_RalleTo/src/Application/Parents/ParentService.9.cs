using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Parents;

public partial class ParentService : IParentService
{
    public async Task<Result<ParentDto>> UpdateAsync(
        Guid id,
        Guid schoolId,
        UpdateParentRequest request,
        CancellationToken cancellationToken = default)
    {
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
        // A parent with no link to a student at this school gets the same "not found" result as a
        // missing parent, so parents at other schools stay out of reach.
        if (parent is null || !await _db.ParentStudents.AnyAsync(
            l => l.ParentId == parent.Id && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId),
            cancellationToken))
        {
            return Result<ParentDto>.Failure("Parent not found.");
        }

        var phone = request.PhoneNumber.Trim();
        var name = request.Name.Trim();
        // A blank email is stored as null, which clears it, and the uniqueness check below is
        // skipped.
        var email = string.IsNullOrWhiteSpace(request.Email) ? null : request.Email.Trim();

        if (string.IsNullOrWhiteSpace(phone))
        {
            return Result<ParentDto>.Failure("Phone number is required.");
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            return Result<ParentDto>.Failure("Name is required.");
        }

        if (phone != parent.PhoneNumber)
        {
            var conflict = await DescribePhoneConflictAsync(schoolId, parent.Id, phone, cancellationToken);
            if (conflict is not null)
            {
                return Result<ParentDto>.Failure(conflict);
            }

            // Changing the phone number always needs a valid verification code.
            if (string.IsNullOrWhiteSpace(request.Code))
            {
                return Result<ParentDto>.Failure(
                    "Changing a parent's phone number needs their confirmation. Request a verification code first, then enter the code sent to the new number.");
            }

            // Only the newest code request counts. An older, still unexpired code fails once a
            // newer one exists.
            var otp = await _db.ParentOtpRequests
                .Where(o => o.ParentId == parent.Id)
                .OrderByDescending(o => o.CreatedAt)
                .FirstOrDefaultAsync(cancellationToken);

            if (otp is null || otp.ExpiresAt < DateTimeOffset.UtcNow ||
                otp.CodeHash != SecureCodeGenerator.Hash(request.Code))
            {
                return Result<ParentDto>.Failure("Invalid or expired verification code.");
            }

            // Removing the request makes the code single-use. The removal is saved together with
            // the update in the one SaveChanges call.
            _db.ParentOtpRequests.Remove(otp);
        }

        // Email is unique across the whole platform, excluding this parent's own record.
        if (email is not null && email != parent.Email && await _db.Parents.AnyAsync(
            p => p.Id != parent.Id && p.Email == email,
            cancellationToken))
        {
            return Result<ParentDto>.Failure(
                "A parent with this email already exists. Phone/email are unique across the whole platform, not just your school - this parent may be registered elsewhere or not linked to any student here.");
        }

        // An empty list is rejected because reconciliation would otherwise remove every link this
        // parent has at this school.
        if (request.Students.Count == 0)
        {
            return Result<ParentDto>.Failure("A parent must stay linked to at least one student at your school. Remove the parent's remaining student only by deleting the link explicitly.");
        }

        var studentIds = request.Students.Select(s => s.StudentId).Distinct().ToList();
        var validStudentCount = await _db.Students.Where(s => s.SchoolId == schoolId && studentIds.Contains(s.Id)).ToListAsync(cancellationToken);
        // The count is compared against distinct ids. A single id that is missing or belongs to
        // another school fails the whole request.
        if (validStudentCount.Count != studentIds.Count)
        {
            return Result<ParentDto>.Failure("One or more students were not found.");
        }

        // Nothing reaches the database before SaveChanges, so every earlier failure leaves the
        // parent unchanged.
        parent.Name = name;
        parent.PhoneNumber = phone;
        parent.Email = email;

        // Reconcile the links at this school: drop those not requested, update relationships
        // of the kept ones and add the new ones.
        var existingLinks = await _db.ParentStudents
            .Where(l => l.ParentId == parent.Id)
            .Join(_db.Students, l => l.StudentId, s => s.Id, (l, s) => new { Link = l, Student = s })
            .Where(x => x.Student.SchoolId == schoolId)
            .Select(x => x.Link)
            .ToListAsync(cancellationToken);
        var requestedById = request.Students.ToDictionary(s => s.StudentId, s => s.Relationship);
        // Only links at this school were loaded, so links to students at other schools are left
        // untouched.
        foreach (var link in existingLinks)
        {
            if (!requestedById.TryGetValue(link.StudentId, out var relationship))
            {
                _db.ParentStudents.Remove(link);
            }
            else
            {
                link.Relationship = relationship;
            }
        }

        // This set is built from the links loaded before the removals, so kept links are updated
        // in place and never added twice.
        var existingStudentIds = existingLinks.Select(l => l.StudentId).ToHashSet();
        foreach (var toAdd in request.Students.Where(s => !existingStudentIds.Contains(s.StudentId)))
        {
            _db.ParentStudents.Add(new ParentStudent { ParentId = parent.Id, StudentId = toAdd.StudentId, Relationship = toAdd.Relationship });
        }

        await _db.SaveChangesAsync(cancellationToken);
        return Result<ParentDto>.Success(await MapAsync(parent, schoolId, cancellationToken));
    }
}
