/*
 * Returns the dashboard for the school group named in the signed-in owner's claims, and turns a
 * failed service result into 400 with its errors.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.GroupOwners;

namespace RennoRex.Controllers.Group;

[Route("group/dashboard")]
public class GroupDashboardController(IGroupOwnerService groupOwners) : GroupScopedControllerBase
{
    [HttpGet]
    public async Task<IActionResult> Get(CancellationToken cancellationToken)
    {
        // The group id comes from the claim and not from the route, so no group id is accepted
        // from the client.
        var result = await groupOwners.GetDashboardAsync(CurrentSchoolGroupId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
