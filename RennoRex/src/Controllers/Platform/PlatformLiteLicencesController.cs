/*
 * Platform-admin endpoints for lite licences. Paged listing and single lookup need schools.view,
 * while issuing, resending keys, revoking, reinstating and deactivating single activations need
 * schools.manage. Every changing call passes the caller's display name from AdminName to the
 * service. The per-licence actions share ToResult, so success maps to 204 and failure to 400 with
 * the service's error list, while Issue returns the created data with 200.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.LiteLicences;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/lite-licences")]
public class PlatformLiteLicencesController : ControllerBase
{
    private readonly ILiteLicenceAdminService _licences;
    public PlatformLiteLicencesController(ILiteLicenceAdminService licences) { _licences = licences; }

    /// <summary>
    /// This action does no range checks on page, pageSize, search or status; they reach the service
    /// as given.
    /// </summary>
    [HttpGet]
    [RennoRex.Authorization.HasPlatformPermission("schools.view")]
    public async Task<IActionResult> List(
        [FromQuery] int page = 1, [FromQuery] int pageSize = 25,
        [FromQuery] string? search = null, [FromQuery] string? status = null,
        CancellationToken cancellationToken = default)
    {
        var result = await _licences.ListAsync(page, pageSize, search, status, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [RennoRex.Authorization.HasPlatformPermission("schools.view")]
    public async Task<IActionResult> Get(Guid id, CancellationToken cancellationToken)
    {
        var result = await _licences.GetAsync(id, cancellationToken);
        // Any failed lookup is reported as 404 rather than 400, whatever error the service gave.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPost("issue")]
    [RennoRex.Authorization.HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> Issue(IssueLiteLicenceRequest request, CancellationToken cancellationToken)
    {
        var result = await _licences.IssueAsync(request, AdminName(), cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/resend")]
    [RennoRex.Authorization.HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> Resend(Guid id, CancellationToken cancellationToken) =>
        ToResult(await _licences.ResendKeyAsync(id, AdminName(), cancellationToken));

    [HttpPost("{id:guid}/revoke")]
    [RennoRex.Authorization.HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> Revoke(Guid id, RevokeLiteLicenceRequest request, CancellationToken cancellationToken) =>
        ToResult(await _licences.RevokeAsync(id, request.Reason, AdminName(), cancellationToken));

    [HttpPost("{id:guid}/reinstate")]
    [RennoRex.Authorization.HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> Reinstate(Guid id, CancellationToken cancellationToken) =>
        ToResult(await _licences.ReinstateAsync(id, AdminName(), cancellationToken));

    [HttpPost("{id:guid}/activations/{activationId:guid}/deactivate")]
    [RennoRex.Authorization.HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> Deactivate(Guid id, Guid activationId, CancellationToken cancellationToken) =>
        ToResult(await _licences.DeactivateActivationAsync(id, activationId, AdminName(), cancellationToken));

    /// <summary>
    /// Shared by the actions whose service result carries no data, so on success the caller gets an
    /// empty 204 and no updated licence back.
    /// </summary>
    private IActionResult ToResult(RalleTo.Application.Common.Result result) =>
        result.Succeeded
            ? NoContent()
            : BadRequest(new { errors = result.Errors });

    /// <summary>
    /// Tries the Name claim, then Email, then a fixed label, so the service always receives a
    /// non-null actor; for example, a token with only an email claim yields that email.
    /// </summary>
    private string AdminName() =>
        User.FindFirst(System.Security.Claims.ClaimTypes.Name)?.Value
        ?? User.FindFirst(System.Security.Claims.ClaimTypes.Email)?.Value
        ?? "Platform admin";
}
