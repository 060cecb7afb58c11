/*
 * Serves a school's Assess staff list and the admin actions on one member: invite, update,
 * password reset, removal, and the two-factor requirement and reset. Every action scopes the call
 * to the base controller's CurrentOrganizationId and hands the work to IAssessTeamService. The
 * actions aimed at an existing member also pass CurrentUserId, so the service knows who is acting.
 * Each action carries an AssessAudit filter naming an event, and those with a target name the "id"
 * route value as targetRoute. Failed results become 400 responses with an errors array; Invite and
 * Update return the service data, the rest return 204.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>The staff a school has on Assess, and what each of them is allowed to do.</summary>
[Route("assess/team")]
[Authorize(Roles = "Admin,Owner")]
public class AssessTeamController(IAssessTeamService team) : AssessScopedControllerBase
{
   /// <summary>
   /// Returns whatever the service lists for the organization as it comes, with no paging or
   /// filtering at this layer.
   /// </summary>
   [HttpGet]
   public async Task<IActionResult> List(CancellationToken cancellationToken)
   {
      var data = await team.ListAsync(CurrentOrganizationId, cancellationToken);
      return Ok(data);
   }

   [HttpPost]
   [Filters.AssessAudit("team.invited", "Invited a team member.")]
   public async Task<IActionResult> Invite(InviteAssessStaffRequest request, CancellationToken cancellationToken)
   {
      var result = await team.InviteAsync(CurrentOrganizationId, request, cancellationToken);
      // The ! assumes a failed result carries its error list, and that list goes out unchanged
      // through Failure.
      if (!result.Succeeded) return Failure(result.Errors!);
      return Ok(result.Data);
   }

   [HttpPut("{id:guid}")]
   [Filters.AssessAudit("team.updated", "Changed a team member.", targetType: "team", targetRoute: "id")]
   public async Task<IActionResult> Update(Guid id, UpdateAssessStaffRequest request, CancellationToken cancellationToken)
   {
      var result = await team.UpdateAsync(CurrentOrganizationId, CurrentUserId, id, request, cancellationToken);
      if (!result.Succeeded) return Failure(result.Errors!);
      return Ok(result.Data);
   }

   [HttpPost("{id:guid}/reset-password")]
   [Filters.AssessAudit("team.password-reset", "Reset a team member's password.", targetType: "team", targetRoute: "id")]
   public async Task<IActionResult> ResetPassword(Guid id, CancellationToken cancellationToken)
   {
      var result = await team.ResetPasswordAsync(CurrentOrganizationId, CurrentUserId, id, cancellationToken);
      return result.Succeeded ? NoContent() : Failure(result.Errors!);
   }

   [HttpDelete("{id:guid}")]
   [Filters.AssessAudit("team.removed", "Removed a team member.", targetType: "team", targetRoute: "id")]
   public async Task<IActionResult> Remove(Guid id, CancellationToken cancellationToken)
   {
      var result = await team.RemoveAsync(CurrentOrganizationId, CurrentUserId, id, cancellationToken);
      return result.Succeeded ? NoContent() : Failure(result.Errors!);
   }

   [HttpPost("{id:guid}/two-factor/require")]
   [Filters.AssessAudit("team.two-factor-required", "Changed a team member's two-factor requirement.", targetType: "team", targetRoute: "id")]
   public async Task<IActionResult> SetTwoFactorRequired(Guid id, SetAssessTwoFactorRequiredRequest request, CancellationToken cancellationToken)
   {
      // Only the Required flag is taken from the body; the member is identified by the route id.
      var result = await team.SetTwoFactorRequiredAsync(CurrentOrganizationId, CurrentUserId, id, request.Required, cancellationToken);
      return result.Succeeded ? NoContent() : Failure(result.Errors!);
   }

   [HttpPost("{id:guid}/reset-two-factor")]
   [Filters.AssessAudit("team.two-factor-reset", "Reset a team member's two-factor.", targetType: "team", targetRoute: "id")]
   public async Task<IActionResult> ResetTwoFactor(Guid id, CancellationToken cancellationToken)
   {
      var result = await team.ResetTwoFactorAsync(CurrentOrganizationId, CurrentUserId, id, cancellationToken);
      return result.Succeeded ? NoContent() : Failure(result.Errors!);
   }

   /// <summary>
   /// Every failure in this controller takes this shape: a 400 with a body like {"errors":["..."]}.
   /// </summary>
   private IActionResult Failure(string[] errors) => BadRequest(new { errors });
}
