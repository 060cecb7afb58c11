/*
 * Maps backup endpoints on a route group and declares request bodies. The status read finds the
 * newest "backup.created" audit entry, by highest sequence, and returns its time with the
 * configured backup folder and root. The backup POST passes a school name to the backup service,
 * then appends and saves an audit entry. The restore POST clears the session cookie on success and
 * reports the app as locked.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using ZalraNex.Database;
using ZenbeZo.Core.Audit;
using ZenbeZo.Core.Data;
using ZenbeZo.Core.Users;

namespace ZenbeZo.Host;

internal static class LiteBackupEndpoints
{
    public static void Map(RouteGroupBuilder lite)
    {
        // Only a configuration holder may read the backup folder + last-backup info, back up or
        // restore (data.backup / data.restore). Every backup records itself in the audit log.
        lite.MapGet("/backup/status", async (LiteDbContext db, LiteAppState state, CancellationToken ct) =>
        {
            // The nullable cast makes lastBackup null, not a default DateTimeOffset, when no
            // backup has been recorded.
            var lastBackup = await db.LiteAuditEntries.AsNoTracking()
                .Where(a => a.Action == "backup.created").OrderByDescending(a => a.Sequence).Select(a => (DateTimeOffset?)a.At).FirstOrDefaultAsync(ct);
            return Results.Ok(new { lastBackup, folder = state.Paths.BackupFolder, root = state.Paths.Root });
        }).RequireLitePermission("data.backup");

        lite.MapPost("/backup", async (BackupRequest request, LiteDbContext db, LiteBackupService backups, TimeProvider time, HttpContext http, CancellationToken ct) =>
        {
            var user = http.LiteUser();
            var now = time.GetUtcNow();
            // Falls back to "School" when no school row exists.
            var school = await db.Schools.AsNoTracking().Select(s => s.Name).FirstOrDefaultAsync(ct) ?? "School";
            // Create runs synchronously, so Task.Run keeps it off the request thread; the token
            // only stops a task that has not started.
            var result = await Task.Run(() => backups.Create(request.Path, school, now), ct);
            if (!result.Succeeded)
            {
                return Results.BadRequest(new { errors = result.Errors });
            }
            // Size is shown in MB, e.g. 5,242,880 bytes / 1024 / 1024 = 5.0; the entry persists
            // only through the SaveChangesAsync that follows.
            await AuditChain.AppendAsync(db, "backup.created",
                $"A backup was saved ({result.Data.SizeBytes / 1024d / 1024d:0.0} MB).", user.Id, user.Name, now, ct);
            await db.SaveChangesAsync(ct);
            return Results.Ok(result.Data);
        }).RequireLitePermission("data.backup");

        lite.MapPost("/restore", (BackupRequest request, LiteBackupService backups, TimeProvider time, HttpContext http) =>
        {
            var result = backups.Restore(request.Path, time.GetUtcNow());
            if (!result.Succeeded)
            {
                return Results.BadRequest(new { errors = result.Errors });
            }

            // Removing the cookie ends this session, so the client must sign in again.
            http.Response.Cookies.Delete("lite_session");
            return Results.Ok(new { result = "Locked" });
        }).RequireLitePermission("data.restore");
    }
}

/// <summary>
/// These records are not used by the endpoints in this file.
/// </summary>
public sealed record LoginRequest(string Username, string Password);
public sealed record ChangePasswordRequest(string Current, string NewPassword);
public sealed record UnlockRequest(string RecoveryKey);
public sealed record ActiveRequest(bool Active);
public sealed record AssignmentsRequest(IReadOnlyList<AssignmentInput> Assignments);
