using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Parents;

public partial class ParentService : IParentService
{
    /// <summary>
    /// Returns a failure result, not an exception, for every validation problem; nothing is saved
    /// before line 100.
    /// </summary>
    public async Task<Result<ParentDto>> CreateAsync(Guid schoolId, CreateParentRequest request, string actorName, CancellationToken cancellationToken)
    {
        var phone = request.PhoneNumber.Trim();
        var name = request.Name.Trim();
        var email = string.IsNullOrWhiteSpace(request.Email) ? null : request.Email.Trim();
        var relationship = string.IsNullOrWhiteSpace(request.Relationship) ? null : request.Relationship.Trim();

        if (string.IsNullOrWhiteSpace(phone))
            return Result<ParentDto>.Failure("Phone number is required.");
        if (string.IsNullOrWhiteSpace(name))
            return Result<ParentDto>.Failure("Name is required.");
        if (request.StudentIds.Count == 0)
            return Result<ParentDto>.Failure("At least one student must be linked.");
        if (request.EnablePasswordLogin && email is null)
            return Result<ParentDto>.Failure("Email is required to enable password login.");

        var students = await _db.Students.Where(s => s.SchoolId == schoolId && request.StudentIds.Contains(s.Id)).ToListAsync(cancellationToken);
        // Comparing with the distinct count lets duplicate ids in the request pass; a shorter list
        // means an id is missing or belongs to another school.
        if (students.Count != request.StudentIds.Distinct().Count())
            return Result<ParentDto>.Failure("One or more students were not found.");

        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.PhoneNumber == phone, cancellationToken);
        string? generatedPassword = null;

        if (parent is null)
        {
            if (email is not null && await _db.Parents.AnyAsync(p => p.Email == email, cancellationToken))
                return Result<ParentDto>.Failure("A parent with this email already exists.");

            parent = new Parent
            {
                Name = name,
                PhoneNumber = phone,
                Email = email,
                Source = ParentSource.Admin,
                Actor = actorName,
            };

            // An existing parent reached by phone never gets a password here, even when password
            // login is requested.
            if (request.EnablePasswordLogin)
            {
                generatedPassword = SecureCodeGenerator.GeneratePassword(10);
                // The plain password lives only in memory until the email is sent; the stored
                // value is the hash.
                parent.PasswordHash = _passwordHasher.HashPassword(parent, generatedPassword);
                parent.IsPasswordEnabled = true;
            }

            _db.Parents.Add(parent);
        }
        else
        {
            // A parent already linked to any pupil of this school skips the code check, so adding
            // siblings here needs no new confirmation.
            var alreadyLinked = await _db.ParentStudents
                .AnyAsync(l => l.ParentId == parent.Id && _db.Students.Any(s => s.Id == l.StudentId && s.SchoolId == schoolId), cancellationToken);

            if (!alreadyLinked)
            {
                if (string.IsNullOrWhiteSpace(request.Code))
                    return Result<ParentDto>.Failure(
                        "This phone number already belongs to a parent registered elsewhere. Request a verification code first so they can confirm linking a student here.");

                // Only the newest code for this parent is checked, so an older, still-unexpired
                // code is rejected once a newer one exists.
                var otpRequest = await _db.ParentOtpRequests
                    .Where(o => o.ParentId == parent.Id)
                    .OrderByDescending(o => o.CreatedAt)
                    .FirstOrDefaultAsync(cancellationToken);

                if (otpRequest is null || otpRequest.ExpiresAt < DateTimeOffset.UtcNow || otpRequest.CodeHash != SecureCodeGenerator.Hash(request.Code))
                    return Result<ParentDto>.Failure("Invalid or expired verification code.");

                // Removing the used code, saved with the links below, makes it single-use.
                _db.ParentOtpRequests.Remove(otpRequest);
            }

            parent.Name = name;
            if (email is not null)
                parent.Email = email;
        }

        // Links the parent already has are skipped, so repeating the request adds no duplicate
        // rows and keeps existing relationships.
        var linkedStudentIds = await _db.ParentStudents
            .Where(l => l.ParentId == parent.Id)
            .Select(l => l.StudentId)
            .ToListAsync(cancellationToken);

        foreach (var student in students)
        {
            if (!linkedStudentIds.Contains(student.Id))
                _db.ParentStudents.Add(new ParentStudent { ParentId = parent.Id, StudentId = student.Id, Relationship = relationship });
        }

        // Saving before emailing means the password email only goes out once the parent and links
        // are stored.
        await _db.SaveChangesAsync(cancellationToken);

        if (generatedPassword is not null && email is not null)
        {
            var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
            // With no school row the account is still created but no email is sent.
            if (school is not null)
            {
                var parentOrigin = await SchoolUrlBuilder.BuildParentPortalOriginAsync(school, _config, _appInfo, cancellationToken);
                var loginUrl = $"{parentOrigin}/auth/login";
                var emailHtml = SchoolEmails.ParentPasswordLoginHtml(name, school.Name, email, generatedPassword, loginUrl);
                await _email.SendAsync(email, name, $"Your {school.Name} parent portal login", emailHtml, cancellationToken);
            }
        }

        return Result<ParentDto>.Success(await MapAsync(parent, schoolId, cancellationToken));
    }
}
