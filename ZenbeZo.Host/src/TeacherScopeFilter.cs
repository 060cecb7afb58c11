using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RalleTo.Application.Assessments;
using RalleTo.Application.Attendance;
using RalleTo.Application.Remarks;
using RalleTo.Domain.Entities;
using ZalraNex.Database;
using ZenbeZo.Core.Data;
using ZenbeZo.Core.Users;

namespace ZenbeZo.Host;

/// Narrows a teacher's teaching work to the classes, subjects and areas they were
/// given. Applies to no one else; see <see cref="TeacherScope"/> for the rules.
internal sealed class TeacherScopeFilter : IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(
        ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var template = context.ActionDescriptor.AttributeRouteInfo?.Template ?? "";
        // The user is only looked up for routes that need a check, so unscoped actions do no extra
        // work.
        var scoped = Classify(template.ToLowerInvariant(), context.HttpContext.Request.Method);
        var user = scoped is null ? null : context.HttpContext.LiteUser();
        if (scoped is null || user is null)
        {
            await next();
            return;
        }

        var db = context.HttpContext.RequestServices.GetRequiredService<LiteDbContext>();
        var ct = context.HttpContext.RequestAborted;

        var mine = await TeacherScope.LoadAsync(db, user, ct);
        // A null scope means the rules do not apply to this user, so the action runs unchanged.
        if (mine is null)
        {
            await next();
            return;
        }

        // The action is never invoked when any touched class or subject is out of scope; the 403
        // body replaces its result.
        if (await IsAllowedAsync(scoped.Value, context, db, mine, ct) == false)
        {
            context.Result = new ObjectResult(new
            {
                error = "forbidden",
                errors = new[]
                {
                    "You can only do this for the classes and subjects you were given. "
                    + "Ask the Owner or the head teacher to add this class to your account under People.",
                },
            })
            { StatusCode = 403 };
            return;
        }

        await next();
    }

    /// What an action asks about: where the area is, where to find it, and how.
    private static (string, TeacherArea)? Classify(string template, string method)
    {
        // Only the plain /remarks route depends on the method; every other match ignores it.
        var isGet = HttpMethods.IsGet(method);

        // Templates are lowercased before matching, so these suffixes must stay lowercase.
        if (template.EndsWith("/assessments/roster")) return ("context", TeacherArea.Marks);
        if (template.EndsWith("/assessments/scores")) return ("context", TeacherArea.Marks);
        if (template.EndsWith("/assessments/submit")) return ("assessmentIds", TeacherArea.Marks);

        if (template.EndsWith("/attendance/roster")) return ("context", TeacherArea.Attendance);
        if (template.EndsWith("/attendance/mark")) return ("context", TeacherArea.Attendance);
        if (template.EndsWith("/attendance/submit")) return ("context", TeacherArea.Attendance);
        if (template.EndsWith("/attendance/unsubmit")) return ("context", TeacherArea.Attendance);

        if (template.EndsWith("/remarks/roster")) return ("context", TeacherArea.RemarksRead);
        // Reading /remarks with GET falls through to null and is not checked here.
        if (template.EndsWith("/remarks") && !isGet) return ("context", TeacherArea.RemarksWrite);
        if (template.EndsWith("/remarks/submit")) return ("remarkIds", TeacherArea.RemarksWrite);

        return null;
    }

    /// Loads the pupils and subjects a request touches and asks the scope about
    /// every one of them. A teacher cannot act on a row that is not theirs by
    /// picking different ids; if any one is out of scope, none is handled.
    private static async Task<bool> IsAllowedAsync(
        (string Field, TeacherArea Area) scoped,
        ActionExecutingContext context,
        LiteDbContext db,
        IReadOnlyList<LiteTeacherAssignment> mine,
        CancellationToken ct)
    {
        var arguments = context.ActionArguments.Values;

        // Work already through submission is named by id, with no ids of "where" in
        // the request, so read the "where" out of the rows themselves.
        if (scoped.Field == "assessmentIds")
        {
            // Only the first request of this type among the arguments is read.
            var rows = arguments.OfType<AssessmentActionRequest>().FirstOrDefault();
            var ids = rows?.AssessmentIds ?? [];
            // Distinct pairs mean a batch of many rows in one class and subject costs a single
            // scope check.
            var where = await db.StudentAssessments.AsNoTracking()
                .Where(a => ids.Contains(a.Id))
                .Select(a => new { a.Enrollment.ClassRoomId, a.SubjectId })
                .Distinct()
                .ToListAsync(ct);
            return where.All(r => TeacherScope.Allows(mine, scoped.Area, r.ClassRoomId, r.SubjectId));
        }

        if (scoped.Field == "remarkIds")
        {
            var rows = arguments.OfType<RemarkActionRequest>().FirstOrDefault();
            var ids = rows?.RemarkIds ?? [];
            var classes = await db.StudentRemarks.AsNoTracking()
                .Where(r => ids.Contains(r.Id))
                .Select(r => r.Enrollment.ClassRoomId)
                .Distinct()
                .ToListAsync(ct);
            // Remarks carry no subject, so only the class is tested.
            return classes.All(c => TeacherScope.Allows(mine, scoped.Area, c, null));
        }

        // The rest name the class in their own request, and may name a subject too.
        Guid? classId = null;
        Guid? subjectId = null;

        foreach (var arg in arguments)
        {
            // If several context arguments are bound, the last one in the sequence decides the
            // class.
            if (arg is AssessmentContext a) { classId = a.ClassRoomId; subjectId = a.SubjectId; }
            else if (arg is AttendanceContext at) classId = at.ClassRoomId;
            else if (arg is RemarkContext r) classId = r.ClassRoomId;
        }

        // Otherwise take the class and the subject from the action's own arguments.
        if (!classId.HasValue && context.ActionArguments.TryGetValue("classRoomId", out var c)
            && c is Guid classFromQuery)
        {
            classId = classFromQuery;
        }

        if (!subjectId.HasValue && context.ActionArguments.TryGetValue("subjectId", out var s)
            && s is Guid subjectFromQuery)
        {
            subjectId = subjectFromQuery;
        }

        // A request that names no class is refused rather than let through.
        return classId is { } cid && TeacherScope.Allows(mine, scoped.Area, cid, subjectId);
    }
}
