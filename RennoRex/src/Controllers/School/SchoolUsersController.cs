/*
 * Manages a school's user accounts: listing, lookup, activation, invites, password resets,
 * deletion, permissions and staff links. Every action first calls CheckSchoolAccess for the
 * route's school, then forwards to ISchoolUserService. Service failures become 400, except lookup
 * and delete failures, which become 404. The two invite actions answer 201 with a link to GetById.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Accounts;
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

/// <summary>
/// School-scoped user management. Mounted under
/// <c>/school/{schoolId}/users</c>.
///
/// Every endpoint except the permission catalogue requires the
/// `users.manage` permission.
/// </summary>
[Route("school/{schoolId:guid}/users")]
public class SchoolUsersController : SchoolScopedControllerBase
{
    /// <summary>
    /// All user reads and writes go through this service, always with the route schoolId.
    /// </summary>
    private readonly ISchoolUserService _users;

    public SchoolUsersController(ISchoolUserService users)
    {
        _users = users;
    }

    /// <summary>
    /// Static catalogue of selectable permissions. Used by the
    /// frontend to render the per-user permission checklist.
    /// </summary>
    [HttpGet("available-permissions")]
    public IActionResult GetAvailablePermissions(Guid schoolId)
    {
        // This action has no HasPermission attribute, so school access alone is enough to read the
        // catalogue.
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;
        // PermissionCatalog.Groups is returned as is; no service call or database read happens
        // here.
        return Ok(PermissionCatalog.Groups);
    }

    [HttpGet]
    [HasPermission("users.manage")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] UserSearchCategory? searchCategory = null,
        [FromQuery] string? searchTerm = null,
        [FromQuery] SchoolUserRole? role = null,
        [FromQuery] bool? isActive = null,
        CancellationToken cancellationToken = default)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // The defaults page 1 and size 20 come from the parameter list, so no zero mapping is done
        // here; an explicit 0 reaches the service unchanged.
        var paged = await _users.GetAllAsync(
            schoolId, page, pageSize, searchCategory, searchTerm, role, isActive, cancellationToken);
        return Ok(paged);
    }

    [HttpGet("{userId:guid}")]
    [HasPermission("users.manage")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid userId, CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        var result = await _users.GetByIdAsync(schoolId, userId, cancellationToken);
        // Any failure, whatever its cause, is reported as 404.
        if (!result.Succeeded) return NotFound(new { errors = result.Errors });
        return Ok(result.Data);
    }

    [HttpPost("{userId:guid}/activate")]
    [HasPermission("users.manage")]
    public async Task<IActionResult> Activate(Guid schoolId, Guid userId, CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // Activate and deactivate share SetActiveAsync and differ only in the isActive flag.
        var result = await _users.SetActiveAsync(schoolId, userId, isActive: true, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        return Ok(result.Data);
    }

    [HttpPost("{userId:guid}/deactivate")]
    [HasPermission("users.manage")]
    public async Task<IActionResult> Deactivate(Guid schoolId, Guid userId, CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        var result = await _users.SetActiveAsync(schoolId, userId, isActive: false, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        return Ok(result.Data);
    }

    [HttpPost("invite/staff/{staffId:guid}")]
    [HasPermission("users.manage")]
    public async Task<IActionResult> InviteStaff(
        Guid schoolId, Guid staffId, InviteStaffAsUserRequest request, CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // The staff id comes from the route and the remaining invite details from the body.
        var result = await _users.InviteStaffAsUserAsync(schoolId, staffId, request, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        // Answers 201 with a Location pointing at GetById; the ! assumes a successful result
        // always carries Data.
        return CreatedAtAction(nameof(GetById), new { schoolId, userId = result.Data!.Id }, result.Data);
    }

    /// <summary>
    /// Invite a user that is NOT linked to a staff row.
    /// </summary>
    [HttpPost("invite")]
    [HasPermission("users.manage")]
    public async Task<IActionResult> InviteUser(
        Guid schoolId, InviteUserRequest request, CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // Same flow as InviteStaff, but no staffId is passed to the service.
        var result = await _users.InviteUserAsync(schoolId, request, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        return CreatedAtAction(nameof(GetById), new { schoolId, userId = result.Data!.Id }, result.Data);
    }

    /// <summary>
    /// Reset the named user's password.
    /// Use this when a user has lost their credentials and the school
    /// admin needs to get them back in.
    /// </summary>
    [HttpPost("{userId:guid}/reset-password")]
    [HasPermission("users.manage")]
    public async Task<IActionResult> ResetPassword(
        Guid schoolId, Guid userId, CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // Whatever the service returns as Data is sent back to the caller in the 200 body.
        var result = await _users.ResetUserPasswordAsync(schoolId, userId, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        return Ok(result.Data);
    }

    [HttpDelete("{userId:guid}")]
    [HasPermission("users.manage")]
    public async Task<IActionResult> Delete(Guid schoolId, Guid userId, CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // A failed delete is reported as 404; success returns 204 with no body.
        var result = await _users.DeleteAsync(schoolId, userId, cancellationToken);
        if (!result.Succeeded) return NotFound(new { errors = result.Errors });
        return NoContent();
    }

    [HttpPut("{userId:guid}/permissions")]
    [HasPermission("users.manage")]
    public async Task<IActionResult> SetPermissions(
        Guid schoolId, Guid userId, SetUserPermissionsRequest request, CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // The request is passed whole, so how the permission set is applied is up to the service.
        var result = await _users.SetPermissionsAsync(schoolId, userId, request, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        return Ok(result.Data);
    }

    [HttpPut("{userId:guid}/staff-link")]
    [HasPermission("users.manage")]
    public async Task<IActionResult> LinkStaff(
        Guid schoolId, Guid userId, LinkStaffRequest request, CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // On success the updated user data is returned; failures are 400 with the full error list.
        var result = await _users.LinkStaffAsync(schoolId, userId, request, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        return Ok(result.Data);
    }
}
