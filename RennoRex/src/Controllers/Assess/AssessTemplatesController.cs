/*
 * Lets a school list its templates, create a form from one, save an existing paper as one, and
 * delete one, each time scoped by CurrentOrganizationId and delegated to IAssessTemplateService.
 * Failed results map to 400 with the service's errors array.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>
/// The school's templates — the ready-made structure of a paper. Anyone who can view may list
/// them; building a form from one, saving one and deleting one take the author grant.
/// </summary>
[Route("assess/templates")]
[HasPermission("assess.view")]
public class AssessTemplatesController(IAssessTemplateService templates) : AssessScopedControllerBase
{
   [HttpGet]
   public async Task<IActionResult> List(CancellationToken cancellationToken)
   {
      var data = await templates.ListAsync(CurrentOrganizationId, cancellationToken);
      return Ok(data);
   }

   [HttpPost("use")]
   [HasPermission("assess.author")]
   public async Task<IActionResult> Use(CreateFormFromTemplateRequest request, CancellationToken cancellationToken)
   {
      // Passes CurrentUserId alongside the organization, unlike Delete, which needs only the
      // organization and the template id.
      var result = await templates.CreateFormAsync(CurrentOrganizationId, CurrentUserId, request, cancellationToken);
      return !result.Succeeded ? BadRequest(new { errors = result.Errors }) : Ok(result.Data);
   }

   [HttpPost("from-form/{paperId:guid}")]
   [HasPermission("assess.author")]
   public async Task<IActionResult> SaveFromForm(Guid paperId, SaveAsTemplateRequest request, CancellationToken cancellationToken)
   {
      // The paper to copy comes from the route, while the template details come from the body;
      // success returns the service's data with 200.
      var result = await templates.SaveFormAsTemplateAsync(CurrentOrganizationId, CurrentUserId, paperId, request, cancellationToken);
      return !result.Succeeded ? BadRequest(new { errors = result.Errors }) : Ok(result.Data);
   }

   [HttpDelete("{id:guid}")]
   [HasPermission("assess.author")]
   public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
   {
      var result = await templates.DeleteAsync(CurrentOrganizationId, id, cancellationToken);
      // A successful delete returns 204 with no body, unlike the other writes here, which return
      // data.
      return !result.Succeeded ? BadRequest(new { errors = result.Errors }) : NoContent();
   }
}
