/*
 * Writes an audit row only after the action has run and succeeded. The action runs first, then the
 * filter stops if it threw an unhandled exception, returned a non-2xx status, or the caller has no
 * parseable "assess_organization_id" claim. Otherwise it calls AssessAudit.RecordAndSaveAsync with
 * outcome "Success", using an IApplicationDbContext resolved from request services. The actor,
 * email, name and remote IP come from the current user and connection, and the target id comes
 * from the route value named at construction.
 */
using RalleTo.Application.Assess;
using RalleTo.Application.Common;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

using System.Security.Claims;

namespace RennoRex.Filters;

[AttributeUsage(AttributeTargets.Method)]
public sealed class AssessAuditAttribute : Attribute, IAsyncActionFilter
{
    private readonly string _event;
    private readonly string _summary;
    private readonly string? _targetType;
    private readonly string? _targetRoute;

    public AssessAuditAttribute(string evt, string summary, string? targetType = null, string? targetRoute = null)
    {
        _event = evt;
        _summary = summary;
        _targetType = targetType;
        _targetRoute = targetRoute;
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var executed = await next();
        // An exception that another filter marked handled does not stop the audit; the result's
        // status code decides instead.
        if (executed.Exception is not null && !executed.ExceptionHandled) return;
        if (!Succeeded(executed.Result)) return;

        var http = context.HttpContext;
        if (!Guid.TryParse(http.User.FindFirstValue("assess_organization_id"), out var organizationId)) return;

        Guid? actorId = Guid.TryParse(http.User.FindFirstValue(ClaimTypes.NameIdentifier), out var a) ? a : null;
        // The target id is null when no route key was given, the key is absent, or its value is
        // not a Guid.
        Guid? targetId = _targetRoute is not null
            && context.RouteData.Values.TryGetValue(_targetRoute, out var v)
            && Guid.TryParse(v?.ToString(), out var g)
                ? g
                : null;

        await AssessAudit.RecordAndSaveAsync(
            http.RequestServices.GetRequiredService<IApplicationDbContext>(),
            _event,
            _summary,
            organizationId,
            http.User.FindFirstValue(ClaimTypes.Email),
            http.User.FindFirstValue(ClaimTypes.Name),
            "Success",
            null,
            http.Connection.RemoteIpAddress?.ToString(),
            null,
            actorId,
            targetId.HasValue ? _targetType : null,
            targetId,
            http.RequestAborted);
    }

    private static bool Succeeded(IActionResult result)
    {
        // A NotFoundResult is a StatusCodeResult with 404, so it is not audited. An ObjectResult
        // with no status, and any other result type such as a redirect, counts as 200 and is
        // audited.
        var status = result switch
        {
            ObjectResult o => o.StatusCode ?? StatusCodes.Status200OK,
            StatusCodeResult s => s.StatusCode,
            JsonResult j => j.StatusCode ?? StatusCodes.Status200OK,
            _ => StatusCodes.Status200OK,
        };
        return status is >= 200 and < 300;
    }
}
