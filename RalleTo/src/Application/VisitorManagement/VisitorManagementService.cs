/*
 * Manages a school's authorized pickup persons and its visitor log of pickup and general-visitor
 * check-ins and check-outs, with every query scoped by school id. Write methods follow one order:
 * an optional photo upload through the file proxy, then the entity change and SaveChangesAsync,
 * then an activity-log entry, then mapping to a DTO. A FileUploadException becomes a failed Result
 * before anything is saved. Checking out a pickup entry also pushes a notification to the
 * student's parents and deactivates tokens the sender reports as invalid. The parent-portal
 * methods reuse the staff methods with the actor "Parent" or return narrower, active-only or
 * pickup-only views.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Push;

namespace RalleTo.Application.VisitorManagement;

public class VisitorManagementService : IVisitorManagementService
{
    /// <summary>
    /// Database context shared by every method; tracked entities loaded here are changed in place
    /// and persisted by SaveChangesAsync.
    /// </summary>
    private readonly IApplicationDbContext _db;
    private readonly IActivityLogger _activityLogger;
    /// <summary>
    /// Uploads photos and returns the stored URL that is kept on pickup persons and log entries.
    /// </summary>
    private readonly IFileProxyService _files;
    /// <summary>
    /// Looks up the active push tokens of a student's parents and deactivates tokens after a send
    /// rejects them.
    /// </summary>
    private readonly IPushDeviceService _pushDevices;
    private readonly IPushSender _pushSender;

    public VisitorManagementService(
        IApplicationDbContext db,
        IActivityLogger activityLogger,
        IFileProxyService files,
        IPushDeviceService pushDevices,
        IPushSender pushSender)
    {
        _db = db;
        _activityLogger = activityLogger;
        _files = files;
        _pushDevices = pushDevices;
        _pushSender = pushSender;
    }

    // ------------------------------------------------------------------
    // Authorized pickup persons
    // ------------------------------------------------------------------

    public async Task<Result<List<AuthorizedPickupPersonDto>>> GetPickupPersonsAsync(
        Guid schoolId,
        Guid studentId,
        CancellationToken cancellationToken = default)
    {
        // The student must belong to this school, so a valid student id from another school gets
        // the same "Student not found." failure as an unknown id.
        var studentExists = await _db.Students
            .AnyAsync(s => s.Id == studentId && s.SchoolId == schoolId, cancellationToken);
        if (!studentExists)
        {
            return Result<List<AuthorizedPickupPersonDto>>.Failure("Student not found.");
        }

        // Inactive persons are kept rather than deleted, so they are listed too: ordering by
        // IsActive descending puts active ones first, then each group is sorted by name.
        var persons = await _db.AuthorizedPickupPersons
            .AsNoTracking()
            .Where(p => p.SchoolId == schoolId && p.StudentId == studentId)
            .OrderByDescending(p => p.IsActive)
            .ThenBy(p => p.Name)
            .ToListAsync(cancellationToken);

        return Result<List<AuthorizedPickupPersonDto>>.Success(persons.Select(Map).ToList());
    }

    public async Task<Result<AuthorizedPickupPersonDto>> CreatePickupPersonAsync(
        Guid schoolId,
        Guid studentId,
        CreatePickupPersonRequest request,
        string actor,
        CancellationToken cancellationToken = default)
    {
        // The student check comes before the upload, so an unknown student never causes a file to
        // be stored.
        var studentExists = await _db.Students
            .AnyAsync(s => s.Id == studentId && s.SchoolId == schoolId, cancellationToken);
        if (!studentExists)
        {
            return Result<AuthorizedPickupPersonDto>.Failure("Student not found.");
        }

        string? photoUrl = null;
        if (request.Photo is not null)
        {
            try
            {
                // Pickup-person photos are stored under the "pickup-person" category, unlike
                // check-in photos, which use "visitor-log".
                photoUrl = await _files.UploadAsync(
                    schoolId,
                    request.Photo.OpenReadStream(),
                    "pickup-person",
                    request.Photo.FileName,
                    request.Photo.ContentType,
                    cancellationToken: cancellationToken);
            }
            catch (FileUploadException ex)
            {
                // Returning here means no row is saved and no activity is logged; the upload error
                // message is passed to the caller unchanged.
                return Result<AuthorizedPickupPersonDto>.Failure(ex.Message);
            }
        }

        // Name, relationship and phone are trimmed but not checked for null or empty here, so a
        // null field would throw rather than yield a failed Result.
        var person = new AuthorizedPickupPerson
        {
            SchoolId = schoolId,
            StudentId = studentId,
            Name = request.Name.Trim(),
            Relationship = request.Relationship.Trim(),
            PhoneNumber = request.PhoneNumber.Trim(),
            PhotoUrl = photoUrl,
        };
        _db.AuthorizedPickupPersons.Add(person);
        // Saving before logging means a failed save throws and no "added" activity is recorded;
        // the logged name is the trimmed one.
        await _db.SaveChangesAsync(cancellationToken);

        await _activityLogger.LogAsync(
            schoolId,
            actor,
            "pickup_person.added",
            $"added {person.Name} as an authorized pickup person",
            cancellationToken: cancellationToken);

        return Result<AuthorizedPickupPersonDto>.Success(Map(person));
    }

    public async Task<Result<AuthorizedPickupPersonDto>> UpdatePickupPersonAsync(
        Guid schoolId,
        Guid studentId,
        Guid personId,
        UpdatePickupPersonRequest request,
        string actor,
        CancellationToken cancellationToken = default)
    {
        // The lookup matches person, school and student together, so a person id that belongs to
        // another student or school reports "Pickup person not found."
        var person = await _db.AuthorizedPickupPersons.FirstOrDefaultAsync(
            p => p.Id == personId && p.SchoolId == schoolId && p.StudentId == studentId,
            cancellationToken);
        if (person is null)
        {
            return Result<AuthorizedPickupPersonDto>.Failure("Pickup person not found.");
        }

        // A new photo replaces the stored URL; when no photo is sent the existing PhotoUrl is kept
        // as it is.
        if (request.Photo is not null)
        {
            try
            {
                person.PhotoUrl = await _files.UploadAsync(
                    schoolId,
                    request.Photo.OpenReadStream(),
                    "pickup-person",
                    request.Photo.FileName,
                    request.Photo.ContentType,
                    cancellationToken: cancellationToken);
            }
            catch (FileUploadException ex)
            {
                return Result<AuthorizedPickupPersonDto>.Failure(ex.Message);
            }
        }

        person.Name = request.Name.Trim();
        person.Relationship = request.Relationship.Trim();
        person.PhoneNumber = request.PhoneNumber.Trim();
        // Unlike deactivation, this can set IsActive back to true, which makes the person count
        // again for pickup matching at check-in.
        person.IsActive = request.IsActive;
        person.UpdatedAt = DateTimeOffset.UtcNow;
        // The person is a tracked entity, so this save writes the changed fields without calling
        // Update.
        await _db.SaveChangesAsync(cancellationToken);

        return Result<AuthorizedPickupPersonDto>.Success(Map(person));
    }

    public async Task<Result> DeactivatePickupPersonAsync(
        Guid schoolId,
        Guid studentId,
        Guid personId,
        string actor,
        CancellationToken cancellationToken = default)
    {
        var person = await _db.AuthorizedPickupPersons.FirstOrDefaultAsync(
            p => p.Id == personId && p.SchoolId == schoolId && p.StudentId == studentId,
            cancellationToken);
        if (person is null)
        {
            return Result.Failure("Pickup person not found.");
        }

        // Deactivation is a soft delete: the row stays, so history and log entries that point to
        // it keep their link.
        person.IsActive = false;
        person.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        await _activityLogger.LogAsync(
            schoolId,
            actor,
            "pickup_person.deactivated",
            $"removed {person.Name} from the authorized pickup list",
            cancellationToken: cancellationToken);

        return Result.Success();
    }

    // ------------------------------------------------------------------
    // Check-in / check-out
    // ------------------------------------------------------------------

    public async Task<Result<VisitorLogEntryDto>> CheckInPickupAsync(
        Guid schoolId,
        CheckInPickupRequest request,
        string actor,
        CancellationToken cancellationToken = default)
    {
        // The whole student is loaded, not just checked for existence, because its first and last
        // name go into the activity-log message.
        var student = await _db.Students
            .FirstOrDefaultAsync(s => s.Id == request.StudentId && s.SchoolId == schoolId, cancellationToken);
        if (student is null)
        {
            return Result<VisitorLogEntryDto>.Failure("Student not found.");
        }

        // A request pin only counts when it maps to an active pickup person for this
        // student — otherwise the entry is logged as "unmatched" for review.
        Guid? authorizedPersonId = null;
        // If the id is missing, unknown, inactive or belongs to another student,
        // authorizedPersonId stays null and the entry is saved without a link rather than
        // rejected.
        if (request.AuthorizedPickupPersonId is { } personId
            && await _db.AuthorizedPickupPersons.AnyAsync(
                p => p.Id == personId && p.SchoolId == schoolId && p.StudentId == request.StudentId && p.IsActive,
                cancellationToken))
        {
            authorizedPersonId = personId;
        }

        string? photoUrl = null;
        if (request.Photo is not null)
        {
            try
            {
                photoUrl = await _files.UploadAsync(
                    schoolId,
                    request.Photo.OpenReadStream(),
                    "visitor-log",
                    request.Photo.FileName,
                    request.Photo.ContentType,
                    cancellationToken: cancellationToken);
            }
            catch (FileUploadException ex)
            {
                return Result<VisitorLogEntryDto>.Failure(ex.Message);
            }
        }

        // CheckedInAt is not set here, and only the fields assigned below are set on the new
        // entry.
        var entry = new VisitorLogEntry
        {
            SchoolId = schoolId,
            EntryType = VisitorEntryType.PickupDropOff,
            VisitorName = request.VisitorName.Trim(),
            VisitorPhone = string.IsNullOrWhiteSpace(request.VisitorPhone) ? null : request.VisitorPhone.Trim(),
            PhotoUrl = photoUrl,
            CheckedInBy = actor,
            StudentId = request.StudentId,
            AuthorizedPickupPersonId = authorizedPersonId,
        };
        _db.VisitorLogEntries.Add(entry);
        await _db.SaveChangesAsync(cancellationToken);

        await _activityLogger.LogAsync(
            schoolId,
            actor,
            "visitor.checked_in",
            $"checked in {entry.VisitorName} for {student.FirstName} {student.LastName}",
            cancellationToken: cancellationToken);

        // MapAsync looks up the student and pickup-person names with separate queries, because the
        // new entry has no loaded navigation properties.
        return Result<VisitorLogEntryDto>.Success(await MapAsync(entry, cancellationToken));
    }

    /// <summary>
    /// General visitors have no student and no pickup person, so those fields stay null and the
    /// result is never flagged as an unmatched pickup.
    /// </summary>
    public async Task<Result<VisitorLogEntryDto>> CheckInVisitorAsync(
        Guid schoolId,
        CheckInVisitorRequest request,
        string actor,
        CancellationToken cancellationToken = default)
    {
        // The upload is the first step here, so an upload failure returns before any row exists.
        string? photoUrl = null;
        if (request.Photo is not null)
        {
            try
            {
                photoUrl = await _files.UploadAsync(
                    schoolId,
                    request.Photo.OpenReadStream(),
                    "visitor-log",
                    request.Photo.FileName,
                    request.Photo.ContentType,
                    cancellationToken: cancellationToken);
            }
            catch (FileUploadException ex)
            {
                return Result<VisitorLogEntryDto>.Failure(ex.Message);
            }
        }

        var entry = new VisitorLogEntry
        {
            SchoolId = schoolId,
            EntryType = VisitorEntryType.Visitor,
            VisitorName = request.VisitorName.Trim(),
            VisitorPhone = string.IsNullOrWhiteSpace(request.VisitorPhone) ? null : request.VisitorPhone.Trim(),
            Purpose = string.IsNullOrWhiteSpace(request.Purpose) ? null : request.Purpose.Trim(),
            PhotoUrl = photoUrl,
            CheckedInBy = actor,
        };
        _db.VisitorLogEntries.Add(entry);
        await _db.SaveChangesAsync(cancellationToken);

        await _activityLogger.LogAsync(
            schoolId,
            actor,
            "visitor.checked_in",
            $"checked in visitor {entry.VisitorName}",
            cancellationToken: cancellationToken);

        return Result<VisitorLogEntryDto>.Success(await MapAsync(entry, cancellationToken));
    }

    public async Task<Result<VisitorLogEntryDto>> CheckOutAsync(
        Guid schoolId,
        Guid entryId,
        string actor,
        CancellationToken cancellationToken = default)
    {
        // The entry must belong to this school; entries of either type can be checked out here.
        var entry = await _db.VisitorLogEntries
            .FirstOrDefaultAsync(e => e.Id == entryId && e.SchoolId == schoolId, cancellationToken);
        if (entry is null)
        {
            return Result<VisitorLogEntryDto>.Failure("Visitor log entry not found.");
        }
        // A second check-out is refused, so CheckedOutAt keeps its first value and no second
        // notification or log entry is made.
        if (entry.CheckedOutAt is not null)
        {
            return Result<VisitorLogEntryDto>.Failure("This entry is already checked out.");
        }

        entry.CheckedOutAt = DateTimeOffset.UtcNow;
        // Both timestamps share one value, so UpdatedAt equals the check-out instant exactly.
        entry.UpdatedAt = entry.CheckedOutAt;
        await _db.SaveChangesAsync(cancellationToken);

        await _activityLogger.LogAsync(
            schoolId,
            actor,
            "visitor.checked_out",
            $"checked out {entry.VisitorName}",
            cancellationToken: cancellationToken);

        // Tell the parent account(s) of the ward that someone has picked them
        // up, so records stay accurate even when a different guardian than
        // usual collects. Pickup check-outs only; a general visitor has no
        // student to notify about.
        if (entry.EntryType == VisitorEntryType.PickupDropOff && entry.StudentId is { } studentId)
        {
            // This runs after the save and the activity log, so an exception thrown while
            // notifying propagates with the check-out already persisted.
            await PushPickupNotificationAsync(studentId, entry, cancellationToken);
        }

        // The DTO is built from the tracked entry, so it already carries the new CheckedOutAt.
        return Result<VisitorLogEntryDto>.Success(await MapAsync(entry, cancellationToken));
    }

    /// <summary>
    /// Called only from CheckOutAsync after CheckedOutAt has been set, which makes the
    /// null-forgiving access below hold.
    /// </summary>
    private async Task PushPickupNotificationAsync(
        Guid studentId,
        VisitorLogEntry entry,
        CancellationToken cancellationToken)
    {
        // With no active parent tokens the method returns before querying the student, so nothing
        // is sent and no token is deactivated.
        var tokens = await _pushDevices.GetActiveTokensForParentsOfStudentsAsync([studentId], cancellationToken);
        if (tokens.Count == 0)
        {
            return;
        }

        // Only the first name is projected; if the student row is gone, the message falls back to
        // "Your ward".
        var student = await _db.Students
            .AsNoTracking()
            .Where(s => s.Id == studentId)
            .Select(s => new { s.FirstName })
            .FirstOrDefaultAsync(cancellationToken);

        // Example: an instant whose hour is 15:05, in a culture whose PM designator is "PM", gives
        // "3:05PM" and then "3:05pm" after lowercasing; the time is the stored offset's clock
        // time, not converted here.
        var pickedUpAt = entry.CheckedOutAt!.Value.ToString("h:mmtt").ToLowerInvariant();
        var message = $"{student?.FirstName ?? "Your ward"} was picked up by {entry.VisitorName} at {pickedUpAt}.";

        // The ids travel as strings in the data dictionary along with the readable message, so a
        // receiving device can open the matching student or entry.
        var invalidatedTokens = await _pushSender.SendAsync(
            tokens,
            type: "pickup",
            data: new Dictionary<string, string>
            {
                ["studentId"] = studentId.ToString(),
                ["visitorLogEntryId"] = entry.Id.ToString(),
                ["message"] = message,
            },
            cancellationToken: cancellationToken);

        // Clean up tokens the push service rejected as no longer valid.
        await _pushDevices.DeactivateTokensAsync(invalidatedTokens, cancellationToken);
    }

    /// <summary>
    /// Serves the staff log list: one count query for the total and one page query, both built from
    /// the same filtered query.
    /// </summary>
    public async Task<PagedResult<VisitorLogEntryDto>> GetLogAsync(
        Guid schoolId,
        VisitorLogQuery query,
        CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is corrected rather than rejected: page 0 or -2 becomes 1, page size
        // 0 becomes 1 and 500 becomes 100.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        // Both navigations are included so MapWithIncludes can read the student and pickup-person
        // names without extra queries per row.
        var filtered = _db.VisitorLogEntries
            .Include(e => e.Student)
            .Include(e => e.AuthorizedPickupPerson)
            .Where(e => e.SchoolId == schoolId);

        // Each optional filter is applied only when set, and filters combine with AND.
        if (query.StudentId is { } studentId)
        {
            filtered = filtered.Where(e => e.StudentId == studentId);
        }
        if (query.EntryType is { } entryType)
        {
            filtered = filtered.Where(e => e.EntryType == entryType);
        }
        if (query.OnlyOpen)
        {
            filtered = filtered.Where(e => e.CheckedOutAt == null);
        }
        if (query.Date is { } date)
        {
            // Compare on UTC instants; the client sends its calendar date.
            var start = new DateTimeOffset(date.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);
            // The window is half-open, so an entry at exactly midnight UTC of the next day belongs
            // to that next day.
            var end = start.AddDays(1);
            filtered = filtered.Where(e => e.CheckedInAt >= start && e.CheckedInAt < end);
        }

        // The total is counted before paging, so it reflects every filtered entry, not just this
        // page.
        var totalCount = await filtered.CountAsync(cancellationToken);
        // Newest check-ins come first; for example page 3 with page size 20 skips 40 entries and
        // takes up to 20.
        var items = await filtered
            .OrderByDescending(e => e.CheckedInAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        return new PagedResult<VisitorLogEntryDto>
        {
            Items = items.Select(MapWithIncludes).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount,
        };
    }

    // ------------------------------------------------------------------
    // Parent portal
    // ------------------------------------------------------------------

    public async Task<List<AuthorizedPickupPersonDto>> GetParentPickupPersonsAsync(
        Guid schoolId,
        Guid studentId,
        CancellationToken cancellationToken = default)
    {
        // Parents see only active persons, sorted by name, and no student-existence check is made,
        // so an unknown student yields an empty list rather than a failure.
        var persons = await _db.AuthorizedPickupPersons
            .AsNoTracking()
            .Where(p => p.SchoolId == schoolId && p.StudentId == studentId && p.IsActive)
            .OrderBy(p => p.Name)
            .ToListAsync(cancellationToken);

        return persons.Select(Map).ToList();
    }

    /// <summary>
    /// Delegates fully to the staff method, so the same student check, upload handling, trimming
    /// and activity log apply, with the actor recorded as "Parent".
    /// </summary>
    public async Task<Result<AuthorizedPickupPersonDto>> CreateParentPickupPersonAsync(
        Guid schoolId,
        Guid studentId,
        CreatePickupPersonRequest request,
        CancellationToken cancellationToken = default)
    {
        // Parent-initiated changes attribute the actor to the parent — the
        // service itself is agnostic, callers decide who the actor is.
        return await CreatePickupPersonAsync(schoolId, studentId, request, actor: "Parent", cancellationToken);
    }

    public async Task<Result<AuthorizedPickupPersonDto>> UpdateParentPickupPersonAsync(
        Guid schoolId,
        Guid studentId,
        Guid personId,
        UpdatePickupPersonRequest request,
        CancellationToken cancellationToken = default)
    {
        // The parent update goes through the same path as staff, including being able to set
        // IsActive through the request.
        return await UpdatePickupPersonAsync(schoolId, studentId, personId, request, actor: "Parent", cancellationToken);
    }

    public async Task<Result> DeactivateParentPickupPersonAsync(
        Guid schoolId,
        Guid studentId,
        Guid personId,
        CancellationToken cancellationToken = default)
    {
        // Uses the same soft delete as staff; the activity log shows "Parent" as the one who
        // removed the person.
        return await DeactivatePickupPersonAsync(schoolId, studentId, personId, actor: "Parent", cancellationToken);
    }

    /// <summary>
    /// Returns only pickup entries for one student, newest first, with count clamped: 0 gives 1
    /// entry and 200 gives at most 50.
    /// </summary>
    public async Task<List<ParentVisitorLogEntryDto>> GetParentVisitorLogAsync(
        Guid schoolId,
        Guid studentId,
        int count,
        CancellationToken cancellationToken = default)
    {
        var entries = await _db.VisitorLogEntries
            .AsNoTracking()
            .Where(e => e.SchoolId == schoolId && e.StudentId == studentId && e.EntryType == VisitorEntryType.PickupDropOff)
            .OrderByDescending(e => e.CheckedInAt)
            .Take(Math.Clamp(count, 1, 50))
            .ToListAsync(cancellationToken);

        // The parent view leaves out phone, purpose, photo and staff names; an entry without a
        // linked authorized person is flagged as an unmatched pickup.
        return entries.Select(e => new ParentVisitorLogEntryDto
        {
            Id = e.Id,
            VisitorName = e.VisitorName,
            CheckedInAt = e.CheckedInAt,
            CheckedOutAt = e.CheckedOutAt,
            IsUnmatchedPickup = e.AuthorizedPickupPersonId is null,
        }).ToList();
    }

    // ------------------------------------------------------------------
    // Shared mapping helpers
    // ------------------------------------------------------------------

    private static AuthorizedPickupPersonDto Map(AuthorizedPickupPerson p) => new()
    {
        Id = p.Id,
        StudentId = p.StudentId,
        Name = p.Name,
        Relationship = p.Relationship,
        PhoneNumber = p.PhoneNumber,
        PhotoUrl = p.PhotoUrl,
        IsActive = p.IsActive,
        CreatedAt = p.CreatedAt,
    };

    /// <summary>
    /// Used after a create or check-out, where the entry's navigation properties are not loaded, so
    /// each name costs at most one query and is skipped when its id is null.
    /// </summary>
    private async Task<VisitorLogEntryDto> MapAsync(VisitorLogEntry e, CancellationToken cancellationToken)
    {
        string? studentName = null;
        if (e.StudentId is { } studentId)
        {
            // The name is built in the query as first name, a space and last name, the same format
            // MapWithIncludes builds from the included student.
            studentName = await _db.Students
                .Where(s => s.Id == studentId)
                .Select(s => s.FirstName + " " + s.LastName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        string? authorizedPersonName = null;
        if (e.AuthorizedPickupPersonId is { } personId)
        {
            // This lookup has no IsActive filter, so a linked person who was later deactivated
            // still shows by name.
            authorizedPersonName = await _db.AuthorizedPickupPersons
                .Where(p => p.Id == personId)
                .Select(p => p.Name)
                .FirstOrDefaultAsync(cancellationToken);
        }

        return MapCore(e, studentName, authorizedPersonName);
    }

    /// <summary>
    /// Used by GetLogAsync, where Include has loaded both navigations; a missing student or person
    /// gives a null name.
    /// </summary>
    private static VisitorLogEntryDto MapWithIncludes(VisitorLogEntry e) => MapCore(
        e,
        e.Student is null ? null : e.Student.FirstName + " " + e.Student.LastName,
        e.AuthorizedPickupPerson?.Name);

    /// <summary>
    /// Shared by both mapping paths, so the unmatched flag means the same in the staff log and
    /// after a check-in: a pickup entry with no linked authorized person, never a general visit.
    /// </summary>
    private static VisitorLogEntryDto MapCore(VisitorLogEntry e, string? studentName, string? authorizedPersonName) => new()
    {
        Id = e.Id,
        EntryType = e.EntryType,
        VisitorName = e.VisitorName,
        VisitorPhone = e.VisitorPhone,
        Purpose = e.Purpose,
        PhotoUrl = e.PhotoUrl,
        CheckedInAt = e.CheckedInAt,
        CheckedInBy = e.CheckedInBy,
        CheckedOutAt = e.CheckedOutAt,
        StudentId = e.StudentId,
        StudentName = studentName,
        AuthorizedPickupPersonId = e.AuthorizedPickupPersonId,
        AuthorizedPickupPersonName = authorizedPersonName,
        IsUnmatchedPickup = e.EntryType == VisitorEntryType.PickupDropOff && e.AuthorizedPickupPersonId is null,
    };
}
