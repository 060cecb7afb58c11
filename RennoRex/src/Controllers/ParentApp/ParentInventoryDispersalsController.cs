/*
 * Lists the inventory items dispersed to a student for the signed-in parent. The service performs
 * the parent–student check, and a failed result becomes 404 with its errors.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.ParentApp;

namespace RennoRex.Controllers.ParentApp;

[Route("parentapp/{studentId:guid}/inventory-dispersals")]
public class ParentInventoryDispersalsController(IParentInventoryDispersalService dispersals) : ParentScopedControllerBase
{
    [HttpGet]
    public async Task<IActionResult> Get(Guid studentId, CancellationToken cancellationToken)
    {
        var result = await dispersals.GetForStudentAsync(CurrentParentId, studentId, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }
}
