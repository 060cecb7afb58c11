/*
 * Manages school groups for platform admins: paged listing, lookup, creation, update, linking and
 * unlinking schools, and creating and deactivating group owners. The class-level
 * "school-groups.manage" permission guards every action. Each action forwards to
 * ISchoolGroupService and turns its result into an HTTP response. Each write action passes the
 * Actor value. GetById answers a failure with 404; every other failing write answers 400 with the
 * service's errors.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.SchoolGroups;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/school-groups")]
[HasPlatformPermission("school-groups.manage")]
public class SchoolGroupsController : ControllerBase
{
    private readonly ISchoolGroupService _groups;

    public SchoolGroupsController(ISchoolGroupService groups) => _groups = groups;

    /// <summary>
    /// Re-read on each access; it falls back to "system" when the identity has no name.
    /// </summary>
    private string Actor => User?.Identity?.Name ?? "system";

    [HttpGet]
    public async Task<IActionResult> GetAll(
        [FromQuery] string? search,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        // The search term and paging are packed into a query object; paging defaults to page 1
        // with 20 rows.
        var query = new SchoolGroupQuery { Search = search, Page = page, PageSize = pageSize };
        var result = await _groups.GetAllAsync(query, cancellationToken);
        return Ok(result);
    }

    [HttpGet("unlinked-schools")]
    public async Task<IActionResult> GetUnlinkedSchools([FromQuery] string? search, CancellationToken cancellationToken)
    {
        // The optional search term is passed as received.
        var result = await _groups.GetUnlinkedSchoolsAsync(search, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    public async Task<IActionResult> GetById(Guid id, CancellationToken cancellationToken)
    {
        // This is the only action here that reports a failure as 404 instead of 400.
        var result = await _groups.GetByIdAsync(id, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : NotFound(new { errors = result.Errors });
    }

    [HttpPost]
    public async Task<IActionResult> Create([FromBody] CreateSchoolGroupRequest request, CancellationToken cancellationToken)
    {
        var result = await _groups.CreateAsync(request, Actor, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }

    [HttpPut("{id:guid}")]
    public async Task<IActionResult> Update(Guid id, [FromBody] UpdateSchoolGroupRequest request, CancellationToken cancellationToken)
    {
        var result = await _groups.UpdateAsync(id, request, Actor, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/schools")]
    public async Task<IActionResult> LinkSchool(Guid id, [FromBody] LinkSchoolRequest request, CancellationToken cancellationToken)
    {
        // The group comes from the route and the school from the body; success returns 204 with no
        // body.
        var result = await _groups.LinkSchoolAsync(id, request.SchoolId, Actor, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpDelete("{id:guid}/schools/{schoolId:guid}")]
    public async Task<IActionResult> UnlinkSchool(Guid id, Guid schoolId, CancellationToken cancellationToken)
    {
        // Both the group id and the school id come from the route.
        var result = await _groups.UnlinkSchoolAsync(id, schoolId, Actor, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/owners")]
    public async Task<IActionResult> CreateOwner(Guid id, [FromBody] CreateGroupOwnerRequest request, CancellationToken cancellationToken)
    {
        // The owner is created under the group from the route, and on success the service's data
        // is returned.
        var result = await _groups.CreateOwnerAsync(id, request, Actor, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/owners/{ownerId:guid}/deactivate")]
    public async Task<IActionResult> DeactivateOwner(Guid id, Guid ownerId, CancellationToken cancellationToken)
    {
        // The owner id is passed together with its group id, and success returns 204.
        var result = await _groups.DeactivateOwnerAsync(id, ownerId, Actor, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }
}
