using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Security;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix;

namespace RalleTo.Application.Announcements;

public partial class AnnouncementService : IAnnouncementService
{
    /// <summary>
    /// Trims Title and Message, so both must be non-null. An empty or whitespace actor is recorded
    /// as "System". SentAt is always UTC, and every announcement starts active.
    /// </summary>
    public async Task<Result<AnnouncementDto>> CreateAsync(CreateAnnouncementRequest request, Guid schoolId, string actor, CancellationToken cancellationToken = default)
    {
        // A missing DevicePath setting falls back to an empty string, so Create always gets a
        // non-null path.
        var devicePath = await _configuration.GetValueAsync("DevicePath", string.Empty) ?? string.Empty;
        await using var db = _devicePool.Create(devicePath);
        var announcement = new Announcement
        {
            Title = request.Title.Trim(),
            Message = request.Message.Trim(),
            Category = request.Category,
            Scope = request.Scope,
            ClassIds = request.ClassIds,
            StaffIds = request.StaffIds,
            StudentId = request.StudentId,
            ParentId = request.ParentId,
            SchoolId = schoolId,
            SentBy = string.IsNullOrWhiteSpace(actor) ? "System" : actor.Trim(),
            SentAt = DateTime.UtcNow,
            IsActive = true,
            ExpiresAt = request.ExpiresAt
        };

        db.Announcements.Add(announcement);
        await db.SaveChangesAsync(cancellationToken);
        // Runs after the save so the notifications see a stored announcement. It is not awaited
        // and gets CancellationToken.None, so a cancelled request or a failed dispatch does not
        // affect this result.
        _ = Task.Run(() => DispatchNotificationsAsync(announcement, schoolId, CancellationToken.None));
        return Result<AnnouncementDto>.Ok(Map(announcement), "Announcement created.");
    }
}
