using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Shared.Modules.Parent.Requests;
using RalleTo.Shared.Modules.Parent.Responses;
using RalleTo.Shared.Modules.Student.Responses;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace RalleTo.Application.Parents;

public partial class ParentService : IParentService
{
    public async Task<Result<ParentDto>> UpdateAsync(
        Guid id,
        UpdateParentRequest request,
        Guid schoolId,
        CancellationToken cancellationToken)
    {
        var parent = await _db.Parents
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);

        if (parent is null) return Result<ParentDto>.Failure("Parent not found.");

        // A guardian is visible to a school only through a linked student of that school; a
        // guardian with no links at all is never editable here.
        var belongs = await _db.ParentStudents
            .Where(l => l.ParentId == parent.Id)
            .AnyAsync(l => _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId),
                      cancellationToken);
        // Same message as the null case, so a caller cannot tell an existing guardian of another
        // school from a missing one.
        if (!belongs) return Result<ParentDto>.Failure("Parent not found.");

        parent.FirstName       = request.FirstName.Trim();
        // Optional text fields become null when blank or whitespace, so "  " is stored as null,
        // never as an empty string.
        parent.MiddleName      = string.IsNullOrWhiteSpace(request.MiddleName) ? null : request.MiddleName.Trim();
        parent.Surname         = request.Surname.Trim();
        parent.Gender          = NormalizeGender(request.Gender);
        parent.DateOfBirth     = request.DateOfBirth;
        parent.Phone           = request.Phone.Trim();
        parent.SecondaryPhone  = string.IsNullOrWhiteSpace(request.SecondaryPhone) ? null : request.SecondaryPhone.Trim();
        // Lowercased so the same address in different casing is stored identically.
        parent.Email           = string.IsNullOrWhiteSpace(request.Email) ? null : request.Email.Trim().ToLowerInvariant();
        // Verification is forced off whenever no email remains, even if requested; with an email
        // and the flag omitted it defaults to on.
        parent.VerifyEmailAddress = !string.IsNullOrWhiteSpace(parent.Email) && (request.VerifyEmailAddress ?? true);
        parent.PreferredChannel   = NormalizeChannel(request.PreferredChannel);
        parent.Relationship       = request.Relationship;
        parent.RelationshipOther  = string.IsNullOrWhiteSpace(request.RelationshipOther) ? null : request.RelationshipOther.Trim();
        parent.GuardianId         = string.IsNullOrWhiteSpace(request.GuardianId) ? null : request.GuardianId.Trim();
        parent.Occupation         = string.IsNullOrWhiteSpace(request.Occupation) ? null : request.Occupation.Trim();
        parent.Employer           = string.IsNullOrWhiteSpace(request.Employer) ? null : request.Employer.Trim();
        parent.WorkPhone          = string.IsNullOrWhiteSpace(request.WorkPhone) ? null : request.WorkPhone.Trim();
        parent.Region             = string.IsNullOrWhiteSpace(request.Region) ? null : request.Region.Trim();
        parent.City               = string.IsNullOrWhiteSpace(request.City) ? null : request.City.Trim();
        parent.Suburb             = string.IsNullOrWhiteSpace(request.Suburb) ? null : request.Suburb.Trim();
        parent.StreetName         = string.IsNullOrWhiteSpace(request.StreetName) ? null : request.StreetName.Trim();
        // An omitted IsActive keeps the stored state, so an edit never toggles activity by
        // accident.
        parent.IsActive           = request.IsActive ?? parent.IsActive;

        await _db.SaveChangesAsync(cancellationToken);

        // Bumped only after SaveChangesAsync succeeds, so portal sessions refresh against saved
        // data; a failed save throws before any refresh.
        await _epochs.BumpUserAsync("renvovex.portal", parent.Id);

        return Result<ParentDto>.Success(await MapAsync(parent, schoolId, cancellationToken));
    }

    public async Task<Result<ParentDto>> SetActiveAsync(Guid id, Guid schoolId, bool isActive, CancellationToken cancellationToken)
    {
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
        // Short-circuits on a missing guardian, so the link query runs only for an existing
        // record.
        var belongs = parent is not null && await _db.ParentStudents
            .Where(l => l.ParentId == parent.Id)
            .AnyAsync(l => _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId), cancellationToken);
        if (parent is null || !belongs) return Result<ParentDto>.Failure("Parent not found.");

        parent.IsActive = isActive;
        await _db.SaveChangesAsync(cancellationToken);
        await _epochs.BumpUserAsync("renvovex.portal", parent.Id);

        return Result<ParentDto>.Success(await MapAsync(parent, schoolId, cancellationToken));
    }
}
