/*
 * Wraps fee endpoints as an MVC action filter. Before the action runs, it names the action from
 * the lowercased route template and the HTTP method. Afterwards, it adds one audit entry through
 * AuditChain and saves, but only for a named action that ended without an unhandled exception,
 * with a successful result and a signed-in user.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using ZenbeZo.Core.Audit;
using ZenbeZo.Core.Data;

namespace ZenbeZo.Host;

/// <summary>
/// Works out from its route what a fee endpoint did and, once it has succeeded, records one
/// plain audit line for it.
/// </summary>
internal sealed class FeeAuditFilter : IAsyncActionFilter
{
    // The detail is the action's argument written as JSON, leaving out null values.
    private static readonly JsonSerializerOptions Options = new()
    {
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // Lowercasing makes the template matches in Name case-insensitive; an action without an
        // attribute route gets "", which matches nothing and is never audited.
        var template = (context.ActionDescriptor.AttributeRouteInfo?.Template ?? "").ToLowerInvariant();
        var method = context.HttpContext.Request.Method;
        var action = Name(template, method);

        // The action runs first, so a failed or throwing action leaves no audit entry.
        var executed = await next();

        // An exception that another filter marked as handled does not stop the audit; the result
        // then decides.
        if (action is null || (executed.Exception is not null && !executed.ExceptionHandled))
        {
            return; // a read, or the handler failed
        }
        if (!Succeeded(executed.Result))
        {
            return; // the action answered with a failure
        }

        var user = context.HttpContext.LiteUser();
        if (user is null)
        {
            return;
        }
        var db = context.HttpContext.RequestServices.GetRequiredService<LiteDbContext>();
        var clock = context.HttpContext.RequestServices.GetRequiredService<TimeProvider>();

        // The id in the route, if any, leads the detail.
        var id = context.RouteData.Values.TryGetValue("id", out var raw) ? raw?.ToString() : null;
        // Takes the first complex argument: for (Guid id, PaymentDto body, CancellationToken ct)
        // only body is written, e.g. {"amount":100}, with its null properties left out.
        var payload = context.ActionArguments.Values
            .Where(v => v is not null and not CancellationToken and not Guid &&
                !v.GetType().IsPrimitive && v is not string)
            .Select(v => JsonSerializer.Serialize(v, Options))
            .FirstOrDefault();
        // With route id 42 and that body the detail is "[42] {"amount":100}"; with neither it is
        // empty and stored as null.
        var detail = string.Join(" ", new[] { id is null ? null : $"[{id}]", payload }
            .Where(s => !string.IsNullOrEmpty(s)));

        await AuditChain.AppendAsync(db, action,
            detail: detail.Length == 0 ? null : detail,
            actorId: user.Id, actorName: user.Name,
            when: clock.GetUtcNow(), cancellationToken: context.HttpContext.RequestAborted);
        // The save on the same request-scoped context follows the append so the entry is persisted
        // within this request.
        await db.SaveChangesAsync(context.HttpContext.RequestAborted);
    }

    /// <summary>
    /// Whether the action reported success. An empty result counts as no success.
    /// </summary>
    private static bool Succeeded(IActionResult result) => result switch
    {
        ObjectResult o => (o.StatusCode ?? 200) < 300,
        StatusCodeResult s => s.StatusCode < 300,
        EmptyResult or null => false,
        _ => true,
    };

    /// <summary>
    /// The order of checks settles overlapping templates: a POST to "fees/bills/{id}/payments" hits
    /// "/payments" first and gives "fees.payment.record", while a PUT to "fees/bills/{id}" falls
    /// through to "fees.bill.put".
    /// </summary>
    private static string? Name(string template, string method)
    {
        if (HttpMethods.IsGet(method) || HttpMethods.IsHead(method) || HttpMethods.IsOptions(method))
        {
            return null;
        }

        if (template.Contains("/payments"))
        {
            return "fees.payment.record";
        }
        if (template.EndsWith("/bills/generate")) return "fees.bills.generate";
        if (template.Contains("/bills/") && template.EndsWith("/cancel")) return "fees.bill.cancel";
        if (template.Contains("/bills/") && template.EndsWith("/exclude")) return "fees.bill.exclude";
        if (template.Contains("/bills/") && template.EndsWith("/amount")) return "fees.bill.amount";
        if (template.Contains("/bills")) return "fees.bill." + method.ToLowerInvariant();
        if (template.Contains("/fee-categories")) return "fees.category." + Verb(method);
        if (template.Contains("/fee-templates")) return "fees.template." + Verb(method);
        return null;
    }

    /// <summary>
    /// POST gives add, DELETE gives delete, and any other method, such as PUT or PATCH, gives
    /// change.
    /// </summary>
    private static string Verb(string method) => HttpMethods.IsPost(method) ? "add"
        : HttpMethods.IsDelete(method) ? "delete" : "change";
}
