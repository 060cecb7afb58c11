/*
 * Registers every route under "/lite" for a locally hosted school app: first-run setup, unlocking,
 * sign-in and sessions, user and permission management, fee and audit reports, and file downloads.
 * Each handler passes its work to an injected service and turns the returned Result into an HTTP
 * response, sending failures as a JSON object with an errors array. Sessions live in
 * LiteSessionStore and travel in the "lite_session" cookie written by SetCookie. Setup and login
 * start sessions, while logout, deactivation and password resets end them. Setup and unlock are
 * allowed only in one LiteAppState.Status value each, so the app's state decides which of them can
 * run.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using ZenbeZo.Core.Access;
using ZenbeZo.Core.Audit;
using ZenbeZo.Core.Auth;
using ZenbeZo.Core.Data;
using ZenbeZo.Core.Fees;
using ZenbeZo.Core.Files;
using ZenbeZo.Core.Setup;
using ZenbeZo.Core.Users;

namespace ZenbeZo.Host;

public static class LiteEndpoints
{
    /// <summary>
    /// Called once at startup. The helper methods attach their routes to the same "/lite" group,
    /// and auth routes sit one level deeper under "/lite/auth".
    /// </summary>
    public static void Map(WebApplication app)
    {
        var lite = app.MapGroup("/lite");

        // Reports the current LiteAppState.Status as text, together with the application version.
        lite.MapGet("/status", (LiteAppState state) =>
            Results.Ok(new { status = state.Status.ToString(), FirstRunService.AppVersion }));

        lite.MapPost("/setup", async (FirstRunRequest request, LiteAppState state, FirstRunService firstRun,
            LiteSessionStore sessions, TimeProvider time, HttpContext http, CancellationToken ct) =>
        {
            // Setup runs only while the app is NotSetUp, so a second setup attempt gets 409
            // Conflict instead of running the first-run work again.
            if (state.Status != LiteStatus.NotSetUp)
            {
                return Results.Conflict(Errors("This computer is already set up."));
            }

            // One timestamp is captured and passed to both the first-run work and the new session,
            // so both use the same instant.
            var now = time.GetUtcNow();
            Result<FirstRunResult> result = await firstRun.RunAsync(state.Paths, request, now, ct);
            if (!result.Succeeded)
            {
                return Results.BadRequest(Errors(result.Errors));
            }

            // Initialize is reached only after RunAsync has succeeded. On failure the handler
            // returns 400 without touching the state.
            state.Initialize();

            // The new owner is signed in straight away. Data is non-null here because Succeeded
            // was checked above.
            string token = sessions.Start(result.Data!.OwnerUserId, now).Token;
            SetCookie(http, token);

            // The recovery key returned here is the value that /unlock later takes as RecoveryKey.
            return Results.Ok(new
            {
                result.Data.RecoveryKey,
                result.Data.SchoolId,
                result.Data.OwnerUserId
            });
        });

        lite.MapPost("/unlock", (UnlockRequest request, LiteAppState state, TimeProvider time) =>
        {
            // Unlock is accepted only in the Locked state. Any other state gets 409.
            if (state.Status != LiteStatus.Locked)
            {
                return Results.Conflict(Errors("There is nothing to unlock."));
            }

            Result unlock = state.Unlock(request.RecoveryKey, time.GetUtcNow());
            if (!unlock.Succeeded)
            {
                return Results.BadRequest(Errors(unlock.Errors));
            }

            // The reply carries the status after Unlock, so the client can see the resulting
            // state.
            return Results.Ok(new { status = state.Status.ToString() });
        });

        LiteLicenceEndpoints.Map(lite);

        MapAuth(lite.MapGroup("/auth"));
        MapUsers(lite);
        MapSecurity(lite);
        MapFees(lite);
        MapFiles(lite);
        LiteBackupEndpoints.Map(lite);
    }

    private static void MapAuth(RouteGroupBuilder auth)
    {
        // Login and setup both start a session and set the same cookie, so the client is signed in
        // the same way either way.
        auth.MapPost("/login", async (LoginRequest request, LiteDbContext db, LoginService login,
            LiteSessionStore sessions, TimeProvider time, HttpContext http, CancellationToken ct) =>
        {
            var now = time.GetUtcNow();
            Result<LoginResult> result = await login.SignInAsync(db, request.Username, request.Password, now, ct);
            if (!result.Succeeded)
            {
                // Results.Json is used so the 401 response still carries the errors body.
                return Results.Json(Errors(result.Errors), statusCode: StatusCodes.Status401Unauthorized);
            }

            string token = sessions.Start(result.Data!.User.Id, now).Token;
            SetCookie(http, token);

            return Results.Ok(Me(result.Data.User, result.Data.Account));
        });

        auth.MapPost("/logout", (LiteSessionStore sessions, HttpContext http) =>
        {
            // The cookie value may be absent, and End receives it as given. The cookie is deleted
            // in every case, and this route does not require authorization.
            sessions.End(http.Request.Cookies["lite_session"]);
            http.Response.Cookies.Delete("lite_session");

            return Results.NoContent();
        });

        auth.MapGet("/me", async (LiteDbContext db, HttpContext http, CancellationToken ct) =>
        {
            // LiteUser() reads the signed-in user for this request. FirstAsync throws if that user
            // has no matching LiteUser row.
            SchoolUser user = http.LiteUser();
            LiteUser account = await db.LiteUsers.AsNoTracking().FirstAsync(u => u.SchoolUserId == user.Id, ct);

            return Results.Ok(Me(user, account));
        }).RequireAuthorization();

        auth.MapPost("/change-password", async (ChangePasswordRequest request, LiteDbContext db, LiteUserService users,
            TimeProvider time, HttpContext http, CancellationToken ct) =>
        {
            Result result = await users.ChangeOwnPasswordAsync(db, http.LiteUser(), request.Current,
                request.NewPassword, time.GetUtcNow(), ct);

            return result.Succeeded ? Results.NoContent() : Results.BadRequest(Errors(result.Errors));
        }).RequireAuthorization();
    }

    private static void MapUsers(RouteGroupBuilder lite)
    {
        // Every user-management route below is gated by the "users.manage" permission, except
        // grading templates.
        lite.MapGet("/users", async (LiteDbContext db, LiteUserService users, TimeProvider time,
            CancellationToken ct) => Results.Ok(await users.ListAsync(db, time.GetUtcNow(), ct)))
            .RequireLitePermission("users.manage");

        lite.MapPost("/users", async (CreateUserRequest request, LiteDbContext db, LiteUserService users,
            TimeProvider time, HttpContext http, CancellationToken ct) =>
        {
            Result<CreatedUser> result = await users.CreateAsync(db, http.LiteUser(), request, time.GetUtcNow(), ct);
            return result.Succeeded ? Results.Ok(result.Data) : Results.BadRequest(Errors(result.Errors));
        }).RequireLitePermission("users.manage");

        lite.MapPut("/users/{id:guid}", async (Guid id, UpdateUserRequest request, LiteDbContext db,
            LiteUserService users, TimeProvider time, HttpContext http, CancellationToken ct) =>
        {
            Result<UserSummary> result = await users.UpdateAsync(db, http.LiteUser(), id, request,
                time.GetUtcNow(), ct);
            return result.Succeeded ? Results.Ok(result.Data) : Results.BadRequest(Errors(result.Errors));
        }).RequireLitePermission("users.manage");

        lite.MapPost("/users/{id:guid}/active", async (Guid id, ActiveRequest request, LiteDbContext db,
            LiteUserService users, LiteSessionStore sessions, TimeProvider time, HttpContext http, CancellationToken ct) =>
        {
            Result<UserSummary> result = await users.SetActiveAsync(db, http.LiteUser(), id, request.Active,
                time.GetUtcNow(), ct);

            if (!result.Succeeded)
            {
                return Results.BadRequest(Errors(result.Errors));
            }

            // Only deactivation ends the user's sessions, and only after the update has succeeded.
            // Reactivating leaves sessions as they are.
            if (!request.Active)
            {
                sessions.EndAllFor(id);
            }

            return Results.Ok(result.Data);
        }).RequireLitePermission("users.manage");

        lite.MapPost("/users/{id:guid}/reset-password", async (Guid id, LiteDbContext db, LiteUserService users,
            LiteSessionStore sessions, TimeProvider time, HttpContext http, CancellationToken ct) =>
        {
            Result<string> result = await users.ResetPasswordAsync(db, http.LiteUser(), id, time.GetUtcNow(), ct);
            if (!result.Succeeded)
            {
                return Results.BadRequest(Errors(result.Errors));
            }

            // After a reset, every session of that user is ended. The temporary password is then
            // returned in the reply body.
            sessions.EndAllFor(id);

            return Results.Ok(new { temporaryPassword = result.Data });
        }).RequireLitePermission("users.manage");

        // Passing null lists assignments for all users, while the per-user route below passes its
        // id.
        lite.MapGet("/assignments", async (LiteDbContext db, LiteUserService users, CancellationToken ct) =>
            Results.Ok(await users.ListAssignmentsAsync(db, null, ct)))
            .RequireLitePermission("users.manage");

        lite.MapGet("/users/{id:guid}/assignments", async (Guid id, LiteDbContext db, LiteUserService users,
            CancellationToken ct) => Results.Ok(await users.ListAssignmentsAsync(db, id, ct)))
            .RequireLitePermission("users.manage");

        lite.MapPut("/users/{id:guid}/assignments", async (Guid id, AssignmentsRequest request, LiteDbContext db,
            LiteUserService users, TimeProvider time, HttpContext http, CancellationToken ct) =>
        {
            // A missing assignments list is sent to the service as an empty list rather than null.
            Result<IReadOnlyList<AssignmentSummary>> result = await users.SetAssignmentsAsync(db, http.LiteUser(),
                id, request.Assignments ?? [], time.GetUtcNow(), ct);

            return result.Succeeded ? Results.Ok(result.Data) : Results.BadRequest(Errors(result.Errors));
        }).RequireLitePermission("users.manage");

        // Role templates come from a static list, so this route does not query the database.
        lite.MapGet("/templates", () => Results.Ok(LiteRoleTemplates.All.Select(t => new
        {
            t.Name,
            t.Description,
            t.IsOwner,
            t.Keys
        }))).RequireLitePermission("users.manage");

        // Templates and their scales are loaded first, then shaped in memory. Scales are ordered
        // by Order, and this route needs "grading.manage".
        lite.MapGet("/grading-templates", async (LiteDbContext db, CancellationToken ct) => Results.Ok((await db.GradingSystemTemplates.AsNoTracking()
            .Include(t => t.Scales).OrderBy(t => t.Name).ToListAsync(ct))
            .Select(t => new
            {
                Id = t.Id,
                t.Name,
                t.Description,
                t.IsDefault,
                scales = t.Scales.OrderBy(s => s.Order).Select(s => new
                {
                    s.Grade,
                    s.MinScore,
                    s.MaxScore,
                    s.Remark
                })
            }))).RequireLitePermission("grading.manage");

        // Each permission key is marked with whether it is owner-only and whether it is Lite-only.
        lite.MapGet("/permissions", () => Results.Ok(LitePermissions.All.Select(k => new
        {
            Key = k,
            OwnerOnly = LiteUserService.OwnerOnlyKeys.Contains(k),
            LiteOnly = LitePermissions.LiteOnly.Contains(k)
        }))).RequireLitePermission("users.manage");
    }

    private static void MapFees(RouteGroupBuilder lite)
    {
        lite.MapGet("/fees/audit", async (LiteDbContext db, CancellationToken ct) =>
        {
            // Returns the newest 5000 fee audit entries at most. Every bill-derived field is
            // checked against a null StudentBill, so entries without a bill keep those fields
            // null.
            var rows = await db.FeeAuditLogs.AsNoTracking().OrderByDescending(a => a.CreatedAt)
                .Take(5000).Select(a => new
                {
                    a.Id,
                    Action = a.Action.ToString(),
                    a.StudentBillId,
                    BillNumber = a.StudentBill != null ? a.StudentBill.BillNumber : null,
                    First = a.StudentBill != null ? a.StudentBill.Student!.FirstName : null,
                    Last = a.StudentBill != null ? a.StudentBill.Student!.LastName : null,
                    Admission = a.StudentBill != null ? a.StudentBill.Student!.AdmissionNumber : null,
                    Class = a.StudentBill != null ? a.StudentBill.ClassName : null,
                    Actor = a.Actor,
                    Amount = a.Amount,
                    OldAmount = a.OldAmount,
                    a.Note,
                    a.CreatedAt
                }).ToListAsync(ct);

            // Every school user's email and name is loaded into memory so actor strings can be
            // matched to display names.
            var names = await db.SchoolUsers.AsNoTracking().Select(u => new { u.Email, u.Name })
                .ToListAsync(ct);

            string Display(string actor)
            {
                var name = names.FirstOrDefault(n =>
                    string.Equals(n.Email, actor, StringComparison.OrdinalIgnoreCase))?.Name;
                return name ?? (actor.EndsWith("@lite.local", StringComparison.Ordinal) ? actor[..actor.IndexOf('@')] : actor);
            }

            // Amounts are divided by 100m, so a stored 12550 becomes 125.50. When both names are
            // null, the concatenation gives " ", which Trim reduces to "".
            var display = rows.Select(r => new
            {
                r.Id,
                r.Action,
                r.StudentBillId,
                BillNumber = r.BillNumber,
                Student = (r.First + " " + r.Last).Trim(),
                admissionNumber = r.Admission,
                ClassName = r.Class,
                Actor = Display(r.Actor),
                Amount = r.Amount is { } a ? a / 100m : (decimal?)null,
                OldAmount = r.OldAmount is { } o ? o / 100m : (decimal?)null,
                r.Note,
                r.CreatedAt
            });

            // skippedLiteUsers is always false here, as it is in /fees/checks.
            return Results.Ok(new { entries = display, skippedLiteUsers = false });
        }).RequireLitePermission("fees.view");

        lite.MapGet("/fees/checks", async (LiteDbContext db, CancellationToken ct) =>
        {
            // count covers all findings, while problems counts only those whose Severity is
            // exactly "problem".
            IReadOnlyList<FeeFinding> findings = await FeeChecks.RunAsync(db, ct);
            return Results.Ok(new
            {
                count = findings.Count,
                problems = findings.Count(f => f.Severity == "problem"),
                findings,
                skippedLiteUsers = false
            });
        }).RequireLitePermission("fees.view");
    }

    private static void MapSecurity(RouteGroupBuilder lite)
    {
        // Returns the security summary built by LiteUserService for users who hold "users.manage".
        lite.MapGet("/security/status", async (LiteDbContext db, LiteUserService users, CancellationToken ct) =>
            Results.Ok(await users.SecurityStatusAsync(db, ct))).RequireLitePermission("users.manage");

        lite.MapGet("/audit", async (LiteDbContext db, int? skip, int? take, CancellationToken ct) =>
        {
            // Newest entries come first by Sequence. A negative skip becomes 0, and take defaults
            // to 50 and is clamped to 1–200, so take=500 gives 200 and take=0 gives 1.
            var rows = await db.LiteAuditEntries.AsNoTracking().OrderByDescending(e => e.Sequence)
                .Skip(Math.Max(0, skip ?? 0)).Take(Math.Clamp(take ?? 50, 1, 200)).Select(e => new
                {
                    e.Sequence,
                    e.At,
                    e.ActorName,
                    e.Action,
                    e.Detail
                }).ToListAsync(ct);

            return Results.Ok(rows);
        }).RequireLitePermission("audit.view");

        // Checks the audit chain through AuditChain.VerifyAsync and returns its result as is.
        lite.MapGet("/audit/verify", async (LiteDbContext db, CancellationToken ct) =>
            Results.Ok(await AuditChain.VerifyAsync(db, ct))).RequireLitePermission("audit.view");
    }

    private static void MapFiles(RouteGroupBuilder lite)
    {
        // Any signed-in user can download a file they already hold a link to.
        lite.MapGet("/files/{id:guid}", async (Guid id, RalleTo.Application.Files.IFileProxyService files,
            CancellationToken ct) =>
        {
            // A resolved file is answered with a redirect to its URL, and an unknown id gets 404.
            RalleTo.Application.Files.ResolvedFile? file = await files.ResolveAsync(id, ct);

            return file is null
                ? Results.NotFound(Errors("That file was not found."))
                : Results.Redirect(file.Url);
        }).RequireAuthorization();

        // A single GUID segment is taken by the route above, because a catch-all has lower routing
        // precedence. Other keys, including ones with slashes, land here.
        lite.MapGet("/files/{**key}", async (string key, string? download, IFileStorageService storage,
            CancellationToken ct) =>
        {
            try
            {
                // The whole file is read into memory before it is sent.
                byte[] content = await storage.DownloadAsync(key, ct);

                // `download` forces an attachment; otherwise the client picks inline vs save.
                return Results.File(content, LocalFileStorage.ContentTypeFor(key),
                    string.IsNullOrWhiteSpace(download) ? null : download);
            }
            catch (Exception ex) when (ex is FileNotFoundException or ArgumentException)
            {
                // Only FileNotFoundException and ArgumentException become 404. Any other exception
                // is not caught here.
                return Results.NotFound(Errors("That file was not found."));
            }
        }).RequireAuthorization();
    }

    /// <summary>
    /// Builds the signed-in user's profile. A SchoolAdmin is reported as owner and gets the full
    /// permission list whatever is stored. Other users get their stored permissions passed through
    /// LitePermissions.Normalize.
    /// </summary>
    private static object Me(SchoolUser user, LiteUser account)
    {
        return new
        {
            user.Id,
            user.SchoolId,
            user.Name,
            account.Username,
            isOwner = user.Role == SchoolUserRole.SchoolAdmin,
            template = account.Template,
            permissions = user.Role == SchoolUserRole.SchoolAdmin
                ? LitePermissions.All
                : LitePermissions.Normalize(user.Permissions),
            account.MustChangePassword
        };
    }

    /// <summary>
    /// The params form covers single messages. Both overloads produce the same { errors: [...] }
    /// shape.
    /// </summary>
    private static object Errors(params string[] errors) => new { errors };
    /// <summary>
    /// The sequence is turned into an array so it serializes the same way as the params overload.
    /// </summary>
    private static object Errors(IEnumerable<string> errors) => new { errors = errors.ToArray() };

    /// <summary>
    /// The cookie is HttpOnly, so page scripts cannot read it, and SameSite Strict, so cross-site
    /// requests do not carry it. It has no expiry, making it a browser-session cookie. IsEssential
    /// keeps a cookie-consent policy from holding it back.
    /// </summary>
    private static void SetCookie(HttpContext http, string token)
    {
        http.Response.Cookies.Append("lite_session", token, new CookieOptions
        {
            HttpOnly = true,
            SameSite = SameSiteMode.Strict,
            Path = "/",
            IsEssential = true
        });
    }
}
