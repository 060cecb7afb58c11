/*
 * Lets a platform owner sign in to a school's desk as one of its users. Start checks the caller's
 * claims, asks the impersonation service to prepare a principal for the target school and optional
 * user, signs that principal in, logs the switch and returns the URL to open. The service supplies
 * the principal and school details, while this controller gates the call and performs the sign-in.
 * Audit pages through recorded sessions.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Impersonation;

namespace RennoRex.Controllers.Platform;

/// <summary>
/// Opens a supportable window into a school's Desk as that school's own user.
/// Every session is logged and can be listed through the audit endpoint.
/// </summary>
[ApiController]
[Route("platform/schools/{schoolId:guid}/impersonate")]
[HasPlatformPermission("schools.manage")]
public class ImpersonationController : ControllerBase
{
    private readonly IImpersonationService _impersonation;
    private readonly IConfiguration _config;
    private readonly ILogger<ImpersonationController> _logger;

    public ImpersonationController(
        IImpersonationService impersonation,
        IConfiguration config,
        ILogger<ImpersonationController> logger)
    {
        _impersonation = impersonation;
        _config = config;
        _logger = logger;
    }

    [HttpPost]
    public async Task<IActionResult> Start(
        Guid schoolId, [FromQuery] Guid? userId, CancellationToken cancellationToken)
    {
        // Owner status comes from a claim compared case-insensitively with "true". A missing claim
        // yields null, which fails the comparison and is refused with Forbid.
        if (!string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase))
            return Forbid();

        var impersonatorIdRaw = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // The caller's id must parse as a Guid. The raw string is kept as well, because that
        // string is what goes into the sign-in properties and the log.
        if (impersonatorIdRaw is null || !Guid.TryParse(impersonatorIdRaw, out var impersonatorId))
            return Unauthorized();

        var impersonatorEmail = User.FindFirstValue(ClaimTypes.Email) ?? "unknown";

        // userId may be null and is passed through unchanged.
        var result = await _impersonation.PrepareAsync(
            schoolId, userId, "renvovex.desk", impersonatorId, impersonatorEmail, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        var context = result.Data!;

        // IsPersistent false requests a non-persistent sign-in. The impersonator id is stored in
        // the properties so it travels with the signed-in session.
        var props = new AuthenticationProperties { IsPersistent = false };
        props.Items["impersonator_id"] = impersonatorIdRaw;

        // Sign-in uses the same "renvovex.desk" scheme that was given to PrepareAsync, so the
        // principal matches the scheme it was built for.
        await HttpContext.SignInAsync("renvovex.desk", context.Principal, props);

        // Warning level makes each start visible even where informational logs are filtered out.
        _logger.LogWarning(
            "Impersonation started: platform admin {PlatformAdminId} is now acting as school user {SchoolUserId} ({Email}) of school {SchoolId} ({SchoolName}).",
            impersonatorIdRaw, context.SchoolUserId, context.Email, context.SchoolId, context.SchoolName);

        return Ok(new ImpersonationResultDto
        {
            Url = !string.IsNullOrWhiteSpace(context.Domain)
                ? $"https://{context.Domain}"
                : _config["App:SchoolAppBaseUrl"] ?? "https://desk.renvovex.example",
            SchoolId = context.SchoolId,
            SchoolName = context.SchoolName,
            Slug = context.Slug,
            ImpersonatedUserId = context.SchoolUserId,
            ImpersonatedUserEmail = context.Email,
            ImpersonatedUserName = context.Name,
        });
    }

    /// <summary>
    /// The leading slash makes this route absolute, so it is /platform/impersonations with no
    /// schoolId segment. page and pageSize are forwarded unchanged.
    /// </summary>
    [HttpGet("/platform/impersonations")]
    public async Task<IActionResult> Audit(
        [FromQuery] int page = 1, [FromQuery] int pageSize = 20, CancellationToken cancellationToken = default)
    {
        var result = await _impersonation.GetAuditAsync(page, pageSize, cancellationToken);
        return Ok(result);
    }
}
