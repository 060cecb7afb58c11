using System.Linq;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Parents;

public partial class ParentService : IParentService
{
    // Changing a parent's phone number needs a fresh OTP sent to the new number first.
    public async Task<Result<ParentLinkOtpResultDto>> SendPhoneChangeOtpAsync(
        Guid parentId,
        string newPhoneNumber,
        Guid schoolId,
        CancellationToken cancellationToken)
    {
        var phone = newPhoneNumber.Trim();
        if (string.IsNullOrWhiteSpace(phone))
        {
            return Result<ParentLinkOtpResultDto>.Failure("Phone number is required.");
        }

        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == parentId, cancellationToken);
        // A parent counts as belonging to the school only through a linked student there, so a
        // parent with no children never matches.
        var belongsToSchool = parent != null &&
            await _db.ParentStudents.AnyAsync(
                l => l.ParentId == parent.Id && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId),
                cancellationToken);
        // Missing and other-school parents get the same message, so the reply does not reveal
        // whether the ID exists elsewhere.
        if (parent == null || !belongsToSchool)
        {
            return Result<ParentLinkOtpResultDto>.Failure("Parent not found.");
        }

        // Compared after trimming only. An unchanged number succeeds without sending a code, and
        // RequiresConfirmation is false.
        if (phone == parent.PhoneNumber)
        {
            return Result<ParentLinkOtpResultDto>.Success(new ParentLinkOtpResultDto { RequiresConfirmation = false });
        }
        // A null result means no conflict. Otherwise the string is returned as the failure
        // message.
        var phoneConflict = await DescribePhoneConflictAsync(schoolId, parent.Id, phone, cancellationToken);
        if (phoneConflict != null)
        {
            return Result<ParentLinkOtpResultDto>.Failure(phoneConflict);
        }

        var expiresAt = DateTimeOffset.UtcNow.Add(LinkOtpLifetime);
        // Removes any earlier OTP for this parent first, so only the newest code can ever match
        // and a parent has at most one pending request.
        await _db.ParentOtpRequests
            .Where(o => o.ParentId == parent.Id)
            .ExecuteDeleteAsync(cancellationToken);

        var code = SecureCodeGenerator.GenerateNumericCode(6);
        // Only the hash is stored; the plain code exists only in memory and in the queued SMS
        // text.
        _db.ParentOtpRequests.Add(new ParentOtpRequest
        {
            ParentId = parent.Id,
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = expiresAt
        });
        await _db.SaveChangesAsync(cancellationToken);

        // In development every code goes to the fixed test number, never to the typed number.
        var recipient = _environment.IsDevelopment()
            ? DevelopmentTestPhoneNumber
            : TestAccountRedirect.ResolvePhone(_config, schoolId, phone);
        // Hangfire runs the send after the OTP row is committed. CancellationToken.None is passed
        // because the request's token means nothing once the job runs later.
        _backgroundJobs.Enqueue<IPlatformSmsService>(sms => sms.SendAsync(
            schoolId,
            new List<string> { recipient },
            $"A school on Renvovex wants to use this number for {parent.Name}'s parent account. " +
            $"If this is you, share this code with them: {code}. It expires in 5 minutes. " +
            "If you don't recognise this, ignore it.",
            "Parent Phone Change OTP",
            CancellationToken.None));

        return Result<ParentLinkOtpResultDto>.Success(new ParentLinkOtpResultDto
        {
            RequiresConfirmation = true,
            ExpiresAt = expiresAt
        });
    }

    public async Task<Result<ParentDto?>> ToggleActiveAsync(
        Guid id,
        bool isActive,
        Guid schoolId,
        CancellationToken cancellationToken)
    {
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
        // Same school check as the OTP path: the parent must have at least one child at this
        // school.
        if (parent == null) return null;

        var belongsToSchool = await _db.ParentStudents
            .AnyAsync(l => l.ParentId == id
                && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId),
                cancellationToken);
        if (!belongsToSchool) return null;

        parent.IsActive = isActive;
        await _db.SaveChangesAsync(cancellationToken);

        List<StudentSummaryDto> children = await _db.ParentStudents
            .AsNoTracking()
            .Where(l => l.ParentId == id)
            .OrderBy(l => l.Student.Surname).ThenBy(l => l.Student.OtherNames)
            .Select(l => new StudentSummaryDto
            {
                Id = l.Student.Id,
                Name = (l.Student.Surname + " " + l.Student.OtherNames).Trim(),
                AdmissionNumber = l.Student.AdmissionNumber
            })
            .ToListAsync(cancellationToken);

        return Result<ParentDto?>.Success(new ParentDto
        {
            Id = parent.Id,
            Name = parent.Name,
            PhoneNumber = parent.PhoneNumber,
            Gender = parent.Gender,
            IsActive = parent.IsActive,
            Children = children
        });
    }
}
