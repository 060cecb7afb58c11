/*
 * Manages staff records for a single school through an EF Core context, filtering every read,
 * update and delete by both id and school id. Creation checks the school's plan limit on active
 * staff, can upload a photo first, and then saves the row with a generated employee number. The
 * paged list and the single read also report whether a school user has the same email, compared in
 * lower case. Photo upload failures come back as failed Results rather than exceptions.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.Students;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.StaffMembers;

public class StaffService : IStaffService
{
    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;

    public StaffService(IApplicationDbContext db, IFileProxyService files)
    {
        _db = db;
        _files = files;
    }

    public async Task<Result<StaffDto>> CreateAsync(
        Guid schoolId, CreateStaffRequest request, CancellationToken cancellationToken = default)
    {
        // PlanRef is included so that it is loaded with the school before the effective limits are
        // read from it.
        var school = await _db.Schools.Include(s => s.PlanRef)
            .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null) return Result<StaffDto>.Failure("School not found.");

        var limits = school.GetEffectiveLimits();
        // Only Active staff count toward the limit, and the check uses >=. With MaxStaff 10 and 10
        // active members creation fails, while any number of inactive members never blocks it.
        var activeCount = await _db.Staff.CountAsync(
            s => s.SchoolId == schoolId && s.Status == StaffStatus.Active, cancellationToken);
        if (activeCount >= limits.MaxStaff)
            return Result<StaffDto>.Failure($"Your plan allows up to {limits.MaxStaff} staff. Upgrade your plan to add more.");

        string? imageUrl = null;
        // The photo is uploaded before the row is built. A FileUploadException returns a failed
        // Result with its message and nothing is saved, but other exceptions propagate.
        if (request.Photo is not null)
        {
            try
            {
                imageUrl = await _files.UploadAsync(schoolId,
                    request.Photo.OpenReadStream(), "staff", request.Photo.FileName, request.Photo.ContentType,
                    cancellationToken: cancellationToken);
            }
            catch (FileUploadException ex) { return Result<StaffDto>.Failure(ex.Message); }
        }

        // A null IsTeacher becomes false. A blank HighestQualification becomes null, while a blank
        // Notes is trimmed to an empty string and kept.
        var staff = new Staff
        {
            SchoolId = schoolId,
            EmployeeNumber = await GenerateEmployeeNumberAsync(schoolId, cancellationToken),
            FirstName = request.FirstName.Trim(),
            LastName = request.LastName.Trim(),
            ImageUrl = imageUrl,
            Gender = request.Gender.Trim(),
            Email = request.Email.Trim(),
            PhoneNumber = request.PhoneNumber?.Trim(),
            WhatsAppNumber = request.WhatsAppNumber?.Trim(),
            Address = request.Address.Trim(),
            EmergencyName = request.EmergencyName.Trim(),
            EmergencyNumber = request.EmergencyNumber.Trim(),
            IsTeacher = request.IsTeacher ?? false,
            Notes = request.Notes?.Trim(),
            HighestQualification = string.IsNullOrWhiteSpace(request.HighestQualification) ? null : request.HighestQualification.Trim()
        };

        _db.Staff.Add(staff);
        await _db.SaveChangesAsync(cancellationToken);

        // No school-user lookup is done here, so the returned DTO always reports IsUser as false.
        return Result<StaffDto>.Success(Map(staff, false));
    }

    public async Task<PagedResult<StaffListItemDto>> GetAllAsync(
        Guid schoolId, int page = 1, int pageSize = 20,
        StaffSearchField? searchField = null, string? search = null,
        CancellationToken cancellationToken = default)
    {
        // A page below 1 becomes 1, and pageSize is clamped so that 500 becomes 100 and 0 becomes
        // 1.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.Staff.Where(s => s.SchoolId == schoolId);

        // A filter is applied only when both a field and non-blank text are given. An unrecognised
        // field value falls to the default arm and leaves the query unfiltered.
        if (searchField.HasValue && !string.IsNullOrWhiteSpace(search))
        {
            var pattern = SearchPattern.Contains(search);
            query = searchField switch
            {
                StaffSearchField.FirstName => query.Where(s => EF.Functions.ILike(s.FirstName, pattern, "\\")),
                StaffSearchField.LastName => query.Where(s => EF.Functions.ILike(s.LastName, pattern, "\\")),
                StaffSearchField.Email => query.Where(s => EF.Functions.ILike(s.Email, pattern, "\\")),
                StaffSearchField.EmployeeNumber => query.Where(s => EF.Functions.ILike(s.EmployeeNumber, pattern, "\\")),
                _ => query
            };
        }

        // The count is taken on the filtered query before paging, so TotalCount covers all matches
        // and not just this page.
        var totalCount = await query.CountAsync(cancellationToken);

        // Active members sort first, then the most recently changed, falling back to CreatedAt for
        // rows never updated. For example, page 3 with size 20 skips 40 rows.
        var staff = await query
            .OrderBy(s => s.Status == StaffStatus.Active ? 0 : 1)
            .ThenByDescending(s => s.UpdatedAt ?? s.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        // Only this page's emails are collected, which keeps the user lookup to one query bounded
        // by the page size.
        var staffEmails = staff.Select(s => s.Email.ToLower()).ToHashSet();

        // Both sides are lower-cased so the email match ignores case. The resulting set holds the
        // emails that have a matching school user.
        var userEmails = await _db.SchoolUsers
            .Where(u => u.SchoolId == schoolId && staffEmails.Contains(u.Email.ToLower()))
            .Select(u => u.Email.ToLower())
            .ToHashSetAsync(cancellationToken);

        return new PagedResult<StaffListItemDto>
        {
            Items = staff.Select(s => MapListItem(s, userEmails.Contains(s.Email.ToLower()))).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    public async Task<Result<StaffDto>> GetByIdAsync(
        Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        // The entity is read without tracking because it is only mapped and never modified.
        var staff = await _db.Staff.AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == id && s.SchoolId == schoolId, cancellationToken);

        if (staff is null) return Result<StaffDto>.Failure("Staff member not found.");

        // This is the same lower-case email comparison the list uses to set IsUser.
        var isUser = await _db.SchoolUsers.AnyAsync(
            u => u.SchoolId == schoolId && u.Email.ToLower() == staff.Email.ToLower(), cancellationToken);

        return Result<StaffDto>.Success(Map(staff, isUser));
    }

    public async Task<Result<StaffDto>> UpdateAsync(
        Guid schoolId, Guid id, UpdateStaffRequest request, CancellationToken cancellationToken = default)
    {
        // The entity is tracked so that the field assignments below are written by
        // SaveChangesAsync.
        var staff = await _db.Staff.FirstOrDefaultAsync(s => s.Id == id && s.SchoolId == schoolId, cancellationToken);
        if (staff is null) return Result<StaffDto>.Failure("Staff member not found.");

        // Without a photo the existing ImageUrl is kept. If the upload fails, the method returns
        // before any field is changed or saved.
        if (request.Photo is not null)
        {
            try
            {
                staff.ImageUrl = await _files.UploadAsync(schoolId,
                    request.Photo.OpenReadStream(), "staff", request.Photo.FileName, request.Photo.ContentType,
                    cancellationToken: cancellationToken);
            }
            catch (FileUploadException ex) { return Result<StaffDto>.Failure(ex.Message); }
        }

        staff.FirstName = request.FirstName.Trim();
        staff.LastName = request.LastName.Trim();
        staff.Gender = request.Gender.Trim();
        staff.Email = request.Email.Trim();
        staff.PhoneNumber = request.PhoneNumber?.Trim();
        staff.WhatsAppNumber = request.WhatsAppNumber?.Trim();
        staff.Address = request.Address.Trim();
        staff.EmergencyName = request.EmergencyName.Trim();
        staff.EmergencyNumber = request.EmergencyNumber.Trim();
        staff.IsTeacher = request.IsTeacher ?? false;
        staff.Notes = request.Notes?.Trim();
        staff.HighestQualification = string.IsNullOrWhiteSpace(request.HighestQualification) ? null : request.HighestQualification.Trim();
        // UpdatedAt is set explicitly here, and it is the value the list ordering prefers over
        // CreatedAt.
        staff.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        return Result<StaffDto>.Success(Map(staff, false));
    }

    public async Task<Result> DeleteAsync(
        Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var staff = await _db.Staff.FirstOrDefaultAsync(s => s.Id == id && s.SchoolId == schoolId, cancellationToken);
        if (staff is null) return Result.Failure("Staff member not found.");

        // The row is removed from the context, and the deletion happens when SaveChangesAsync
        // runs.
        _db.Staff.Remove(staff);
        await _db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    public async Task<BulkDeleteResult> BulkDeleteAsync(
        Guid schoolId, List<Guid> ids, CancellationToken cancellationToken = default)
    {
        // Ids that don't exist or belong to another school are skipped without error, so Deleted
        // counts only matched rows and Failed is always empty. An empty id list gives Deleted 0.
        var staff = await _db.Staff
            .Where(s => ids.Contains(s.Id) && s.SchoolId == schoolId)
            .ToListAsync(cancellationToken);

        _db.Staff.RemoveRange(staff);
        await _db.SaveChangesAsync(cancellationToken);

        return new BulkDeleteResult { Deleted = staff.Count, Failed = [] };
    }

    private async Task<string> GenerateEmployeeNumberAsync(Guid schoolId, CancellationToken cancellationToken)
    {
        // Up to ten random candidates are tried, and each one costs a database query.
        const int maxAttempts = 10;

        for (var attempt = 0; attempt < maxAttempts; attempt++)
        {
            // Next's upper bound is exclusive, so values run from 0 to 9999, and D4 pads them, as
            // 42 becomes E0042.
            var candidate = $"E{Random.Shared.Next(0, 10000):D4}";

            var exists = await _db.Staff.AnyAsync(
                s => s.SchoolId == schoolId && s.EmployeeNumber == candidate,
                cancellationToken);

            if (!exists) return candidate;
        }

        // As a fallback, every number in the school is loaded into a set and scanned from E0000
        // for the lowest unused one.
        var allNumbers = (await _db.Staff
            .Where(s => s.SchoolId == schoolId)
            .Select(s => s.EmployeeNumber)
            .ToListAsync(cancellationToken))
            .ToHashSet();

        for (var i = 0; i < 10000; i++)
        {
            var candidate = $"E{i:D4}";
            if (!allNumbers.Contains(candidate)) return candidate;
        }

        // This is reached only when all 10000 numbers are taken. CreateAsync does not catch it, so
        // it propagates rather than becoming a failed Result.
        throw new InvalidOperationException("This school has used all available employee numbers (E0000-E9999).");
    }

    /// <summary>
    /// The list item leaves out the contact and emergency fields, and Status is sent as the enum
    /// name.
    /// </summary>
    private static StaffListItemDto MapListItem(Staff s, bool isUser) => new()
    {
        Id = s.Id,
        EmployeeNumber = s.EmployeeNumber,
        FirstName = s.FirstName,
        LastName = s.LastName,
        ImageUrl = s.ImageUrl,
        Gender = s.Gender,
        Status = s.Status.ToString(),
        IsTeacher = s.IsTeacher,
        IsUser = isUser
    };

    /// <summary>
    /// A null PhoneNumber becomes an empty string, while WhatsAppNumber, Notes and
    /// HighestQualification stay null.
    /// </summary>
    private static StaffDto Map(Staff s, bool isUser) => new()
    {
        Id = s.Id,
        EmployeeNumber = s.EmployeeNumber,
        FirstName = s.FirstName,
        LastName = s.LastName,
        ImageUrl = s.ImageUrl,
        Gender = s.Gender,
        Email = s.Email,
        PhoneNumber = s.PhoneNumber ?? string.Empty,
        WhatsAppNumber = s.WhatsAppNumber,
        Address = s.Address,
        EmergencyName = s.EmergencyName,
        EmergencyNumber = s.EmergencyNumber,
        IsTeacher = s.IsTeacher,
        Status = s.Status.ToString(),
        Notes = s.Notes,
        HighestQualification = s.HighestQualification,
        IsUser = isUser,
        CreatedAt = s.CreatedAt,
        UpdatedAt = s.UpdatedAt
    };
}
